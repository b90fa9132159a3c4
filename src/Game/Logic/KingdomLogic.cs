using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    /// <summary>
    ///     势力逻辑
    /// </summary>
    public static class KingdomLogic
    {
        /// <summary>
        ///     每月命令书数量(按城市数)
        /// </summary>
        public static int GetCommandCount(this Kingdom kingdom)
        {
            return CoreMethod.Kingdom_GetCommandCount(kingdom.GetCities().Length);
        }

        /// <summary>
        ///     是否电脑势力: every kingdom but the player's, a null kingdom included.
        /// </summary>
        public static bool IsAI(this Kingdom kingdom)
        {
            return kingdom != GameData.GetGamePlay().PlayerKingdom;
        }

        /// <summary>
        ///     是否同盟: a running alliance pact toward other in this kingdom's list (null gives
        ///     false).
        /// </summary>
        public static bool IsAlliance(this Kingdom kingdom, Kingdom other)
        {
            if (other == null) return false;
            return kingdom.Diplomacies.Any(d => d.TargetKingdomId == other.Id && d.Type == KingdomDiplomacyType.Alliance && d.LeftMonths > 0);
        }

        /// <summary>
        ///     请求同盟: true when the target accepts; need is then its price, else null.
        /// </summary>
        public static bool AskAlliance(this Kingdom source, Kingdom target, General operater, out CityResource need)
        {
            return CoreMethod.Kingdom_AskAlliance(source, target, operater, out need);
        }

        /// <summary>
        ///     缔结同盟: the operater's city pays the price to the target's main city, and both
        ///     kingdoms record a one-year (12 months) alliance with each other.
        /// </summary>
        public static void MakeAlliance(this Kingdom source, Kingdom target, General operater, CityResource price)
        {
            operater.GetCity().RemoveResource(price);
            target.GetMainCity().AddResource(price);
            source.Diplomacies.Add(new KingdomDiplomacy { TargetKingdomId = target.Id, Type = KingdomDiplomacyType.Alliance, SignMonths = 12, LeftMonths = 12 });
            target.Diplomacies.Add(new KingdomDiplomacy { TargetKingdomId = source.Id, Type = KingdomDiplomacyType.Alliance, SignMonths = 12, LeftMonths = 12 });
        }

        /// <summary>
        ///     更换君主: the new king takes over the kingdom, with full loyalty like every king.
        /// </summary>
        public static void AlterKing(this Kingdom kingdom, General newKing)
        {
            kingdom.KingGeneralId = newKing.Id;
            newKing.Loyal = 100;
        }
    }
}
