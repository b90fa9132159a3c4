/*
 * Extension methods on City that carry out the game's city actions: moving resources in and out,
 * developing farm, commerce, disaster defence and population, recruiting troops and generals,
 * trading food and treasure, and capturing cities and generals. CoreMethod supplies the gains and
 * fees, and these methods write them into the city's fields and adjust Rule and the acting
 * general's morality. AutoAssignLeader keeps leadership consistent, and MoveGenerals, AssignLeader
 * and CaptureCity call it after generals change city. Attorney runs a city by itself, spending the
 * gameplay's CommandCount one command per loop pass on curing, recruiting, studying, development
 * or searching.
 */
using System.Linq;
using Game.Core;
using Game.Data;
using UnityEngine;
using City = Game.Data.City;
using General = Game.Data.General;

namespace Game.Logic
{
    /// <summary>
    ///     城市逻辑
    /// </summary>
    public static class CityLogic
    {
        /// <summary>
        ///     是否有可用资源
        /// </summary>
        /// <param name="resource">资源</param>
        public static bool HasResource(this City city, CityResource resource)
        {
            // True only when the city covers every one of the three amounts; a zero field in
            // resource always passes.
            return city.Food >= resource.Food && city.Gold >= resource.Gold && city.Treasure >= resource.Treasure;
        }

        /// <summary>
        ///     增加资源
        /// </summary>
        /// <param name="resource">资源</param>
        public static void AddResource(this City city, CityResource resource)
        {
            // Adds each field as given, with no upper bound; RemoveResource below is the inverse.
            city.Food += resource.Food;
            city.Gold += resource.Gold;
            city.Treasure += resource.Treasure;
        }

        /// <summary>
        ///     减少资源
        /// </summary>
        /// <param name="resource">资源</param>
        public static void RemoveResource(this City city, CityResource resource)
        {
            // Subtracts without checking stock; HasResource is the matching test, and
            // DeliveryResource, RewardGeneral and GivePeople call this without it.
            city.Food -= resource.Food;
            city.Gold -= resource.Gold;
            city.Treasure -= resource.Treasure;
        }

        /// <summary>
        ///     招降
        /// </summary>
        /// <param name="general">武将</param>
        public static void RecruitGeneral(this City city, GeneralResource general)
        {
            // Hires the general into this city: the fee comes out of Gold with no check against
            // the balance, and CityId ties the general to the city.
            general.General.Status = GeneralStatus.Employed;
            city.Gold -= general.RecruitmentFee;
            general.General.CityId = city.Id;
        }

        /// <summary>
        ///     农业开发
        /// </summary>
        public static int DevelopFarm(this City city, General operater, int fee)
        {
            // When gold is short, nothing changes and 0 is returned; Attorney reads 0 as a failed
            // command.
            if (city.Gold < fee) return 0;
            var farm = CoreMethod.City_Develop(operater, fee);
            city.Farm += farm;
            city.Gold -= fee;
            // A gain of 32 or more earns 2 Rule and anything less earns 1; the general's morality
            // rises by gain/32, so a gain of 48 adds 1.5.
            city.Rule += farm >= 32 ? 2 : 1;
            CoreMethod.General_AddMorality(operater, farm / 32.0f);
            return farm;
        }

        /// <summary>
        ///     商业开发
        /// </summary>
        public static int DevelopCommerce(this City city, General operater, int fee)
        {
            if (city.Gold < fee) return 0;
            var commerce = CoreMethod.City_Develop(operater, fee);
            city.Commerce += commerce;
            city.Gold -= fee;
            // Same thresholds as DevelopFarm: a gain of 32 or more gives 2 Rule, and morality
            // grows by commerce/32.
            city.Rule += commerce >= 32 ? 2 : 1;
            CoreMethod.General_AddMorality(operater, commerce / 32.0f);
            return commerce;
        }

        /// <summary>
        ///     防灾
        /// </summary>
        public static int DevelopAntiDisaster(this City city, General operater, int fee)
        {
            if (city.Gold < fee) return 0;
            var antiDisaster = CoreMethod.City_AntiDisaster(operater, fee);
            city.AntiDisaster += antiDisaster;
            city.Gold -= fee;
            city.Rule += antiDisaster >= 32 ? 2 : 1;
            // Both operands are ints, so the division truncates before the float conversion: a
            // gain of 39 adds 1 morality, and a gain under 20 adds none.
            CoreMethod.General_AddMorality(operater, antiDisaster / 20);
            return antiDisaster;
        }

        /// <summary>
        ///     增加人口
        /// </summary>
        public static int AddPopulation(this City city, General operater, int fee)
        {
            if (city.Gold < fee) return 0;
            var population = CoreMethod.City_AddPopulation(operater, fee);
            city.Population += population;
            city.Gold -= fee;
            // Rule always rises by exactly 1 here; morality grows by one point per 1000 people, so
            // 500 people add 0.5.
            city.Rule++;
            CoreMethod.General_AddMorality(operater, population / 1000.0f);
            return population;
        }

        /// <summary>
        ///     自动指定领导
        /// </summary>
        public static void AutoAssignLeader(this City city)
        {
            var generals = city.GetGenerals();
            var kingdom = city.GetKingdom();
            // With no generals or no kingdom, the city is left without a leader.
            if (generals.Length > 0 && kingdom != null)
            {
                // Priority: a king stationed in the city always leads; otherwise a current leader
                // still among the generals keeps the post; failing both, the general with the
                // highest LeaderScore takes it.
                var king = kingdom.GetKing();
                if (generals.Contains(king))
                    city.LeaderId = king.Id;
                else if (!generals.Contains(city.GetLeader()))
                    city.LeaderId =
                        generals.OrderByDescending(g => g.LeaderScore)
                                .First().Id;
            }
            else
            {
                city.LeaderId = 0;
            }
        }

        /// <summary>
        ///     设置领导
        /// </summary>
        public static void AssignLeader(this City city, General general, bool force = false)
        {
            // Nothing to do when the general already leads this city.
            if (city.LeaderId == general.Id) return;
            // Read before CityId is overwritten below, so the previous city is still known.
            var oldCity = general.GetCity();
            // A city led by its kingdom's king keeps that leader unless force is set.
            if (city.LeaderId == city.GetKingdom().KingGeneralId && !force) return;
            city.LeaderId = general.Id;
            general.CityId = city.Id;
            // If the general was leading a different city, that city now picks a new leader from
            // the generals who remain.
            if (oldCity != null && oldCity != city &&
                oldCity.LeaderId == general.Id)
                oldCity.AutoAssignLeader();
        }

        /// <summary>
        ///     征兵
        /// </summary>
        public static int RecruitArmy(this City city, int army)
        {
            // No gold check is made; the fee from CoreMethod is deducted and returned, and the
            // troops go into the Redif reserve, not to any general.
            var fee = CoreMethod.City_RecruitFee(army);
            city.Redif += army;
            city.Gold -= fee;
            return fee;
        }

        /// <summary>
        /// 移动至
        /// </summary>
        public static void MoveGeneral(this City source, City target, General general)
        {
            // Single-general form of MoveGenerals.
            MoveGenerals(source, target, general);
        }

        /// <summary>
        ///     移动至
        /// </summary>
        public static void MoveGenerals(this City source, City target, params General[] generals)
        {
            // Moving within the same city, or moving nobody, changes nothing.
            if (source == target || generals.Length == 0) return;
            foreach (var general in generals)
                general.MoveToCity(target);
            // An unowned target takes the source's kingdom.
            if (target.KingdomId == 0) target.KingdomId = source.KingdomId;
            // TryEmpty runs before any leader reassignment, so a source emptied by the move loses
            // its kingdom and leader first.
            source.TryEmpty();
            if (generals.Contains(source.GetLeader()))
                source.AutoAssignLeader();
            // The target always re-evaluates its leader, so an arriving king takes over and a
            // target that had no leader gains one.
            target.AutoAssignLeader();
        }

        /// <summary>
        ///     占领
        /// </summary>
        public static void CaptureCity(this City source, City target, BattleCorps corps)
        {
            // Kept so the penalty below applies only to a city that belonged to a kingdom before
            // capture.
            var oldKingdom = target.KingdomId;
            target.KingdomId = source.KingdomId;
            // The corps leader becomes the city leader, and the corps' food and gold are added to
            // the city's stock.
            target.LeaderId = corps.Leader.General.Id;
            target.Food += corps.Food;
            target.Gold += corps.Gold;
            foreach (var general in corps.Generals) general.CityId = target.Id;
            // A source city left with no generals loses its owner and leader. If the source's
            // leader went with the corps, a new leader is picked from those who remain.
            if (source.GetGenerals().Length == 0)
            {
                source.KingdomId = 0;
                source.LeaderId = 0;
            }
            else if (corps.Generals.Contains(source.GetLeader()))
            {
                source.AutoAssignLeader();
            }
            if (oldKingdom != 0)
            {
                // Capturing an owned city halves Rule and cuts Farm, Commerce and Population to
                // three quarters; multiplying before dividing gives, for example, Farm 401 becomes
                // 1203/4 = 300.
                target.Rule /= 2;
                target.Farm = target.Farm * 3 / 4;
                target.Commerce = target.Commerce * 3 / 4;
                target.Population = target.Population * 3 / 4;
            }
        }

        /// <summary>
        ///     占领武将
        /// </summary>
        public static void CaptureGeneral(this City source, General general)
        {
            // The captured general joins this city as employed, with loyalty halved: 75 becomes
            // 37.
            general.CityId = source.Id;
            general.Status = GeneralStatus.Employed;
            general.Loyal /= 2;
        }

        /// <summary>
        ///     输送资源
        /// </summary>
        public static void DeliveryResource(this City source, City target, CityResource resource)
        {
            // Moves the amounts from source to target with no stock check on the source.
            source.RemoveResource(resource);
            target.AddResource(resource);
        }

        /// <summary>
        ///     奖励武将
        /// </summary>
        public static int RewardGeneral(this City source, General general, CityResource resource)
        {
            // The gain is computed from the king of the source's kingdom and the resource, not
            // from the general being rewarded.
            var loyalGain = CoreMethod.General_AddLoyal(source.GetKingdom().GetKing(), resource);
            source.RemoveResource(resource);
            // Capped so loyalty stops at 99: a general at Loyal 90 with a gain of 15 gets 9.
            loyalGain = Mathf.Min(loyalGain, 99 - general.Loyal);
            general.Loyal += loyalGain;
            return loyalGain;
        }

        /// <summary>
        ///     施舍
        /// </summary>
        public static int GivePeople(this City source, CityResource resource)
        {
            var leader = source.GetLeader();
            // The rule gain is computed from the city leader and the resource given away.
            var ruleGain = CoreMethod.City_AddRule(leader, resource);
            source.RemoveResource(resource);
            source.Rule += ruleGain;
            var king = source.GetKingdom().GetKing();
            // The king gains gain/20 morality, and a leader other than the king gains the same, so
            // a king who leads the city is credited once; a gain of 10 adds 0.5.
            CoreMethod.General_AddMorality(king, ruleGain / 20.0f);
            if (king != leader) CoreMethod.General_AddMorality(leader, ruleGain / 20.0f);
            return ruleGain;
        }

        /// <summary>
        ///     出售粮食
        /// </summary>
        public static int SellFood(this City source, int food)
        {
            // FoodSellPrice is gold per 100 food, with integer truncation: 250 food at 40 gives
            // 100 gold, and 30 food at 3 gives 0.
            var gold = food * source.FoodSellPrice / 100;
            source.Food -= food;
            source.Gold += gold;
            return gold;
        }

        /// <summary>
        ///     购买粮食
        /// </summary>
        public static int BuyFood(this City source, int gold)
        {
            // FoodBuyPrice is food per 100 gold, truncated the same way: 150 gold at 120 gives 180
            // food.
            var food = gold * source.FoodBuyPrice / 100;
            source.Food += food;
            source.Gold -= gold;
            return food;
        }

        /// <summary>
        ///     出售财宝
        /// </summary>
        public static int SellTreasure(this City source, int treasure)
        {
            // Each treasure sells for a fixed 100 gold.
            var gold = treasure * 100;
            source.Treasure -= treasure;
            source.Gold += gold;
            return gold;
        }

        /// <summary>
        ///     搜索
        /// </summary>
        public static Resource Search(this City source, General operater)
        {
            var resource = CoreMethod.City_Search(source, operater);
            // Only a CityResource is added to the city; any other kind is returned for the caller
            // to handle, as Attorney does with GeneralResource.
            if (resource is CityResource) source.AddResource(resource as CityResource);
            return resource;
        }

        /// <summary>
        ///     尝试归零
        /// </summary>
        public static void TryEmpty(this City city)
        {
            // A city without generals loses its kingdom and leader.
            if (city.GetGenerals().Length == 0)
            {
                city.KingdomId = 0;
                city.LeaderId = 0;
            }
            // Any unowned city, including one already unowned before this call, clears its leader
            // and marks every general in it Dismissed.
            if (city.KingdomId == 0)
            {
                city.LeaderId = 0;
                foreach (var general in city.GetGenerals()) general.Status = GeneralStatus.Dismissed;
            }
        }

        /// <summary>
        ///     执务
        /// </summary>
        public static void Attorney(this City city)
        {
            // The attorney settings give how many farm, commerce, population and anti-disaster
            // commands to issue; these local counters drop each time one is tried.
            var attorney = GameData.GetGamePlay().Attorney;
            var generals = city.GetGenerals();
            var farm = attorney.FarmCommand;
            var commerce = attorney.CommercialCommand;
            var development = attorney.DevelopmentCommand;
            var anti = attorney.AntiDisasterCommand;
            // The general with the highest Morality always does the development; First throws on
            // an empty sequence, so the city needs at least one general.
            var leader = generals.OrderByDescending(g => g.Morality).First();
            // Each pass spends exactly one command: every later step runs only if CommandCount
            // still equals oldCount, and the final search always decrements, so the loop runs
            // CommandCount times.
            while (GameData.GetGamePlay().CommandCount > 0)
            {
                var oldCount = GameData.GetGamePlay().CommandCount;
                if (attorney.AutoCure)
                {
                    // Cure targets the injured general with the highest ForceScore; the command
                    // counts only if Cure returns more than 0.
                    var general =
                        generals.Where(g => g.CurrentStamina < g.Stamina)
                                .OrderByDescending(g => g.ForceScore)
                                .FirstOrDefault();
                    if (general != null && general.Cure() > 0)
                        GameData.GetGamePlay().CommandCount--;
                }
                if (attorney.AutoRecruit && oldCount == GameData.GetGamePlay().CommandCount)
                {
                    // Free troop room: each general holds up to 1000, minus troops already held
                    // and the reserve; 3 generals with 2300 troops and 200 Redif leave 500.
                    var total = generals.Length*1000 - generals.Sum(g => g.Army) - city.Redif;
                    if (total > 0)
                    {
                        // Recruits as many troops as CoreMethod allows for the city's gold, capped
                        // at that room.
                        var army =
                            GameMath.Min(CoreMethod.City_RecruitArmy(city.Gold), total);
                        if (city.RecruitArmy(army) > 0)
                        {
                            // The whole reserve, old and new, is handed out in descending
                            // ForceScore until it runs out: with Redif 700, a general at 500 takes
                            // 500 and the next at 800 takes 200.
                            foreach (var general in generals.Where(g => g.Army < 1000).OrderByDescending(g => g.ForceScore)
                            )
                            {
                                var count = GameMath.Min(1000 - general.Army, city.Redif);
                                general.Army += count;
                                city.Redif -= count;
                                if (city.Redif <= 0) break;
                            }
                            GameData.GetGamePlay().CommandCount--;
                        }
                    }
                }
                if (attorney.AutoStudy && oldCount == GameData.GetGamePlay().CommandCount)
                {
                    // Study picks, among generals with Intelligence under 70, the one with the
                    // highest Force.
                    var general = generals.Where(g => g.Intelligence < 70).OrderByDescending(g => g.Force).FirstOrDefault();
                    if (general != null && general.Study() > 0)
                        GameData.GetGamePlay().CommandCount--;
                }
                if (oldCount == GameData.GetGamePlay().CommandCount)
                {
                    // Development runs farm, then commerce, then population, then anti-disaster; a
                    // counter drops even when the attempt fails for lack of gold, and the search
                    // below then uses the command.
                    if (farm > 0)
                    {
                        var fee = CoreMethod.City_DevelopmentFee(leader);
                        if (city.DevelopFarm(leader, fee) > 0) GameData.GetGamePlay().CommandCount--;
                        farm--;
                    }
                    else if (commerce > 0)
                    {
                        var fee = CoreMethod.City_DevelopmentFee(leader);
                        if (city.DevelopCommerce(leader, fee) > 0)
                            GameData.GetGamePlay().CommandCount--;
                        commerce--;
                    }
                    else if (development > 0)
                    {
                        var fee = CoreMethod.City_DevelopmentFee(leader);
                        if (city.AddPopulation(leader, fee) > 0) GameData.GetGamePlay().CommandCount--;
                        development--;
                    }
                    else if (anti > 0)
                    {
                        var fee = CoreMethod.City_DevelopmentFee(leader);
                        if (city.DevelopAntiDisaster(leader, fee) > 0) GameData.GetGamePlay().CommandCount--;
                        anti--;
                    }
                }
                if (oldCount == GameData.GetGamePlay().CommandCount)
                {
                    // Fallback: the general with the highest Morality plus Intelligence searches;
                    // a general found is recruited, a city resource found is stored, and the
                    // command is spent whatever the result.
                    var general = generals.OrderByDescending(g => g.Morality + g.Intelligence).First();
                    var resource = CoreMethod.City_Search(city, general);
                    if (resource is GeneralResource)
                        city.RecruitGeneral(resource as GeneralResource);
                    else if (resource is CityResource)
                        city.AddResource(resource as CityResource);
                    GameData.GetGamePlay().CommandCount--;
                }
            }
        }
    }
}
