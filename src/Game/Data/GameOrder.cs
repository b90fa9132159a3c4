/*
 * Defines a command in the order menu tree, built from one row of string fields. ParentID links an
 * order to its menu, and GetSubOrdersByCity in DataExtension uses it to list the children a city
 * may issue. The constants give fixed ids of individual orders so other code can test for them. A
 * leading "^" on the major property column sets ascending order; without it the order is
 * descending.
 */
namespace Game.Data
{
    /// <summary>
    /// 命令の種類
    /// </summary>
    public class GameOrder : Element
    {
        // 命令ID: Data/Orders の第0列と一致する (1, 7, 13, 17, 22 はメニュー、20 市場と 21 武器屋は子命令を持つ)
        public const short ORDER_DEVELOP_FARM = 2;
        public const short ORDER_DEVELOP_COMMERCE = 3;
        public const short ORDER_ANTI_DISASTER = 4;
        public const short ORDER_DEVELOP_POPULATION = 5;
        public const short ORDER_SEARCH = 6;
        public const short ORDER_ATTACK = 8;
        public const short ORDER_RECRUIT_ARMY = 9;
        public const short ORDER_SPY = 10;
        public const short ORDER_MOVE_GENERAL = 11;
        public const short ORDER_DELIVERY = 12;
        public const short ORDER_ATTORNEY = 14;
        public const short ORDER_GIVE_PEOPLE = 15;
        public const short ORDER_PURGE = 16;
        /// <summary>
        /// Ids 18 and 19 are among the ids that GetSubOrdersByCity keeps only for cities with a
        /// School or a Hospital.
        /// </summary>
        public const short ORDER_STUDY = 18;
        public const short ORDER_CURE = 19;
        public const short ORDER_ASK_FOR_ALLY = 23;
        public const short ORDER_SOW_DISCORD = 24;
        public const short ORDER_INSTIGATE_DEFECTION = 25;
        public const short ORDER_HISTORY = 26;
        public const short ORDER_REWARD_GOLD = 27;
        public const short ORDER_REWARD_TREASURE = 28;
        public const short ORDER_FOOD_GOLD = 29;
        public const short ORDER_GOLD_FOOD = 30;
        public const short ORDER_SELL_TREASURE = 31;
        /// <summary>
        /// Ids 32 to 35 fall outside the 18 to 21 range that GetSubOrdersByCity filters, so these
        /// children are never removed by the market check.
        /// </summary>
        public const short ORDER_BUY_EQUIPMENT_BLADE = 32;
        public const short ORDER_BUY_EQUIPMENT_SWORD = 33;
        public const short ORDER_BUY_EQUIPMENT_SPEAR = 34;
        public const short ORDER_BUY_EQUIPMENT_ARMOR = 35;

        //constructor
        public GameOrder(string[] data)
        {
            this.Id = short.Parse(data[0]);
            this.ParentID = short.Parse(data[1]);
            this.Name = data[2];
            // Read as the number of command points this order uses.
            this.NeedCommand = short.Parse(data[3]);
            // Parsed by GameData.GetIdsByData into the list of step ids.
            this.CommandSteps = GameData.GetIdsByData(data[4]);
            // The caret is only a direction marker. Example: "^X" stores "X" with
            // MajorPropertyDesc false, while "X" stores "X" with MajorPropertyDesc true.
            if (data[5].StartsWith("^"))
            {
                this.MajorProperty = data[5].Substring(1);
                this.MajorPropertyDesc = false;
            }
            else
            {
                this.MajorPropertyDesc = true;
                this.MajorProperty = data[5];
            }
        }

        /// <summary>
        /// Each field has a public setter, so the values from the constructor can be changed later.
        /// </summary>
        private short parentId;
        private short needCommand;
        private short[] commandSteps;
        private string majorProperty;
        private bool majorPropertyDesc;
        /// <summary>
        /// 親のID
        /// </summary>
        public short ParentID { get { return this.parentId; } set { this.parentId = value; } }

        /// <summary>
        /// 命令に必要なダーシャ点数
        /// </summary>
        public short NeedCommand { get { return this.needCommand; } set { this.needCommand = value; } }

        /// <summary>
        /// 命令がパフォーマンスする段階
        /// </summary>
        public short[] CommandSteps { get { return this.commandSteps; } set { this.commandSteps = value; } }

        /// <summary>
        /// 主体パラメータ
        /// </summary>
        public string MajorProperty { get { return this.majorProperty; } set { this.majorProperty = value; } }

        /// <summary>
        /// 主体パラメータの計算方法
        /// True -- 降順<br/>
        /// False -- 昇順
        /// </summary>
        public bool MajorPropertyDesc { get { return this.majorPropertyDesc; } set { this.majorPropertyDesc = value; } }
    }
}
