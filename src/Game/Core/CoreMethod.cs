/*
 * Collects the game's numeric rules as static formulas. They cover city income, disasters and
 * riots, AI kingdom decisions, army food and action points, battle strategies, city development,
 * searching and recruitment, duels, field combat, general growth and diplomacy. Each method reads
 * fields of the City, General, Kingdom or army objects it is given and mixes them with GameMath
 * random draws, GameInstance.Difficulty and private static tables to return a number, flag, status
 * or reward. Only General_AddMorality and General_GetExperience write to objects passed in; the
 * rest leave applying their results to the caller. Many formulas run in integer arithmetic from
 * left to right, so each division truncates before the next step. Tables read through
 * GameMath.Lookup have two rows, bounds first and values second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Logic;

namespace Game.Core
{
    public class CoreMethod
    {
        #region
        /// <summary>
        /// Fixed 10 reused in several formulas: the divisor on morality in the disaster and riot
        /// checks, the base action point gain for the smallest armies, and the lower bound of
        /// several random multipliers. It is also a divisor in City_AddPopulation and the entourage
        /// size below which induced surrender has no leave outcome.
        /// </summary>
        private const int DIFFICULTY_FIX = 10;
        /// <summary>
        /// Bounds row and bonus row for the Befriend strategy, looked up by the target's loyalty;
        /// the bonus 0 paired with bound 100 makes Befriend impossible outright.
        /// </summary>
        private static readonly int[][] _loyalFixTable = new int[][]
        {
            new int[]{30, 50, 70, 100},
            new int[]{50, 30, 10, 0},
        };
        #endregion

        #region 事件
        /// <summary>
        /// 金币收入
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        internal static int Event_GainGold(City city)
        {
            // Without a leader, morality counts as 0, which gives the largest divisor of 250 and
            // so the smallest commerce bonus.
            General leader = city.GetLeader();
            int mo = leader != null ? leader.Morality : 0;
            // mo / 2 is integer division before the subtraction, so moFix is 250 at morality 0 and
            // 200 at morality 100; a higher morality shrinks the divisor and raises the commerce
            // term.
            double moFix = 250 - mo / 2;//武将道德修正

            double rFix = _getRuleParameter(city.Rule);
            float goldBaseRate = 0.375f;

            // Example: rule 75 gives rFix 1.4; with population 10000, commerce 100 and leader
            // morality 60, moFix is 220 and amount = 1.4 × 0.375 × 10000 / 100 × (1 + 100 / 220) ≈
            // 76.36, truncated to 76. Commerce is divided by a double, so that ratio keeps its
            // fraction.
            double amount = rFix * goldBaseRate * city.Population / 100 * (1 + city.Commerce / moFix);
            return (int)amount;
        }

        /// <summary>
        /// 食物产量
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        internal static int Event_GainFood(City city)
        {
            // Same formula as gold income, with base rate 0.5 and Farm in place of Commerce; a
            // missing leader again counts as morality 0.
            General leader = city.GetLeader();
            int mo = leader != null ? leader.Morality : 0;
            double moFix = 250 - mo / 2;//武将道德修正

            double rFix = _getRuleParameter(city.Rule);
            float foodBaseRate = 0.5f;
            double amount = rFix * foodBaseRate * city.Population / 100 * (1 + city.Farm / moFix);
            return (int)amount;
        }

        /// <summary>
        /// Maps city rule to an income multiplier through descending thresholds: anything under 51
        /// gives 1, 51–70 gives 1.2, 71–80 gives 1.4, 81–90 gives 1.6, 91–99 gives 1.8, and 100 or
        /// more gives 2.
        /// </summary>
        private static double _getRuleParameter(int rule)
        {
            double factor = 1;
            if (rule >= 100)
            {
                factor = 2;
            }
            else if (rule >= 91)
            {
                factor = 1.8;
            }
            else if (rule >= 81)
            {
                factor = 1.6;
            }
            else if (rule >= 71)
            {
                factor = 1.4;
            }
            else if (rule >= 51)
            {
                factor = 1.2;
            }
            return factor;
        }

        /// <summary>
        /// 天灾
        /// </summary>
        /// <returns></returns>
        internal static bool Event_OccurDisaster()
        {
			// Fixed chance, the same for every city; how much a struck city loses comes from
			// Event_DisasterLossRate.
			return GameMath.Percentage(0.01f);
        }

        /// <summary>
        /// 天灾损失率
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        internal static float Event_DisasterLossRate(City city)
        {
            General leader = city.GetLeader();
            int mo = leader != null ? leader.Morality : 0;
            // Each factor lowers the loss: anti-disaster points count fully, rule a tenth,
            // morality a tenth in whole steps, plus a random draw between 0 and 20. Example:
            // AntiDisaster 40, rule 60, morality 50 and a draw of 10 give (100 − 40 − 6 − 5 − 10)
            // / 2 = 19.5, so 0.195. Math.Max keeps the rate from going negative when protections
            // exceed 100.
            float rate = Math.Max(0, (100 - city.AntiDisaster - city.Rule / 10f - mo / DIFFICULTY_FIX - GameMath.Rand(0, 20)) / 2f) / 100;
            return rate;
        }

        /// <summary>
        /// 是否发生暴动
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        internal static bool Event_OccurRiot(City city)
        {
            // Unlike the income formulas, a missing leader counts as morality 99, which fails the
            // mo < 80 test, so a leaderless city never riots.
            General leader = city.GetLeader();
            int mo = leader != null ? leader.Morality : 99;
            if (city.Rule < 50 && mo < 80)
            {
                // Integer arithmetic: rule 30, morality 50 and a draw of 4 give (60 − 30 − 5 − 4)
                // / 2 = 10, passed to GameMath.Rate as 10 out of 100. Near rule 50 the first
                // argument can be zero or negative, e.g. rule 49, morality 70, draw 9 gives −2.
                return GameMath.Rate((60 - city.Rule - mo / DIFFICULTY_FIX - GameMath.Rand(0, 9)) / 2, 100);
            }
            return false;
        }

        /// <summary>
        /// 暴动损失人口
        /// </summary>
        /// <returns></returns>
        internal static double Event_RiotLossRate()
        {
            // Constant share of population, the same for every city; the float literal is widened
            // to double on return.
            return 0.1f;
        }
        #endregion

        #region AI

        /// <summary>
        /// 判断势力行为
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static bool AI_Kingdom_Possible(Kingdom source, float rate = 1)
        {
            // The value handed to GameMath.Percentage grows linearly with ambition, the rate
            // argument and difficulty: ambition 60, rate 1 and difficulty 2 give 60 × 2 / 150 =
            // 0.8.
            return GameMath.Percentage(source.Ambitious * rate * GameInstance.Difficulty / 150);
        }

        internal static float AI_Kingdom_AdjustRate(Kingdom source, float rate = 1)
        {
            // One minus a random draw scaled down by rate and difficulty; higher ambition lowers
            // the draw's range, keeping the result nearer 1. Example: ambition 60 and difficulty 2
            // draw between 40 and 100; a draw of 70 gives 1 − 70 / 600 ≈ 0.883.
            return 1 - GameMath.Rand(100 - source.Ambitious, 160 - source.Ambitious) / (rate * GameInstance.Difficulty * 300);
        }

        internal static float AI_Kingdom_ReduceRate(Kingdom source, float rate = 1)
        {
            // Here the draw rises with ambition, so more ambitious kingdoms get a larger
            // reduction: ambition 60 and difficulty 2 draw between 30 and 60, and a draw of 45
            // gives 1 − 45 / 1000 = 0.955.
            return 1 - GameMath.Rand(source.Ambitious / 2, source.Ambitious) / (rate * GameInstance.Difficulty * 500);
        }
        #endregion

        #region 部队
        /// <summary>
        /// 月粮食消耗
        /// </summary>
        /// <param name="army"></param>
        /// <returns></returns>
        internal static int Army_MonthlyArmyFood(int army)
        {
            //每日兵粮共消耗 兵数/250*1
            //月消耗
            return Army_DailyArmyFood(army) * 30;
        }

        /// <summary>
        /// Four food per full thousand troops each day; the division truncates first, so 999 troops
        /// eat nothing and 2500 eat 8, which Army_MonthlyArmyFood turns into 240 for 30 days.
        /// </summary>
        internal static int Army_DailyArmyFood(int army)
        {
            return army / 1000 * 4;
        }

        /// <summary>
        /// 每天AP
        /// </summary>
        /// <returns></returns>
        internal static int Army_ActionPoint(int leftPoint, int totalArmy)
        {
            // Unspent points carry over: each army-size band adds a fixed gain to leftPoint and
            // caps the sum, and both gain and cap grow with the army. Example: 2500 troops with 10
            // points left get min(10 + 20, 32) = 30.
            int dailyAP = DIFFICULTY_FIX;
            if (totalArmy <= 1000)
            {
                dailyAP = Math.Min(leftPoint + DIFFICULTY_FIX, 20);
            }
            else if (totalArmy <= 2000)
            {
                dailyAP = Math.Min(leftPoint + 16, 26);
            }
            else if (totalArmy <= 3000)
            {
                dailyAP = Math.Min(leftPoint + 20, 32);
            }
            else if (totalArmy <= 4000)
            {
                dailyAP = Math.Min(leftPoint + 24, 36);
            }
            else if (totalArmy <= 5000)
            {
                dailyAP = Math.Min(leftPoint + 28, 42);
            }
            else if (totalArmy <= 6000)
            {
                dailyAP = Math.Min(leftPoint + 32, 46);
            }
            else if (totalArmy <= 7000)
            {
                dailyAP = Math.Min(leftPoint + 35, 51);
            }
            else
            {
                dailyAP = Math.Min(leftPoint + 37, 53);
            }

            return dailyAP;
        }

        /// <summary>
        /// One column per ArmyType value 1–3, read at (int)army − 1; unlisted terrain costs 6 for
        /// every type. On each non-plain terrain exactly one column costs 3, the cheapest type for
        /// that ground; a value outside 1–3 throws IndexOutOfRangeException.
        /// </summary>
        internal static int Army_MoveActionPoint(ArmyType army, TerrainType terrain)
        {
            int[] costs = new int[] { 6, 6, 6 };
            switch (terrain)
            {
                case TerrainType.Plain:
                    costs = new int[] { 2, 3, 3 };
                    break;
                case TerrainType.Forest:
                    costs = new int[] { 3, 5, 5 };
                    break;
                case TerrainType.Mounain:
                    costs = new int[] { 5, 3, 6 };
                    break;
                case TerrainType.River:
                    costs = new int[] { 5, 6, 3 };
                    break;
            }
            return costs[(int)army - 1];
        }
        #endregion

        #region 战斗
        /// <summary>
        /// Searches in three stages, each tried only when the previous found nothing. First come
        /// adjacent cities of the same kingdom, lowest ForceScore first, then adjacent cities with
        /// KingdomId 0, lowest EnemyForceScore first. Last is the first other city in the kingdom's
        /// list, which need not be adjacent. Returns null when none of the three yields a city.
        /// </summary>
        internal static City Battle_GetBestRetreatCity(City battleCity)
        {
            //优先撤退到以下地点：1.相邻的本势力城市2.相邻的无势力城市3.本势力其他城市
            City city = battleCity.GetConnectedCities().Where((c) => { return c.KingdomId == battleCity.KingdomId; }).OrderBy((c) => { return c.ForceScore; }).FirstOrDefault();
            if (city == null)
            {
                city = battleCity.GetConnectedCities().Where((c) => { return c.KingdomId == 0; }).OrderBy((c) => { return c.EnemyForceScore; }).FirstOrDefault();
            }
            if (city == null)
            {
                // This last stage is unordered and only excludes the battle city itself.
                city = battleCity.GetKingdom().GetCities().Where((c) => { return c.Id != battleCity.Id; }).FirstOrDefault();
            }
            return city;
        }

        /// <summary>
        /// 判断计谋成功概率
        /// </summary>
        /// <returns></returns>
        public static int Battle_StrategySuccessRate(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            // Only a caster of higher level gains; a lower level never penalises, since the
            // difference is clamped at 0.
            int levelFix = GameMath.Clamp(caster.General.Level - target.General.Level, 0, 99999);

            int rate;
            if (strategy == BattleStrategy.Ambush)
            {
                // Ambush is fixed at 100 and skips the 5–95 clamp used by the other strategies.
                rate = 100;
            }
            else if (strategy == BattleStrategy.Befriend)
            {
                // A looked-up bonus of 0 blocks Befriend entirely instead of falling to the 5
                // floor.
                int loyalFix = GameMath.Lookup(_loyalFixTable, target.General.Loyal);
                if (loyalFix == 0)
                {
                    rate = 0;
                }
                else
                {
                    // Example: caster level 5 against level 3 gives levelFix 2; morality 70 plus
                    // intelligence 90 adds 16; a loyalty bonus of 30 makes 4 + 16 + 30 = 50.
                    int rawRate = levelFix * 2 + (caster.General.Morality + caster.General.Intelligence) / 10 + loyalFix;
                    rate = GameMath.Clamp(rawRate, 5, 95);
                }
            }
            else
            {
                // Closer targets are easier: distance 2 gives +10, distance 6 gives 0, distance 10
                // gives −10, five points per two tiles.
                float disFix = (Point.Distance(caster.Location, target.Location) / 2f - 3f) * -5f;
                // Only a positive intelligence lead counts, multiplied by 1.5 and divided by
                // difficulty.
                float intelligenceFix = GameMath.ClampF(caster.General.Intelligence - target.General.Intelligence, 0f, 99999f) * 1.5f / GameInstance.Difficulty;

                float rawRate = disFix + intelligenceFix + levelFix * 2 + 10;
                if (!caster.Corps.IsAI)
                {
                    // A human-controlled caster has the whole rate divided by difficulty once
                    // more, after the intelligence bonus was already reduced. Example: distance 4
                    // (+5), intelligence lead 20 at difficulty 2 (+15), levelFix 1 (+2) and the
                    // base 10 give 32, which becomes 16 for a human caster before the clamp.
                    rawRate /= GameInstance.Difficulty;
                }

                rate = GameMath.Clamp(GameMath.Int(rawRate), 5, 95);
            }
            return rate;
        }

        /// <summary>
        /// 获取该武将可以使用的所有计策
        /// </summary>
        /// <param name="general"></param>
        /// <returns></returns>
        public static BattleStrategy[] Battle_GetStrategiesByGeneral(General general)
        {
            List<BattleStrategy> list = new List<BattleStrategy>();
            // Relies on the enum values Fire through FireArrow being consecutive; every general
            // gets these six.
            for (BattleStrategy s = BattleStrategy.Fire; s <= BattleStrategy.FireArrow; s += 1)
            {
                list.Add(s);
            }
            // Grants are cumulative and keep this order in the array; from intelligence 90 on a
            // minimum level is also required, so a level 2 general with intelligence 99 gets only
            // up to Befriend and Rock.
            if (general.Intelligence >= 70)
            {
                list.Add(BattleStrategy.TurnKill);
                list.Add(BattleStrategy.Together);
            }
            if (general.Intelligence >= 80)
            {
                list.Add(BattleStrategy.Befriend);
                list.Add(BattleStrategy.Rock);
            }
            if (general.Intelligence >= 90 && general.Level >= 3)
            {
                list.Add(BattleStrategy.Chain);
                list.Add(BattleStrategy.Ambush);
            }
            if (general.Intelligence >= 95 && general.Level >= 5)
            {
                list.Add(BattleStrategy.Flood);
                list.Add(BattleStrategy.CrossBow);
            }
            if (general.Intelligence >= 97 && general.Level >= 7)
            {
                list.Add(BattleStrategy.Flame);
            }
            if (general.Intelligence >= 99 && general.Level >= 8)
            {
                list.Add(BattleStrategy.Voodoo);
            }
            return list.ToArray();
        }

        public static int Battle_GetStrategyCost(BattleStrategy strategy)
        {
            // Costs are read from _strategyCosts at (int)strategy − 1, so enum value 1 takes the
            // first of its 16 entries.
            return _strategyCosts[(int)strategy - 1];
        }

        /// <summary>
        /// One cost per BattleStrategy value in enum order starting at value 1.
        /// </summary>
        private static readonly int[] _strategyCosts = new int[]
        {
            6,5,6,6,7,8,8,8,10,10,10,10,12,10,12,10
        };
        #endregion

        #region 城市建设
        /// <summary>
        /// 开发所需工钱
        /// </summary>
        /// <returns></returns>
        internal static int City_DevelopmentFee(General operater)
        {
            // Intelligence bands set the base: 81 and above gives 18, 51–80 gives 14, otherwise
            // 10, and each adds twice a random draw between 0 and 4; intelligence 85 with a draw
            // of 3 costs 24.
            int basic = 0;
            if (operater.Intelligence >= 81)
            {
                basic = 18 + GameMath.Rand(0, 4) * 2;
            }
            else if (operater.Intelligence >= 51)
            {
                basic = 14 + GameMath.Rand(0, 4) * 2;
            }
            else
            {
                basic = 10 + GameMath.Rand(0, 4) * 2;
            }
            return basic;
        }
        /// <summary>
        /// 开发所用工钱，返回开发值
        /// </summary>
        /// <param name="operater"></param>
        /// <param name="fee"></param>
        /// <returns></returns>
        internal static int City_Develop(General operater, int fee)
        {
            // Evaluated left to right in integers: fee 20 with morality 70 gives 14, times a draw
            // of 15 is 210, divided by 10 is 21. A fee × morality product under 100 truncates to 0
            // before the random factor applies.
            return fee * operater.Morality / 100 * GameMath.Rand(DIFFICULTY_FIX, 17) / 10;
        }

        internal static int City_AntiDisaster(General operater, int fee)
        {
            // Same shape as City_Develop, but with a multiplier between 6 and 10 instead of 10 and
            // 17, so it usually comes out smaller for the same fee and operator.
            return fee * operater.Morality / 100 * GameMath.Rand(6, 10) / 10;
        }


        /// <summary>
        /// 扩充人口
        /// </summary>
        /// <param name="operater"></param>
        /// <param name="fee"></param>
        internal static int City_AddPopulation(General operater, int fee)
        {
            // Truncates after each step and ends by multiplying by 100, so results are multiples
            // of 100: fee 20 and morality 70 give 14, × 15 = 210, / 10 = 21, / 2 = 10, × 100 =
            // 1000.
            return fee * operater.Morality / 100 * GameMath.Rand(DIFFICULTY_FIX, 17) / DIFFICULTY_FIX / 2 * 100;
        }
        #endregion

        #region 武将搜索
        /// <summary>
        /// 搜索城市
        /// </summary>
        /// <param name="city"></param>
        /// <param name="operater"></param>
        /// <returns></returns>
        internal static Resource City_Search(City city, General operater)
        {
            // Outcome 7 means nothing found; it stays 7 when no table row matches the operator's
            // morality and intelligence.
            int type = 7;
            // Rows are checked in order and only the first matching row is rolled.
            foreach (SearchData item in _searchTable)
            {
                if (operater.Morality >= item.MinMorality && operater.Morality <= item.MaxMorality &&
                    operater.Intelligence >= item.MinIntelligence && operater.Intelligence <= item.MaxIntelligence)
                {
                    // Rates are cumulative bounds, and the first index whose bound exceeds the
                    // roll becomes the type. In the row where morality and intelligence are both
                    // 41–80, a roll of 0.1 gives type 1 (food) and 0.4 skips the zero entries for
                    // type 5. A roll of 0.7 reaches index 7. An entry not above an earlier bound
                    // can never be picked.
                    float roll = GameMath.Rand();
                    for (int i = 0; i < item.Rates.Length; i++)
                    {
                        if (roll < item.Rates[i])
                        {
                            type = i;
                            break;
                        }
                    }
                    break;
                }
            }
            // Types 4 and 5 look for a general, and type 5 also charges a recruitment fee equal to
            // the mean of force, intelligence and morality. If no candidate exists, the search
            // falls back to a random type 0 or 1, gold or food.
            if (type == 4 || type == 5)
            {
                GeneralResource reward = City_SearchGeneral(city, operater);
                if (reward == null)
                {
                    type = GameMath.Rand(0, 1);
                }
                else
                {
                    if (type == 5)
                    {
                        reward.RecruitmentFee = (reward.General.Force + reward.General.Intelligence + reward.General.Morality) / 3;
                    }
                    return reward;
                }
            }
            // AI kingdoms always receive exactly one treasure; other kingdoms draw between 1 and
            // 3.
            bool isAI = city.GetKingdom().IsAI();
            switch (type)
            {
                case 0: return new CityResource { Gold = GameMath.Rand(30, 70) };
                case 1: return new CityResource { Food = GameMath.Rand(50, 90) };
                case 2: return new CityResource { Gold = GameMath.Rand(80, 120) };
                case 3: return new CityResource { Treasure = isAI ? 1 : GameMath.Rand(1, 3) };
            }
            // Types 6 and 7 end here with Resource.Empty.
            return Resource.Empty;
        }
        /// <summary>
        /// 搜索武将
        /// </summary>
        /// <param name="city"></param>
        /// <param name="operater"></param>
        /// <returns></returns>
        private static GeneralResource City_SearchGeneral(City city, General operater)
        {
            Kingdom kingdom = city.GetKingdom();
            bool isAI = kingdom.IsAI();
            General king = kingdom.GetKing();
            General[] generals = GameData.GetAllGenerals();
            // Candidates in the searched city are any dismissed general there, or an unemployed
            // one whose start condition fits. That means no condition, persuasion tied to this
            // operator, or joining tied to this kingdom. For AI kingdoms persuasion tied to the
            // king also counts, and for human kingdoms a special start when the operator is the
            // king.
            var candidates = generals.Where((g) =>
            {
                return g.CityId == city.Id && (g.Status == GeneralStatus.Dismissed || (g.Status == GeneralStatus.NotEmployed
                    && (g.StartMethod == GeneralStartMethod.None
                    || (g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == operater.Id)
                    || (g.StartMethod == GeneralStartMethod.Join && g.StartRelatedId == kingdom.Id)
                    || (isAI && g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == king.Id)
                    || (!isAI && g.StartMethod == GeneralStartMethod.Special && operater.IsKing))))
                    ;
            });
            // Neighbouring cities are searched only when the home city has no candidate; there the
            // no-condition start (None) is left out, so such generals are found only in their own
            // city.
            if (candidates.Count() == 0)
            {
                //查找相邻城市
                short[] connectedCityIds = city.GetConnectedCities().Select((c) => { return c.Id; }).ToArray();

                candidates = generals.Where((g) =>
                {
                    return connectedCityIds.Contains(g.CityId) && (g.Status == GeneralStatus.Dismissed || (g.Status == GeneralStatus.NotEmployed
                        && ((g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == operater.Id)
                        || (g.StartMethod == GeneralStartMethod.Join && g.StartRelatedId == kingdom.Id)
                        || (isAI && g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == king.Id)
                        || (!isAI && g.StartMethod == GeneralStartMethod.Special && operater.IsKing))))
                        ;
                });
            }
            // Where is deferred, so each Count() and the ToArray below rerun the filter over all
            // generals.
            if (candidates.Count() > 0)
            {
                // Picks one candidate by a random index from 0 to Count − 1.
                return new GeneralResource { General = candidates.ToArray()[GameMath.Rand(0, candidates.Count() - 1)] };
            }
            return null;
        }
        #endregion

        #region 增加城市属性
        internal static int City_AddRule(General leader, CityResource given)
        {
            // Integer arithmetic: 200 gold and no food with morality 80 give 16000 / 2000 = 8, × a
            // draw of 13 = 104, / 10 = 10. When (food + gold) × morality is under 2000 the result
            // is 0.
            return (given.Food + given.Gold) * leader.Morality / 2000 * GameMath.Rand(DIFFICULTY_FIX, 16) / 10;
        }
        #endregion

        #region 征兵
        internal static int City_RecruitFee(int army)
        {
            // Five troops per gold.
            return army / 5;
        }

        internal static int City_RecruitArmy(int gold)
        {
            // Converts gold to troops at the same ratio as City_RecruitFee, rounded down to whole
            // hundreds: 130 gold gives 650, truncated to 600, and City_RecruitFee(600) is 120. The
            // remaining gold is not handled here.
            return gold * 5 / 100 * 100;
        }
        #endregion

        #region 单挑
        public static bool Duel_JudgeSuccess(FightArmy attacker, FightArmy defender)
        {
            // A defender that leads its side starts at 30, any other at 70.
            int baseChance = defender.BattleArmy.IsLeader ? 30 : 70;

            General g = attacker.BattleArmy.General;
            General dg = defender.BattleArmy.General;
            // The attacker's lead in force, half its lead in leader amount and a fortieth of its
            // troop lead each lower this value; noise between −5 and 5 is added, then the result
            // is clamped to 5–90.
            int chance = baseChance - (g.Force - dg.Force) - (attacker.Leader.Amount - defender.Leader.Amount) / 2 - (FightArmyLogic.GetArmyAmount(attacker, false) - FightArmyLogic.GetArmyAmount(defender, false)) / 40 + GameMath.Rand(-5, 5);
            chance = GameMath.Clamp(chance, 5, 90);

            // The defender's intelligence scales it down by a percentage. Intelligence 90 draws
            // between 20 and 45, while intelligence 40 draws between −30 and 20 and can raise it.
            // Example: chance 50 with a draw of 30 gives 50 × 70 / 100 = 35.
            int success = chance * (100 - GameMath.Rand(dg.Intelligence - 70, dg.Intelligence / 2)) / 100;
            if (g.Morality < 30)
            {
                // An attacker with morality under 30 adds a random bonus up to 30 − morality; this
                // comes after the clamp, so success can exceed 90.
                success += GameMath.Rand(0, 30 - g.Morality);
            }
            // Writes the computed chance to the Unity console on every call.
            UnityEngine.Debug.Log("单挑成功概率：" + success);
            return GameMath.Rate(success, 100);
        }

        #region 单挑AP
        public static int Duel_GetActionPoint(FightArmy army)
        {
            General g = army.BattleArmy.General;
            int equipmentWeight = g.GetWeapon().Weight + g.GetArmor().Weight;
            // Example: leader amount 80 and force 90 give 17; with equipment weight 5 and a draw
            // of 25 the result is 37. Heavy equipment on a weak general can push it toward zero or
            // below.
            return (army.Leader.Amount + g.Force) / 10 - equipmentWeight + GameMath.Rand(20, 30);
        }
        #endregion

        public static int Duel_GetDamage(FightArmy attacker, FightArmy defender, DuelCommand command)
        {
            int base_Hit = 100;
            General g = attacker.BattleArmy.General;
            General dg = defender.BattleArmy.General;

            int wiCrit;
            int wiHit;
            EquipmentLogic.GetExtraProperties(g.GetWeapon(), out wiCrit, out wiHit);
            int waCrit;
            int waEva;
            EquipmentLogic.GetExtraProperties(dg.GetArmor(), out waCrit, out waEva);

            // Hit chance per command is 70 for heavy, 30 for critical and 100 for any other. It is
            // then adjusted by half the force difference, the weapon's hit bonus and the armor's
            // evasion. Example: a heavy blow at force 90 against 70, with hit +5 and evasion 3,
            // gives 70 + 10 + 5 − 3 = 82.
            if (command == DuelCommand.Heavy) base_Hit = 70;//重击
            if (command == DuelCommand.Ctritical) base_Hit = 30;//暴击,伤害翻倍
            base_Hit = base_Hit + (g.Force - dg.Force) / 2 + wiHit - waEva;
            bool isHit = GameMath.Rate(base_Hit, 100);
            int damage = 0;
            // A critical command computes damage even on a miss; the miss turns it into a negative
            // value below.
            if (isHit || command == DuelCommand.Ctritical)//命中
            {
                int forceFactor = Army_AttackBaseFactor(g.Force);
                // Same base as Fight_GetDamage: force factor from _forceFactors times force over
                // 100, plus a draw between 1 and 9.
                int baseDamage = forceFactor * g.Force / 100 + GameMath.Rand(1, 9);
                int weaponDamage = baseDamage + g.GetWeapon().Property;
                // Armor is subtracted before halving, and the floor of 2 applies before command
                // scaling, so a plain attack that hits still deals at least 1.
                damage = (weaponDamage - dg.GetArmor().Property) / 2 + GameMath.Rand(-5, 5);
                if (damage < 2) damage = 2;
                if (command == DuelCommand.Attack)//攻击,50%伤害
                {
                    damage /= 2;
                }
                if (command == DuelCommand.Heavy)//重击,100%伤害
                {
                    damage = damage;
                }
                if (command == DuelCommand.Ctritical)//暴击,命中伤害翻倍,未命中则为负值
                {
                    damage = isHit ? damage * 2 : -damage;
                }
            }
            // Critical bonuses of weapon and armor apply only to positive damage, so a failed
            // critical keeps its negative value, and positive damage is clamped at 0.
            if (damage > 0)
            {
                damage = GameMath.Clamp(damage + wiCrit - waCrit, 0, 99999);
            }
            return damage;
        }

        #endregion

        #region 一般武将
        /// <summary>
        /// 诱降
        /// </summary>
        /// <returns></returns>
        public static FightUnitStatus Duel_Induce(FightArmy sender, FightArmy receiver, out float capturePercent)
        {
            // Outcome weights in thousandths for idle, flee, leave and capture, passed to
            // GameMath.Possibility as indexes 0–3. Branches left empty keep 1000 idle, so nothing
            // happens.
            int idleRate = 1000;
            int fleeRate = 0;
            int leaveRate = 0;
            int captureRate = 0;

            // Three nested bands pick the weights. They are sender intelligence plus morality
            // (180+, 130–179, under 130), receiver loyalty (80+, 50–79, under 50) and receiver
            // leader amount (80+, 50–79, under 50). Example: sender 150, loyalty 40, amount 60
            // give idle 250, leave 500, capture 250.
            int senderPower = sender.BattleArmy.General.Intelligence + sender.BattleArmy.General.Morality;
            int loyal = receiver.BattleArmy.General.Loyal;
            int amount = receiver.Leader.Amount;
            //施压方智力+道德>=180
            if (senderPower >= 180)
            {
                //武将忠诚>=80
                if (loyal >= 80)//(100~80)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {

                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {

                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 500;
                        fleeRate = 500;
                    }
                }
                //武将忠诚>=50
                else if (loyal >= 50)//(80~50)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {
                        idleRate = 875;
                        fleeRate = 125;
                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {

                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 500;
                        fleeRate = 250;
                        leaveRate = 250;
                    }
                }
                //武将忠诚<50
                else//(50~0)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {
                        idleRate = 750;
                        captureRate = 250;
                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 250;
                        leaveRate = 250;
                        captureRate = 500;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 0;
                        fleeRate = 500;
                        captureRate = 500;
                    }
                }
            }
            //施压方智力+道德>=130
            else if (senderPower >= 130)
            {
                //武将忠诚>=80
                if (loyal >= 80)//(100~80)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {

                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 750;
                        fleeRate = 250;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 750;
                        fleeRate = 250;
                    }
                }
                //武将忠诚>=50
                else if (loyal >= 50)//(80~50)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {

                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 500;
                        fleeRate = 250;
                        leaveRate = 250;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 500;
                        fleeRate = 500;
                    }
                }
                //武将忠诚<50
                else//(50~0)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {
                        idleRate = 500;
                        leaveRate = 250;
                        captureRate = 250;
                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 250;
                        leaveRate = 500;
                        captureRate = 250;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 250;
                        leaveRate = 250;
                        captureRate = 500;
                    }
                }
            }
            //施压方智力+道德<130
            else
            {
                //武将忠诚>=80
                if (loyal >= 80)//(100~80)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {

                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {

                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 500;
                        fleeRate = 500;
                    }
                }
                //武将忠诚>=50
                else if (loyal >= 50)//(80~50)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {
                        idleRate = 500;
                        fleeRate = 500;
                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 250;
                        leaveRate = 500;
                        captureRate = 250;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 250;
                        fleeRate = 250;
                        captureRate = 500;
                    }
                }
                //武将忠诚<50
                else//(50~0)
                {
                    //武将党羽>=80
                    if (amount >= 80)//(100~80)
                    {
                        idleRate = 500;
                        fleeRate = 250;
                        captureRate = 250;
                    }
                    //武将党羽>=50
                    else if (amount >= 50)//(80~50)
                    {
                        idleRate = 250;
                        fleeRate = 250;
                        captureRate = 500;
                    }
                    //武将党羽<50
                    else//(50~0)
                    {
                        idleRate = 250;
                        captureRate = 750;
                    }
                }
            }
            //道德过低修正
            if (sender.BattleArmy.General.Morality < 20)
            {
                // For example, morality 10 moves 50 weight from no effect to capture. idleRate
                // can go negative when its branch weight is small.
                int reduce = 5 * (20 - sender.BattleArmy.General.Morality);
                idleRate -= reduce;
                captureRate += reduce;
            }
            //武将党羽<10则无投靠
            if (amount < DIFFICULTY_FIX)
            {
                // Any leave weight moves to capture: sender 190, loyalty 60 and amount 5 turn idle
                // 500, flee 250, leave 250 into capture 250 with leave 0.
                captureRate += leaveRate;
                leaveRate = 0;
            }
            // Result 0 is idle, 1 flee, 2 leave, 3 capture.
            int status = GameMath.Possibility(idleRate, fleeRate, leaveRate, captureRate);
            FightUnitStatus fs = FightUnitStatus.Idle;
            if (status == 1)
            {
                fs = FightUnitStatus.Flee;
            }
            if (status == 2)
            {
                fs = FightUnitStatus.Leave;
            }
            if (status == 3)
            {
                fs = FightUnitStatus.Capture;
            }
            // Every branch's weights sum to 1000 and both corrections keep that sum, so this is
            // the capture weight's share of the total, e.g. 750 gives 0.75.
            capturePercent = captureRate / 1000.0f;
            return fs;
        }

        /// <summary>
        /// 逃跑
        /// </summary>
        /// <param name="fleeArmy"></param>
        /// <param name="opArmy"></param>
        /// <returns></returns>
        public static FightUnitStatus Duel_Flee(FightArmy fleeArmy, FightArmy opArmy)
        {
            General g = fleeArmy.BattleArmy.General;
            General otherg = opArmy.BattleArmy.General;

            // Success weight is the fleeing general's lead in force plus half its lead in
            // intelligence, clamped to 0–40, then ±10 noise, so it can end below 0 or above 40.
            int successFix = GameMath.Clamp(g.Force - otherg.Force + (g.Intelligence - otherg.Intelligence) / 2, 0, 40) + GameMath.Rand(-10, 10);
            // Capture weight is the opponent's lead in force plus its lead in leader amount,
            // clamped to 0–20, with ±5 noise.
            int failedFix = GameMath.Clamp(otherg.Force - g.Force + opArmy.Leader.Amount - fleeArmy.Leader.Amount, 0, 20) + GameMath.Rand(-5, 5);

            // Idle takes the rest of 100: a success weight of 20 and a capture weight of 3 leave
            // 77. Index 1 maps to Flee and 2 to Capture.
            int idleFix = 100 - successFix - failedFix;
            int status = GameMath.Possibility(idleFix, successFix, failedFix);
            FightUnitStatus fs = FightUnitStatus.Idle;
            if (status == 1)
            {
                fs = FightUnitStatus.Flee;
            }
            if (status == 2)
            {
                fs = FightUnitStatus.Capture;
            }
            return fs;
        }
        #endregion

        #region 战场
        #region 战斗队形
        /// <summary>
        /// 获取站位列表
        /// </summary>
        /// <param name="format"></param>
        /// <param name="isAI"></param>
        /// <returns></returns>
        public static Point[] Fight_GetFormatPoints(FightFormat format, bool isAI)
        {
            // (int)format − 1 selects one of five formations of 11 points each; (2, 4) comes first
            // in every one. Without mirroring this returns the table's own array, so writing into
            // it would change the formation for later calls.
            Point[] points = _formatPoints[(int)format - 1];

            if (isAI)
            {
                // The AI side is mirrored horizontally: x becomes 19 − x, so (2, 4) becomes (17,
                // 4), and Y is unchanged.
                points = points.Select((p) => { return new Point(19 - p.X, p.Y); }).ToArray();
            }

            return points;
        }
        /// <summary>
        /// One row per FightFormat value in enum order from 1, each with 11 grid positions.
        /// </summary>
        private static readonly Game.Data.Point[][] _formatPoints = new Game.Data.Point[][] 
		{ 
			new Game.Data.Point[]{
			new Game.Data.Point(2, 4), new Game.Data.Point(3, 0), new Game.Data.Point(3, 1), new Game.Data.Point(3, 2), 
			new Game.Data.Point(4, 3), new Game.Data.Point(4, 4), new Game.Data.Point(4, 5), 
			new Game.Data.Point(5, 6), new Game.Data.Point(5, 7), new Game.Data.Point(4, 8), new Game.Data.Point(6, 8)
			},
            new Game.Data.Point[]{
			new Game.Data.Point(2, 4), new Game.Data.Point(3, 3), new Game.Data.Point(3, 5), 
			new Game.Data.Point(4, 2), new Game.Data.Point(4, 6), 
			new Game.Data.Point(5, 1), new Game.Data.Point(5, 3), new Game.Data.Point(5, 5), new Game.Data.Point(5, 7), 
			new Game.Data.Point(6, 0), new Game.Data.Point(6, 8)
			},
            new Game.Data.Point[]{
			new Game.Data.Point(2, 4), new Game.Data.Point(3, 1), new Game.Data.Point(3, 3), new Game.Data.Point(3, 5), new Game.Data.Point(3, 7), 
			new Game.Data.Point(4, 2), new Game.Data.Point(4, 4), new Game.Data.Point(4, 6), 
			new Game.Data.Point(5, 3), new Game.Data.Point(5, 5), 
			new Game.Data.Point(6, 4)
			},
            new Game.Data.Point[]{
			new Game.Data.Point(2, 4), new Game.Data.Point(3, 3), new Game.Data.Point(3, 5), 
			new Game.Data.Point(4, 2), new Game.Data.Point(4, 4), new Game.Data.Point(4, 6), 
			new Game.Data.Point(5, 3), new Game.Data.Point(5, 5), 
			new Game.Data.Point(6, 2), new Game.Data.Point(6, 4), new Game.Data.Point(6, 6)
			},
            new Game.Data.Point[]{
			new Game.Data.Point(2, 4), new Game.Data.Point(3, 3), new Game.Data.Point(3, 5), 
			new Game.Data.Point(6, 1), new Game.Data.Point(6, 7), 
			new Game.Data.Point(7, 1), new Game.Data.Point(7,  7), 
			new Game.Data.Point(7, 0), new Game.Data.Point(7, 8), new Game.Data.Point(8, 1), new Game.Data.Point(8, 7)
			}};
        #endregion

        #region 计算兵种数量
        public static int Fight_GetUnitCountByType(General general, FightUnitType unitType, bool isDefenceCastle)
        {
            // Level is clamped to 1–8 to match the eight table rows, and force picks a band (under
            // 50, 50–79, or 80 and above), each owning three columns.
            int level = GameMath.Clamp(general.Level, 1, 8);
            int index = 0;
            if (general.Force >= 80)
            {
                index = 2;
            }
            else if (general.Force >= 50)
            {
                index = 1;
            }

            // The column is band × 3 + (int)unitType − 2, so unit type values 2–4 address the
            // band's three columns. Example: level 3 and force 85 read row {1,4,5,2,3,5,3,3,4} at
            // columns 6–8, giving 3, 3 and 4.
            int value = _unitTypeAmount[level - 1][index * 3 + (int)unitType - 2];

                // Defending a castle puts the other two types' counts onto archers and sets
                // cavalry and infantry to 0.
                if (isDefenceCastle)
                {
                    if (unitType == FightUnitType.Archer)
                    {
                        value += _unitTypeAmount[level - 1][index * 3 + (int)FightUnitType.Cavary - 2];
                        value += _unitTypeAmount[level - 1][index * 3 + (int)FightUnitType.Infantry - 2];
                    }
                    else if (unitType == FightUnitType.Cavary || unitType == FightUnitType.Infantry)
                    {
                        value = 0;
                    }
                }
            return value;
        }
        internal static int Army_AttackBaseFactor(int force)
        {
            return GameMath.Lookup(_forceFactors, force);
        }

        internal static int Army_AmountBaseFactor(int amount)
        {
            return GameMath.Lookup(_amountFactors, amount);
        }

        /// <summary>
        /// Eight rows by general level; each row holds three triples, one per force band, and every
        /// triple sums to 10.
        /// </summary>
        private static readonly int[][] _unitTypeAmount = new int[][]
        {
            new int[]{0,3,7,1,2,7,2,3,5},
            new int[]{0,4,6,1,3,6,2,4,4},
            new int[]{1,4,5,2,3,5,3,3,4},
            new int[]{2,3,5,3,3,4,4,3,3},
            new int[]{2,4,4,3,4,3,5,3,2},
            new int[]{3,4,3,4,3,3,5,4,1},
            new int[]{4,3,3,5,3,2,6,3,1},
            new int[]{4,4,2,5,4,1,6,4,0}
        };

        /// <summary>
        /// Ascending force bounds in the first row and attack factors in the second; the last
        /// bound, 999, covers any higher force.
        /// </summary>
        private static readonly int[][] _forceFactors = new int[][] 
        { 
            new int[] { 64, 79, 86, 91, 96, 110, 133, 160, 999 },
            new int[] { 45, 50, 55, 60, 65, 70, 80, 90, 100 },
        };

        /// <summary>
        /// Same layout for troop amounts, with bounds up to 100.
        /// </summary>
        private static readonly int[][] _amountFactors = new int[][]
        {
            new int[]{14,34,59,79,89,99,100},
            new int[]{20,40,50,70,85,90,100}
        };
        #endregion

        /// <summary>
        /// 计算士兵的伤害值
        /// </summary>
        /// <param name="attacker"></param>
        /// <param name="defender"></param>
        /// <returns></returns>
        public static int Fight_GetDamage(FightUnit attacker, FightUnit defender)
        {
            General g = attacker.FightArmy.BattleArmy.General;

            int forceFactor = Army_AttackBaseFactor(g.Force);
            int amountFactor = Army_AmountBaseFactor(attacker.Amount);
            // Damage starts from force factor × force / 100 plus a draw of 1–9, is changed by
            // attacker type and strategies, then scaled by the troop amount factor and reduced by
            // defender type.
            int baseDamage = forceFactor * g.Force / 100 + GameMath.Rand(1, 9);

            if (attacker.Type == FightUnitType.General)
            {
                baseDamage += g.GetWeapon().Property;
            }
            else if (attacker.Type == FightUnitType.Archer)
            {
                // Archers deal 70% in integer division; FireArrow adds a further 0–9 only for
                // archers.
                baseDamage = 70 * baseDamage / 100;
                if (attacker.FightArmy.HasStrategy(FightStrategy.FireArrow))
                {
                    baseDamage += GameMath.Rand(0, 9);
                }
            }
            // Raise on the attacking army adds 5–9 for every unit type, after the type-specific
            // changes.
            if (attacker.FightArmy.HasStrategy(FightStrategy.Raise))
            {
                baseDamage += GameMath.Rand(5, 9);
            }

            General dg = defender.FightArmy.BattleArmy.General;
            // The attacking unit's amount factor scales damage as a percentage.
            int rawDamage = amountFactor * baseDamage / 100;
            if (defender.Type == FightUnitType.General)
            {
                // Generals take half, minus armor; a negative result becomes 0 at the return.
                rawDamage = rawDamage / 2 - dg.GetArmor().Property;
            }
            else if (defender.Type == FightUnitType.Cavary)
            {
                // Cavalry take about three quarters, rounded down in two parts: raw 30 gives 7 +
                // 15 = 22.
                rawDamage = rawDamage / 4 + rawDamage / 2;
            }
            if (defender.FightArmy.HasStrategy(FightStrategy.Raise))
            {
                // Raise on the defending army subtracts a draw of 5–9 scaled by the attacker's
                // amount factor.
                rawDamage = rawDamage - amountFactor * GameMath.Rand(5, 9) / 100;
            }
            return rawDamage <= 0 ? 0 : rawDamage;
        }

        public static int Fight_GetStrategyPoint(General general)
        {
            // Intelligence above 99 adds one point per further 5, so intelligence 110 gains 2
            // more.
            int sp = GameMath.Lookup(_strategyPoint, general.Intelligence);
            if (general.Intelligence > 99)
            {
                sp += (general.Intelligence - 99) / 5;
            }
            return sp;
        }

        public static int Fight_GetStrategyCost(FightStrategy strategy)
        {
            // Strategies not listed cost 3, the same as Stop.
            int cost = 3;
            switch (strategy)
            {
                case FightStrategy.Bomb: cost = 12; break;
                case FightStrategy.Challenge: cost = 5; break;
                case FightStrategy.FireArrow: cost = 10; break;
                case FightStrategy.LongBow: cost = 7; break;
                case FightStrategy.Raise: cost = 8; break;
                case FightStrategy.Stop: cost = 3; break;
            }
            return cost;
        }

        public static int Fight_GetBombDamage(FightUnit attacker, FightUnit defender)
        {
            // Fixed damage: 50 against a general, 100 against any other unit, whatever either
            // unit's stats.
            return defender.Type == FightUnitType.General ? 50 : 100;
        }

        /// <summary>
        /// Intelligence bounds from 15 to 99 paired with points 1 to 12.
        /// </summary>
        private static readonly int[][] _strategyPoint = new int[][]{
            new int[]{15, 23, 30, 38, 46, 53, 61, 69, 76, 84, 92, 99},
            new int[]{1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12}
        };
        #endregion

        #region 武将
        internal static int General_AddLoyal(General leader, CityResource reward)
        {
            int result = 0;
            // Gold takes precedence; treasure counts only when no gold is given, and a reward with
            // neither, food only or empty, costs 20 loyalty.
            if (reward.Gold > 0)
            {
                // Gold above 100 gets 0.25 more multiplier per extra hundred, so 300 gold gives
                // 1.5. Example: morality 60, 300 gold and a draw of 8 give (6 + 15) × 0.8 × 1.5 =
                // 25.2 before GameMath.Int.
                float fixGoldRate = reward.Gold <= 100 ? 1 : 1 + (reward.Gold / 100f - 1) * 0.25f;
                result += GameMath.Int((leader.Morality / 10f + reward.Gold / 20f) * GameMath.Rand(7, 10) / 10f * fixGoldRate);
            }
            else if (reward.Treasure > 0)
            {
                // Each treasure is worth morality / 10 + 3, times a draw of 10–16 over 10: two
                // treasures at morality 60 with a draw of 12 give 2 × 9 × 1.2 = 21.6 before
                // GameMath.Int.
                result += GameMath.Int(reward.Treasure * (leader.Morality / 10f + 3) * GameMath.Rand(10, 16) / 10f);
            }
            else
            {
                result = -20;
            }
            return result;
        }

        internal static int General_AddIntelligence(General general)
        {
            // Returns the gain only and leaves the general unchanged; from intelligence 70 on it
            // is 0, and the bands match General_StudyFee.
            int add = 0;
            if (general.Intelligence <= 30)
            {
                add = GameMath.Rand(5, 9);
            }
            else if (general.Intelligence <= 60)
            {
                add = GameMath.Rand(8, 12);
            }
            else if (general.Intelligence < 70)
            {
                add = GameMath.Rand(6, 10);
            }
            return add;
        }

        internal static int General_AddMorality(General general, float rate = 0.33f)
        {
            // With chance rate the gain depends on the morality band, and 80 and above gains
            // nothing; when the chance fails a general under 40 still gains 1. The gain is written
            // to general.Morality here and also returned.
            int add = 0;
            if (GameMath.Percentage(rate))
            {
                if (general.Morality <= 40)
                {
                    add = GameMath.Rand(4, 6);
                }
                else if (general.Morality <= 70)
                {
                    add = GameMath.Rand(3, 5);
                }
                else if (general.Morality < 80)
                {
                    add = GameMath.Rand(2, 3);
                }
            }
            else if (general.Morality < 40)
            {
                add = 1;
            }
            general.Morality += add;
            return add;
        }

        internal static int General_StudyFee(General general)
        {
            // Bands mirror General_AddIntelligence: 30 up to intelligence 30, 20 up to 60, 10
            // under 70, and 0 from 70 on, where no study gain is possible either.
            int result = 0;
            if (general.Intelligence <= 30)
            {
                result = 30;
            }
            else if (general.Intelligence <= 60)
            {
                result = 20;
            }
            else if (general.Intelligence < 70)
            {
                result = 10;
            }
            return result;
        }

        internal static int General_CureFee()
        {
            return 50;
        }

        internal static int General_Sow(General operater, General target)
        {
            int result = 0;
            // Chance is (intelligence + morality) × (98 − loyalty) / 200: 80 and 60 against
            // loyalty 78 give 14. Loyalty 98 or more gives 0 or less.
            if (GameMath.Rate((operater.Intelligence + operater.Morality) * (98 - target.Loyal) / 200, 100))
            {
                int amount = operater.Intelligence / 20 + GameMath.Rand(0, 3);
                // The loss is intelligence / 20 plus 0–3, capped at the target's current loyalty.
                result = Math.Min(target.Loyal, amount);
            }
            return result;
        }

        internal static bool General_Defection(General operater, General target)
        {
            int loyalFix = 0;
            int divisor = 0;
            // Lower loyalty gives a larger bonus and a smaller divisor; above 75 the divisor stays
            // 0 and && returns false without a random draw.
            if (target.Loyal <= 30)
            {
                loyalFix = 5000;
                divisor = 250;
            }
            else if (target.Loyal <= 40)
            {
                loyalFix = 4000;
                divisor = 450;
            }
            else if (target.Loyal <= 50)
            {
                loyalFix = 3000;
                divisor = 900;
            }
            else if (target.Loyal <= 60)
            {
                loyalFix = 2000;
                divisor = 1300;
            }
            else if (target.Loyal <= 70)
            {
                loyalFix = 1000;
                divisor = 2000;
            }
            else if (target.Loyal <= 75)
            {
                loyalFix = 0;
                divisor = 2400;
            }

            // Example: intelligence 90, morality 80 and level 3 against loyalty 45 give (7200 +
            // 3000 + 200) / 900 = 11 out of 100.
            return divisor > 0 && GameMath.Rate((operater.Intelligence * operater.Morality + loyalFix + (operater.Level - 1) * 100) / divisor, 100);
        }

        internal static bool General_GetExperience(General operater, int killArmy)
        {
            int lastLevel = operater.Level;
            operater.Experience += killArmy;

            // The level comes from experience in whole hundreds through _levelExperience.
            int level = GameMath.Lookup(_levelExperience, operater.Experience / 100);

            // Only one force bonus is granted per call even when several levels are gained at
            // once, sized by the current force: lower force gains more.
            if (level > operater.Level)
            {
                operater.Force += GameMath.Lookup(_levelAddForce, operater.Force);
            }
            // The looked-up level is written back whatever the previous level was.
            operater.Level = level;
            return level > lastLevel;
        }

        /// <summary>
        /// Bounds on experience / 100 paired with levels 1–8.
        /// </summary>
        private static readonly int[][] _levelExperience = new int[][]
        {
            new int[]{19, 39, 69, 99, 149, 199, 299, 300},
            new int[]{1, 2, 3, 4, 5, 6, 7, 8}
        };
        /// <summary>
        /// Force bounds paired with force gains from 6 down to 1.
        /// </summary>
        private static readonly int[][] _levelAddForce = new int[][]
        {
            new int[]{49, 59, 69, 79, 89, 108},
            new int[]{6, 5, 4, 3, 2, 1}
        };

        #endregion

        #region 势力
        /// <summary>
        /// 势力联盟
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="operater"></param>
        /// <param name="requirement"></param>
        /// <returns></returns>
        internal static bool Kingdom_AskAlliance(Kingdom source, Kingdom target, General operater, out CityResource requirement)
        {
            // A positive score means the asking kingdom is stronger, which raises the acceptance
            // chance by half the difference.
            int score = source.Score - target.Score;
            // Example: morality 70 and intelligence 80 give 50; a score gap of −40 makes it 30 out
            // of 100.
            bool result = GameMath.Rate((operater.Morality + operater.Intelligence) / 3 + score / 2, 100);
            if (result)
            {
                int type = GameMath.Rand(0, 1);
                // On acceptance the target demands food or gold at random. A weaker asker pays
                // more: with score −100 food is drawn from 300–500 and gold from 300–400,
                // otherwise either from 100–200.
                requirement = type == 0 ? new CityResource { Food = score < 0 ? GameMath.Rand(200 - score, 400 - score) : GameMath.Rand(100, 200) } : new CityResource { Gold = score < 0 ? GameMath.Rand(200 - score, 300 - score) : GameMath.Rand(100, 200) };
            }
            else
            {
                // requirement is null whenever the answer is no.
                requirement = null;
            }
            return result;
        }

        internal static int Kingdom_GetCommandCount(int cityCount)
        {
            // Returns the third value of the row whose inclusive range holds cityCount; with no
            // match, such as 0 cities or more than 32, FirstOrDefault gives 0. Example: 10 cities
            // give 8.
            return _commandRule.Where((p) => { return p[0] <= cityCount && p[1] >= cityCount; }).Select((p) => { return p[2]; }).FirstOrDefault();
        }

        internal static int Kingdom_GetDominationRate(Kingdom source)
        {
            // Sums average loyalty, officer count × 100 / 130 and average city rule, then divides
            // by 3 in integers. Example: loyalty 70, 13 officers (10) and rule 60 give 140 / 3 =
            // 46. Enumerable.Average throws for a kingdom with no cities.
            General king = source.GetKing();
            //君主以外武将的平均忠诚 (0 when the king is the only general)
            double averageLoyalty = source.GetGenerals().Where((g) => { return g != king; }).Select((g) => { return (double)g.Loyal; }).DefaultIfEmpty().Average();
            int officerScore = source.GetGenerals().Where((g) => { return g != king; }).Count() * 100 / 130;
            //全体城市的平均治安等级
            double averageRule = source.GetCities().Average((x) => { return x.Rule; });
            //平均得到势力支配度
            return (int)(averageLoyalty + officerScore + averageRule) / 3;
        }

        /// <summary>
        /// Rows of lowest city count, highest city count and command count; the ranges run without
        /// gaps from 1 to 32.
        /// </summary>
        static readonly List<Int16[]> _commandRule = new List<Int16[]>() { 
            new Int16[] { 1, 3, 3 }, 
            new Int16[] { 4, 4, 4 },  
            new Int16[] { 5, 5, 5 }, 
            new Int16[] { 6, 8, 7 }, 
            new Int16[] { 9, 12, 8 }, 
            new Int16[] { 13, 16, 9 }, 
            new Int16[] { 17, 19, 10 }, 
            new Int16[] { 20, 23, 11 }, 
            new Int16[] { 24, 27, 12 }, 
            new Int16[] { 28, 32, 13 } 
        };
        #endregion

        /// <summary>
        /// One row of the search table: an inclusive morality range, an inclusive intelligence
        /// range, and cumulative bounds indexed by outcome type 0–7.
        /// </summary>
        class SearchData
        {
            public int MinMorality { get; set; }
            public int MaxMorality { get; set; }
            public int MinIntelligence { get; set; }
            public int MaxIntelligence { get; set; }
            public double[] Rates { get; set; }
        }
        /// <summary>
        /// Nine rows cover the morality and intelligence bands 0–40, 41–80 and 81–999; every Rates
        /// array has eight entries ending in 1.
        /// </summary>
        static readonly SearchData[] _searchTable = new SearchData[]{ 
            new SearchData { MinMorality = 0, MaxMorality = 40, MinIntelligence = 0, MaxIntelligence = 40, Rates = new double[]{ 0.25, 0, 0, 0, 0, 0, 0, 1 } },
            new SearchData { MinMorality = 0, MaxMorality = 40, MinIntelligence = 41, MaxIntelligence = 80, Rates = new double[]{ 0.25, 0.50, 0, 0, 0, 0, 0, 1 } },
            new SearchData { MinMorality = 0, MaxMorality = 40, MinIntelligence = 81, MaxIntelligence = 999, Rates = new double[]{ 0, 0.125, 0.375, 0.75, 0, 0, 0, 1 } },

            new SearchData { MinMorality = 41, MaxMorality = 80, MinIntelligence = 0, MaxIntelligence = 40, Rates = new double[]{ 0.25, 0.375, 0, 0, 0, 0.625, 0, 1 } },
            new SearchData { MinMorality = 41, MaxMorality = 80, MinIntelligence = 41, MaxIntelligence = 80, Rates = new double[]{ 0, 0.25, 0, 0, 0, 0.625, 0, 1 } },
            new SearchData { MinMorality = 41, MaxMorality = 80, MinIntelligence = 81, MaxIntelligence = 999, Rates = new double[]{ 0, 0, 0.125, 0.375, 0, 0.75, 0, 1 } },

            new SearchData { MinMorality = 81, MaxMorality = 999, MinIntelligence = 0, MaxIntelligence = 40, Rates = new double[]{ 0.375, 0, 0, 0, 0.50, 0.75, 0, 1 } },
            new SearchData { MinMorality = 81, MaxMorality = 999, MinIntelligence = 41, MaxIntelligence = 80, Rates = new double[]{ 0, 0, 0.25, 0, 0.50, 0.875, 0, 1 } },
            new SearchData { MinMorality = 81, MaxMorality = 999, MinIntelligence = 81, MaxIntelligence = 999, Rates = new double[]{ 0, 0, 0.25, 0.50, 0.875, 0, 0, 1 } },
        };
    }
}
