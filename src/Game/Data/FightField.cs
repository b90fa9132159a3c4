/*
 * Describes one battlefield layout for a general's fight: an id, the terrain characters it suits,
 * and two sets of grid points that either block movement or admit only units suited to the
 * terrain. ApplyTerrain matches a terrain against those characters.
 */
namespace Game.Data
{
    /// <summary>
    /// 小战场(武将交战)的场地定义。坐标以攻方在左的 20x9 格表示。
    /// </summary>
    public class FightField
    {
        private int id;
        private string terrains;
        private Point[] noPassLocations;
        private Point[] fitPassLocations;
        /// <summary>
        /// 数据中没有 nopass / fitpass 行时两者保持为空。
        /// </summary>
        public FightField()
        {
            this.NoPassLocations = new Point[0];
            this.FitPassLocations = new Point[0];
        }
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        /// <summary>
        /// 适用的地形,每个字符是一种 TerrainType 的字符(如 "-*" 为平原和森林)
        /// </summary>
        public string Terrains
        {
            get
            {
                return this.terrains;
            }
            set
            {
                this.terrains = value;
            }
        }
        /// <summary>
        /// 禁止通行位置
        /// </summary>
        public Point[] NoPassLocations
        {
            get
            {
                return this.noPassLocations;
            }
            set
            {
                this.noPassLocations = value;
            }
        }
        /// <summary>
        /// 狭窄通行位置,只有适应该地形的武将的部队能通过
        /// </summary>
        public Point[] FitPassLocations
        {
            get
            {
                return this.fitPassLocations;
            }
            set
            {
                this.fitPassLocations = value;
            }
        }
        /// <summary>
        /// 场地是否适用于该地形
        /// </summary>
        public bool ApplyTerrain(TerrainType terrain)
        {
            // The enum value is cast to its character and searched for in Terrains. With "-*", the
            // terrain whose character is '*' is found at index 1, giving true; an absent character
            // gives -1, false. Terrains has no default, so it must be set before this is called.
            return this.Terrains.IndexOf((char)terrain) >= 0;
        }
    }
}
