namespace Game.Data
{
    /// <summary>
    /// 命令の種類
    /// </summary>
    public class GameOrder : Element
    {
        //constructor
        public GameOrder(string[] data)
        {
            // Expected row layout: 0 id, 1 parent id, 2 name, 3 command points needed, 4 step ids,
            // 5 major property with an optional "^" prefix.
            this.Id = short.Parse(data[0]);
            this.ParentID = short.Parse(data[1]);
            this.Name = data[2];
            this.NeedCommand = short.Parse(data[3]);
            this.CommandSteps = GameData.GetIdsByData(data[4]);
            // A leading "^" marks ascending order and is stripped, so "^Gold" stores "Gold" with
            // MajorPropertyDesc false. Any other value is stored as is and sorts descending.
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
