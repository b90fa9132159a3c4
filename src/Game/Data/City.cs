/*
 * Models a city loaded from a row of string fields: position, owner kingdom, leader, resources,
 * development values, market codes, food prices and neighbouring city ids. Populate fills most
 * numeric fields only while they still hold their sentinel values, so calling it again keeps
 * values already set. The computed scores combine this city's generals and neighbours through the
 * extension methods in DataExtension. Public setters clamp most values to fixed ranges, but
 * Populate writes the fields directly and skips those clamps.
 */
using System.Linq;

namespace Game.Data
{
    /// <summary>
    /// 都市の所在地を示す拠点
    /// </summary>
    [System.Serializable]
    public class City : Element
    {
        #region fields

        /// <summary>
        /// -1 marks "not yet loaded" for Populate; each field set to -1 here is filled from data
        /// once and then left alone by later Populate calls.
        /// </summary>
        private short kingdomId = -1;
        /// <summary>
        /// leaderId uses 0 as its not-loaded marker instead of -1, so a leader id of 0 read from
        /// data is replaced again on the next Populate.
        /// </summary>
        private short leaderId;
        private int gold = -1;
        private int food = -1;
        private int population = -1;
        private int farm = -1;
        private int antiDisaster = -1;
        private int rule = -1;
        private int redif = -1;
        private int commerce = -1;
        private int treasure = -1;
        private Point smallMapPosition;
        private Point largeMapPosition;
        private string markets;
        private string aIMarkets;
        private int foodSellPrice;
        private int foodBuyPrice;
        /// <summary>
        /// Filled on every Populate call, so GetConnectedCities and the enemy scores follow the
        /// most recent row.
        /// </summary>
        private short[] connectedCityIds;

        #endregion

        #region constructor

        /// <summary>
        /// 都市を生成します。
        /// </summary>
        public City(string[] data)
        {
            // The id comes only from data[0]; Populate never reads that column.
            this.Id = short.Parse(data[0]);
            // On a new instance every field still holds its sentinel, so this first call fills all
            // of them.
            this.Populate(data);
        }

        #endregion

        #region public methods

        /// <summary>
        /// データをインスタンスにセットします。
        /// </summary>
        public void Populate(string[] data)
        {
            // Name counts as loaded once it is non-empty; an empty data[1] leaves it empty, and
            // the next Populate reads it again.
            if (string.IsNullOrEmpty(this.Name))
            {
                this.Name = data[1];
            }
            if (this.kingdomId == -1)
            {
                this.kingdomId = short.Parse(data[4]);
            }
            if (this.leaderId == 0)
            {
                this.leaderId = short.Parse(data[5]);
            }
            if (this.gold == -1)
            {
                this.gold = int.Parse(data[6]);
            }
            if (this.food == -1)
            {
                this.food = int.Parse(data[7]);
            }
            if (this.population == -1)
            {
                // The stored population is 100 times the data value: data[8] = "25" gives 2500.
                // DevelopmentScore divides by 100 again.
                this.population = int.Parse(data[8]) * 100;
            }
            if (this.farm == -1)
            {
                this.farm = int.Parse(data[9]);
            }
            if (this.antiDisaster == -1)
            {
                this.antiDisaster = int.Parse(data[10]);
            }
            if (this.rule == -1)
            {
                this.rule = int.Parse(data[11]);
            }
            if (this.redif == -1)
            {
                this.redif = int.Parse(data[12]);
            }
            if (this.commerce == -1)
            {
                this.commerce = int.Parse(data[13]);
            }
            if (this.treasure == -1)
            {
                this.treasure = int.Parse(data[14]);
            }
            // Positions, market strings, food prices and connected ids have no sentinel check;
            // every Populate call overwrites them.
            this.smallMapPosition = GameData.GetPointByData(data[2]);
            this.largeMapPosition = GameData.GetPointByData(data[3]);
            this.markets = data[15];
            this.aIMarkets = data[16];
            this.foodSellPrice = int.Parse(data[17]);
            this.foodBuyPrice = int.Parse(data[18]);
            // The id list is parsed by GameData.GetIdsByData; the order of ids here sets the order
            // used by GetConnectedCities.
            this.connectedCityIds = GameData.GetIdsByData(data[19]);
        }

        /// <summary>
        /// 農療商発のスコア
        /// </summary>
        public int DevelopmentScore
        {
            // Population is scaled back by 100 before summing. Example: commerce 300, farm 200,
            // population 5000 gives 300 + 200 + 50 = 550.
            get { return this.Commerce + this.Farm + this.Population / 100; }
        }

        /// <summary>
        /// 都市の武将総合評価
        /// </summary>
        public int ForceScore
        {
            // A city with KingdomId 0 scores 0 no matter which generals it holds. Otherwise the
            // score is the sum of ForceScore over at most the first ten generals.
            get { return this.KingdomId == 0 ? 0 : this.TopGenerals.Sum(g => g.ForceScore); }
        }

        /// <summary>
        /// 都市の武将リストの取得
        /// </summary>
        public General[] TopGenerals
        {
            // GetGenerals sorts by MilitaryScore with a large bonus for the leader, so these are
            // the leader and the nine strongest others. A city with fewer than ten generals
            // returns all of them, and none returns an empty array.
            get { return this.GetGenerals().Take(10).ToArray(); }
        }

        /// <summary>
        /// 隣接する敵都市の武将総合評価
        /// </summary>
        public int EnemyForceScore
        {
            get
            {
                // Neighbours with KingdomId 0 or with this city's own KingdomId are excluded, so
                // only cities of other kingdoms count as enemies.
                var enemies = this.GetConnectedCities()
                    .Where(c => c.KingdomId != 0 && c.KingdomId != this.KingdomId);
                // Returns 0 when no neighbour qualifies, because Max would throw on an empty
                // sequence. The query is deferred, so Count and Max each enumerate it and
                // recompute the neighbours.
                return enemies.Count() == 0 ? default(int) : enemies.Max(c => c.ForceScore);
            }
        }

        /// <summary>
        /// 隣接する敵都市から最大戦力の都市を取得
        /// </summary>
        public City TopEnemyCity
        {
            get
            {
                // Uses the same enemy filter as EnemyForceScore and returns null when there is
                // none. OrderByDescending is stable, so on a tie the city listed first in
                // ConnectedCityIds wins.
                return this.GetConnectedCities()
                    .Where(c => c.KingdomId != 0 && c.KingdomId != this.KingdomId)
                    .OrderByDescending(c => c.ForceScore)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// 小地図上の位置
        /// </summary>
        public Point SmallMapPosition { get { return this.smallMapPosition; } set { this.smallMapPosition = value; } }
        /// <summary>
        /// 大地図上の位置
        /// </summary>
        public Point LargeMapPosition { get { return this.largeMapPosition; } set { this.largeMapPosition = value; } }
        /// <summary>
        /// 所属する君主のID
        /// </summary>
        public short KingdomId { get { return this.kingdomId; } set { this.kingdomId = value; } }
        /// <summary>
        /// 所属する武将のID
        /// </summary>
        public short LeaderId { get { return this.leaderId; } set { this.leaderId = value; } }
        /// <summary>
        /// 軍資金
        /// </summary>
        public int Gold { get { return this.gold; } set { this.gold = GameMath.Clamp(value, 0, 9999); } }
        /// <summary>
        /// 糧食
        /// </summary>
        public int Food { get { return this.food; } set { this.food = GameMath.Clamp(value, 0, 9999); } }
        /// <summary>
        /// 人口
        /// </summary>
        public int Population { get { return this.population; } set { this.population = GameMath.Clamp(value, 1, 999900); } }
        /// <summary>
        /// 農業開発
        /// </summary>
        public int Farm { get { return this.farm; } set { this.farm = GameMath.Clamp(value, 0, 999); } }
        /// <summary>
        /// 災害対策
        /// </summary>
        public int AntiDisaster { get { return this.antiDisaster; } set { this.antiDisaster = GameMath.Clamp(value, 0, 99); } }
        /// <summary>
        /// 治安維持
        /// </summary>
        public int Rule { get { return this.rule; } set { this.rule = GameMath.Clamp(value, 0, 99); } }
        /// <summary>
        /// 兵士訓練
        /// </summary>
        public int Redif { get { return this.redif; } set { this.redif = value; } }
        /// <summary>
        /// 商業開発
        /// </summary>
        public int Commerce { get { return this.commerce; } set { this.commerce = GameMath.Clamp(value, 0, 999); } }
        /// <summary>
        /// 資金貯蓄
        /// </summary>
        public int Treasure { get { return this.treasure; } set { this.treasure = GameMath.Clamp(value, 0, 9999); } }
        /// <summary>
        /// 是否存在对应的市场
        /// </summary>
        /// <param name="market"></param>
        /// <returns></returns>
        public bool HasMarket(CityMarket market) { return this.markets.Contains((char)market); }
        /// <summary>
        /// 粮の売却価格
        /// </summary>
        public int FoodSellPrice { get { return this.foodSellPrice; } set { this.foodSellPrice = value; } }
        /// <summary>
        /// 粮の買価
        /// </summary>
        public int FoodBuyPrice { get { return this.foodBuyPrice; } set { this.foodBuyPrice = value; } }
        /// <summary>
        /// 接続する都市リスト
        /// </summary>
        public short[] ConnectedCityIds { get { return this.connectedCityIds; } set { this.connectedCityIds = value; } }

        #endregion
    }
}
