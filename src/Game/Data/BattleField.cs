/*
 * Holds the layout data for one battle map on a 32 by 20 grid. It stores the city id, a terrain
 * string, the castle point, defender points and attacker points grouped under a short key. It is a
 * plain holder with no validation. The only logic is that the constructor creates the attack
 * dictionary, so it can be filled without first being assigned.
 */
using System.Collections.Generic;

namespace Game.Data
{
    /// <summary>
    /// 対戦地形の定義
    /// </summary>
    public class BattleField
    {
        /// <summary>
        /// 幅
        /// </summary>
        public const int WIDTH = 32;
        /// <summary>
        /// 高さ
        /// </summary>
        public const int HEIGHT = 20;

        private short cityId;
        private string terrain;
        private Point castleLocation;
        /// <summary>
        /// Stays null until a caller assigns it; nothing in this class creates the array.
        /// </summary>
        private Point[] defendLocations;
        /// <summary>
        /// Dictionary keys are unique, so each short key maps to a single point array.
        /// </summary>
        private Dictionary<short, Point[]> attackLocations;
        public BattleField()
        {
            // AttackLocations has a private setter, so this empty dictionary is the only instance
            // the class uses; callers add entries to it rather than replacing it.
            this.AttackLocations = new Dictionary<short, Point[]>();
        }
        public short CityId
        {
            get
            {
                return this.cityId;
            }
            set
            {
                this.cityId = value;
            }
        }
        public string Terrain
        {
            get
            {
                return this.terrain;
            }
            set
            {
                this.terrain = value;
            }
        }
        public Point CastleLocation
        {
            get
            {
                return this.castleLocation;
            }
            set
            {
                this.castleLocation = value;
            }
        }
        public Point[] DefendLocations
        {
            get
            {
                return this.defendLocations;
            }
            set
            {
                this.defendLocations = value;
            }
        }
        public Dictionary<short, Point[]> AttackLocations
        {
            get
            {
                return this.attackLocations;
            }
            private set
            {
                this.attackLocations = value;
            }
        }
    }
}
