/*
 * A plain serializable record of one diplomatic relation kept in a Kingdom's Diplomacies list. It
 * holds the other kingdom's id, the relation type, and the signed and remaining month counts.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class KingdomDiplomacy
    {

        /// <summary>
        /// Backs TargetKingdomId.
        /// </summary>
        private short tagertKingdomId;
        private KingdomDiplomacyType type;
        private int signMonths;
        private int leftMonths;

        public short TargetKingdomId { get { return tagertKingdomId; } set { tagertKingdomId = value; } }

        public KingdomDiplomacyType Type { get { return type; } set { type = value; } }

        public int SignMonths { get { return signMonths; } set { signMonths = value; } }

        public int LeftMonths { get { return leftMonths; } set { leftMonths = value; } }
    }
}
