/*
 * Models an item loaded from a row of string fields: name, player and AI prices, a property value,
 * weight, type, gain method, feature text and extra properties. Those values have getters only and
 * change only through Populate. Visible and the city id are marked NonSerialized, so they are not
 * kept when the object is serialized.
 */
using System;

namespace Game.Data
{
    /// <summary>
    /// 物品の定義
    /// </summary>
    [Serializable]
    public class Equipment : Element
    {
        #region fields

        private int playerPrice;
        private int aIPrice;
        private int property;
        private int weight;
        private EquipmentType type;
        private EquipmentGainMethod gainMethod;
        private string feature;
        private string extraProperties;
        /// <summary>
        /// NonSerialized fields come back as defaults after binary deserialization: cityId 0 and
        /// visible false, even for an item that was visible before.
        /// </summary>
        [NonSerialized]
        private short cityId;
        [NonSerialized]
        private bool visible;

        #endregion

        #region constructor

        public Equipment(string[] data)
        {
            // The id comes only from data[0]; Populate leaves it unchanged on later calls.
            this.Id = short.Parse(data[0]);
            this.Populate(data);
        }

        #endregion

        #region public methods

        /// <summary>
        /// データをインスタンスにセットします。
        /// </summary>
        public void Populate(string[] data)
        {
            // Unlike City.Populate, every field here is overwritten on each call.
            this.Name = data[1];
            this.playerPrice = int.Parse(data[2]);
            this.aIPrice = int.Parse(data[3]);
            this.property = int.Parse(data[4]);
            this.weight = int.Parse(data[5]);
            // Casting an int to an enum does not check range, so a number with no matching member
            // is stored as is.
            this.type = (EquipmentType)int.Parse(data[6]);
            this.gainMethod = (EquipmentGainMethod)int.Parse(data[7]);
            this.feature = data[8];
            this.extraProperties = data[9];
            // Every Populate call makes the item visible again, discarding an earlier Visible =
            // false.
            this.visible = true;
        }

        /// <summary>
        /// プレーヤー購入価格
        /// </summary>
        public int PlayerPrice { get { return this.playerPrice; } }
        /// <summary>
        /// Kept separate from PlayerPrice, so the two buyer kinds can be charged different amounts
        /// for the same item.
        /// </summary>
        public int AIPrice { get { return this.aIPrice; } }
        /// <summary>
        /// 属性値
        /// </summary>
        public int Property { get { return this.property; } }
        /// <summary>
        /// 装備品の重量
        /// </summary>
        public int Weight { get { return this.weight; } }
        /// <summary>
        /// 装備品の種類
        /// </summary>
        public EquipmentType Type { get { return this.type; } }
        /// <summary>
        /// 装備品の入手方法
        /// </summary>
        public EquipmentGainMethod GainMethod { get { return this.gainMethod; } }
        /// <summary>
        /// 装備品の特徴
        /// </summary>
        public string Feature { get { return this.feature; } }
        /// <summary>
        /// 追加特性
        /// </summary>
        public string ExtraProperties { get { return this.extraProperties; } }
        /// <summary>
        /// The only writable state besides Populate.
        /// </summary>
        public bool Visible { get { return this.visible; } set { this.visible = value; } }
        /// <summary>
        /// True only for EquipmentType.Armor; other types give false.
        /// </summary>
        public bool isArmor { get { return this.type == EquipmentType.Armor; } }

        #endregion
    }
}
