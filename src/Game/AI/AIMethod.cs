/*
 * Runs the computer-controlled kingdoms at three levels: monthly strategy and administration,
 * turns on the battle map, and one-on-one fights and duels. Kingdom_Domination is the monthly
 * entry point. It tries to sow discord and runs Kingdom_AI_Adjustment, which assigns leaders,
 * moves generals, then troops, then resources. It then runs the administration steps that spend
 * play.CommandCount, adjusts again, and plans at most one attack, on an enemy city or else on an
 * unowned one. On the battle map, Battle_PrepareAICommand gives every army a standing command and
 * builds a queue of armies, and Battle_PerformAICommand then handles the head of that queue on
 * each call. Fight_AIPrepare clears the static danger flags that Fight_AICommand sets and reads on
 * later turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;

namespace Game.AI
{
    /// <summary>
    /// All state lives in static fields, so the army queue and the fight flags always describe
    /// whatever BattleLogic.CurrentBattle and FightLogic.CurrentFight point to when the methods
    /// run.
    /// </summary>
    public static class AIMethod
    {
        /// <summary>
        /// AI armies that still have to act while the corps has its current action points.
        /// _Battle_StartAITurn builds it, and Battle_PerformAICommand peeks at the head and
        /// dequeues it once that army is done.
        /// </summary>
        private static Queue<BattleArmy> _AI_BattleArmyQueue;
        /// <summary>
        /// Action points the corps had when the queue was last built. If a full pass over the queue
        /// leaves the points unchanged, _Battle_StartAITurn ends the stage instead of building the
        /// same queue again.
        /// </summary>
        private static int _Last_AI_ActionPoint;
        /// <summary>
        /// Set the first turn the AI fight army counts as weak without a surround advantage. It
        /// stays set until Fight_AIPrepare clears it.
        /// </summary>
        private static bool _AI_Fight_InDanger = false;
        /// <summary>
        /// Set the first turn the AI leader counts as dying. It stays set until Fight_AIPrepare
        /// clears it, so the leader keeps acting as dying even if IsLeaderDying later turns false.
        /// </summary>
        private static bool _AI_Fight_Leader_Dying = false;
        /// <summary>
        /// Fight turn on which _AI_Fight_InDanger was set. Fight_AIPrepare resets it.
        /// </summary>
        private static int _AI_Fight_EnterDangerTurn;
        /// <summary>
        /// Fight turn on which _AI_Fight_Leader_Dying was set. The capture check counts turns from
        /// this value and reads it only after the flag is set.
        /// </summary>
        private static int _AI_Fight_EnterDyingTurn;
        /// <summary>
        /// Matches generals to cities in two groups. Threatened cities (EnemyForceScore above 0)
        /// reserve the N generals with the best LeaderScore, where N is the number of threatened
        /// cities. Peaceful cities, most developed first, take the best remaining generals by
        /// AdminScore. Then each threatened city, most threatened first, takes the best reserved
        /// general as leader. For example, with two threatened cities and reserved generals A and
        /// B, the first city gets A and the second gets B.
        /// </summary>
        internal static void Kingdom_AssignCityLeader(Kingdom kingdom)
        {
            var decisiveCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c => c.EnemyForceScore).ToArray();
            // Take never returns more than the count asked for, so if the kingdom has fewer
            // generals than threatened cities, the reserved list is simply shorter.
            var decisiveGenerals = kingdom.GetGenerals().OrderByDescending(g => g.LeaderScore).Take(decisiveCities.Length).ToList();

            var peaceCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).OrderByDescending(c => c.DevelopmentScore).ToArray();
            // Reserved generals are excluded here so that no general is made leader of both a
            // peaceful and a threatened city.
            var peaceGenerals = kingdom.GetGenerals().Except(decisiveGenerals).OrderByDescending(g => g.AdminScore).ToList();
            for (var i = 0; i < peaceCities.Length; i++)
            {
                // The list is consumed from the front, so the best remaining administrator goes to
                // the most developed peaceful city, the next to the second, and so on.
                peaceCities[i].AssignLeader(peaceGenerals[0], true);
                peaceGenerals.RemoveAt(0);
            }
            foreach (var city in decisiveCities)
            {
                var leader = city.GetLeader();
                // A threatened city whose leader is the king keeps the king as leader and only the
                // reserve list changes.
                if (leader != null && leader.IsKing)
                {
                    if (!decisiveGenerals.Contains(leader))
                    {
                        // When the king is not among the reserved generals, the top reserved
                        // general is still spent on this city. It is moved in with MoveToCity
                        // rather than made leader, so it supports the king.
                        decisiveGenerals[0].MoveToCity(city);
                        decisiveGenerals.RemoveAt(0);
                    }
                    else
                    {
                        // When the king is one of the reserved generals, removing him keeps him
                        // from also being made leader of a later city.
                        decisiveGenerals.Remove(leader);
                    }
                    continue;
                }
                city.AssignLeader(decisiveGenerals[0], false);
                decisiveGenerals.RemoveAt(0);
            }
        }
        /// <summary>
        /// Pools troops and hands them to the generals of threatened cities. Every city's reserve
        /// (Redif) and the troops of each peaceful city's leader go into a shared pool. Threatened
        /// cities are then filled most threatened first, and whatever is left over is stored as
        /// reserve in the most threatened city.
        /// </summary>
        internal static void Kingdom_AdjustArmy(Kingdom kingdom)
        {
            var peaceCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            var totalArmy = 0;
            foreach (var city in kingdom.GetCities())
            {
                // Each Redif is zeroed as it is counted, so no troops are counted twice and
                // reserves end up only where the final step places them.
                totalArmy += city.Redif;
                city.Redif = 0;
            }
            foreach (var city in peaceCities)
            {
                // Only the leader of a peaceful city gives up troops here. Other generals in that
                // city keep their troops.
                totalArmy += city.GetLeader().Army;
                city.GetLeader().Army = 0;
            }
            // Ordered most threatened first, so when the pool runs short it is the least
            // threatened cities that get fewer troops.
            var decisiveCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c => c.EnemyForceScore).ToArray();
            foreach (var city in decisiveCities)
            {
                var generals = city.GetGenerals();
                // The city's current troops are added to the pool and then handed back out in
                // blocks of 1000. For example, 3 generals holding 1500 with a pool of 2000 end up
                // with 1000, 1000 and 1000, and a pool of 500 carries over.
                // As with the peaceful leaders, troops that go into the pool leave their general,
                // so those after the pool runs out are left with 0.
                var cityArmy = generals.Sum(g => g.Army) + totalArmy;
                // Troops are cleared before the hand-out because they are already counted in
                // cityArmy.
                foreach (var general in generals) general.Army = 0;
                foreach (var general in generals)
                {
                    var army = Math.Min(1000, cityArmy);
                    general.Army = army;
                    cityArmy -= army;
                    if (cityArmy == 0)
                    {
                        break;
                    }
                }
                // The remainder moves on to the next, less threatened city in the same loop.
                totalArmy = cityArmy;
            }
            if (decisiveCities.Length > 0)
            {
                // The leftover goes only into the first city of the array, which is the most
                // threatened one.
                decisiveCities.First().Redif = totalArmy;
            }
        }
        /// <summary>
        /// Moves non-leader generals so that each threatened city's ForceScore matches its share of
        /// the threat. The target is baseForceScore times the city's EnemyForceScore divided by the
        /// kingdom's EnemyForceScore. For example, a base of 300 and a city threat of 20 out of 50
        /// gives a target of 120. Generals are first collected into a pool and then dealt out
        /// again, strongest first. Any that remain go to the weakest threatened city.
        /// </summary>
        internal static void Kingdom_BalanceCityGenerals(Kingdom kingdom)
        {
            var decisiveForceScore = kingdom.EnemyForceScore;
            var allot = new List<General>();
            var peaceCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            var peaceForceScore = peaceCities.Sum(c => c.GetLeader().ForceScore);
            // Peaceful cities keep only their leaders, so the force those leaders hold is taken
            // out of what can be spread across threatened cities.
            var baseForceScore = kingdom.ForceScore - peaceForceScore;
            // Ascending order, so the least threatened city both gives up generals first and is
            // filled first.
            var decisiveCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderBy(c => c.EnemyForceScore).ToArray();
            foreach (var city in peaceCities)
            {
                // Every non-leader general in a peaceful city goes into the pool.
                allot.AddRange(city.GetGenerals().Where(g => g.Id != city.LeaderId));
            }
            foreach (var city in decisiveCities)
            {
                var targetForce = (double)baseForceScore * city.EnemyForceScore / decisiveForceScore;
                var force = city.ForceScore;
                // Weakest non-leaders come first, so a threatened city gives up its least valuable
                // generals.
                var generalQ = city.GetGenerals().Where(g => g.Id != city.LeaderId).OrderBy(g => g.ForceScore).ToList();
                // The local force is lowered for each pooled general because the general does not
                // actually leave until MoveToCity runs below. A city with 10 or more non-leaders
                // keeps giving generals even when it is under its target.
                while (generalQ.Count > 0 && (force > targetForce || generalQ.Count >= 10))
                {
                    force -= generalQ[0].ForceScore;
                    allot.Add(generalQ[0]);
                    generalQ.RemoveAt(0);
                }
            }
            // Strongest first, so each city is filled with the biggest contributions before
            // smaller ones.
            allot = allot.OrderByDescending(g => g.ForceScore).ToList();
            foreach (var city in decisiveCities)
            {
                // A city that already has 10 or more generals takes none from this pass.
                if (city.GetGenerals().Length >= 10)
                {
                    continue;
                }
                var targetForce = (double)baseForceScore * city.EnemyForceScore / decisiveForceScore;
                // city.ForceScore is read again after each move, so the loop stops as soon as the
                // city reaches its target.
                while (city.ForceScore < targetForce && allot.Count > 0)
                {
                    // Stops when even a quarter of the next general's force would overshoot. For
                    // example, with a target of 120, a current force of 100 and a general of force
                    // 100, 100 + 25 = 125 is over 120, so that general stays in the pool.
                    if (city.ForceScore + allot[0].ForceScore / 4 > targetForce)
                    {
                        break;
                    }
                    allot[0].MoveToCity(city);
                    allot.RemoveAt(0);
                }
            }
            // A pooled general that was never placed stays in the city it came from, unless the
            // kingdom has at least one threatened city.
            foreach (var general in allot)
            {
                // The sort runs again for every general, so each leftover goes to whichever
                // threatened city has the lowest ForceScore at that moment.
                var city = decisiveCities.OrderBy(c => c.ForceScore).FirstOrDefault();
                if (city != null)
                {
                    general.MoveToCity(city);
                }
            }
        }
        /// <summary>
        /// Redistributes gold, food and treasure in several passes. Peaceful cities hand over all
        /// food and part of their gold, and threatened cities hand over everything above 2000 and
        /// all treasure. The shared pool is split among threatened cities by their number of
        /// generals. Each threatened city then borrows, sells or buys to fix shortages. Poor cities
        /// sell treasure and receive gold, and cities low on food receive food. Finally a
        /// difficulty-scaled minimum is topped up.
        /// </summary>
        internal static void Kingdom_BalanceCityResource(Kingdom kingdom)
        {
            var cities = kingdom.GetCities();
            var peaceCities = cities.Where(c => c.EnemyForceScore == 0).ToArray();
            var decisiveCities = cities.Where(c => c.EnemyForceScore > 0).ToArray();
            var sharedResource = new CityResource();
            foreach (var city in peaceCities)
            {
                // Gold taken is half the city's gold, but never so much that the city is left with
                // less than 200. For example, 1000 gold gives up 500, 300 gold gives up 100, and
                // 200 or less gives up nothing.
                var reduce = new CityResource
                {
                    Gold = city.Gold > 200 ? Math.Min(city.Gold - 200, (city.Gold / 2)) : 0,
                    Food = city.Food
                };
                city.RemoveResource(reduce);
                sharedResource += reduce;
            }
            foreach (var city in decisiveCities)
            {
                // Threatened cities keep up to 2000 gold and 2000 food each and give up all their
                // treasure.
                var reduce = new CityResource
                {
                    Gold = city.Gold > 2000 ? city.Gold - 2000 : 0,
                    Food = city.Food > 2000 ? city.Food - 2000 : 0,
                    Treasure = city.Treasure
                };
                city.RemoveResource(reduce);
                sharedResource += reduce;
            }
            var totalGenerals = decisiveCities.Sum(c => c.GetGenerals().Length);
            var totalTreasure = sharedResource.Treasure;
            foreach (var city in decisiveCities)
            {
                var generalsCount = city.GetGenerals().Length;
                // The share is proportional to the number of generals in the city. Integer
                // division drops fractions, so the sum of the shares can be smaller than the pool.
                city.Gold += sharedResource.Gold * generalsCount / totalGenerals;
                city.Food += sharedResource.Food * generalsCount / totalGenerals;
                // Treasure is taken out of the pool as it is handed over, so the rounding
                // remainder is still known afterwards. For example, 5 treasure split among cities
                // with 2 and 1 generals gives 3 and 1, and 1 is left over.
                var treasure = totalTreasure * generalsCount / totalGenerals;
                city.Treasure += treasure;
                sharedResource.Treasure -= treasure;
            }
            // The leftover treasure from rounding goes to the kingdom's main city.
            kingdom.GetMainCity().Treasure += sharedResource.Treasure;

            foreach (var city in decisiveCities)
            {
                if (city.Gold < 200)
                {
                    // The richest threatened city gives at most a third of its gold and always
                    // keeps at least 200. For example, 900 gold gives min(700, 300) = 300.
                    var rich = decisiveCities.OrderByDescending(c => c.Gold).FirstOrDefault();
                    if (rich != null && rich.Gold > 200)
                    {
                        var give = Math.Min(rich.Gold - 200, (rich.Gold / 3));
                        rich.Gold -= give;
                        city.Gold += give;
                    }
                }
                if (city.Food < 200)
                {
                    var rich = decisiveCities.OrderByDescending(c => c.Food).FirstOrDefault();
                    if (rich != null && rich.Food > 200)
                    {
                        var give = Math.Min(rich.Food - 200, (rich.Food / 3));
                        rich.Food -= give;
                        city.Food += give;
                    }
                }
                // A city short of gold but holding more than 600 food sells up to 200 food and
                // keeps at least 600.
                if (city.Gold < 200 && city.Food > 600)
                {
                    var sell = Math.Min(200, city.Food - 600);
                    city.SellFood(sell);
                }
                // Food is kept to at most five times the gold. For example, 100 gold and 800 food
                // sells min(200, 300) = 200 food.
                if (city.Food > city.Gold * 5)
                {
                    var sell = Math.Min(200, (city.Food - city.Gold * 5));
                    city.SellFood(sell);
                }
                // A city short of food spends up to 200 gold on food and keeps at least 100 gold.
                if (city.Food < 200 && city.Gold > 100)
                {
                    var buy = Math.Min(200, city.Gold - 100);
                    city.BuyFood(buy);
                }
                if (city.Gold >= 200)
                {
                    // With at least 200 gold, a city whose food is below one month's upkeep for
                    // the troops of its TopGenerals spends half its gold, capped at 200, on food.
                    if (city.Food < CoreMethod.Army_MonthlyArmyFood(city.TopGenerals.Sum(g => g.Army)))
                    {
                        var buy = Math.Min(200, city.Gold / 2);
                        city.BuyFood(buy);
                    }
                }
            }

            // Cities with less than 400 gold each sell their treasure, then receive up to 200 gold
            // from the richest city holding more than 400.
            var poorCities = cities.Where(c => c.Gold < 400);
            // Where is evaluated lazily, so whether a city counts as poor is checked when the loop
            // reaches it, after the earlier transfers. A giver always keeps at least 400 gold, so
            // it never becomes poor during this loop.
            foreach (var city in poorCities)
            {
                if (city.Treasure > 0)
                {
                    // Treasure is sold first, but the city still receives gold below even if the
                    // sale lifted it over 400.
                    city.SellTreasure(city.Treasure);
                }
                var richCity = cities.Where(c => c.Gold > 400).OrderByDescending(c => c.Gold).FirstOrDefault();
                if (richCity != null)
                {
                    var give = Math.Min(richCity.Gold - 400, 200);
                    richCity.DeliveryResource(city, new CityResource { Gold = give });
                }
                else
                {
                    // Once no city has more than 400 gold, the loop stops, so the remaining poor
                    // cities do not sell their treasure either.
                    break;
                }
            }
            // Decisive cities with less than 400 food take up to 200 food from the city with the
            // most food.
            var lowFoodCities = decisiveCities.Where(c => c.Food < 400);
            foreach (var city in lowFoodCities)
            {
                // The giver can be any city of the kingdom with more than 400 food, and it always
                // keeps at least 400.
                var foodRichCity = cities.Where(c => c.Food > 400).OrderByDescending(c => c.Food).FirstOrDefault();
                if (foodRichCity != null)
                {
                    var give = Math.Min(foodRichCity.Food - 400, 200);
                    foodRichCity.DeliveryResource(city, new CityResource { Food = give });
                }
                else
                {
                    break;
                }
            }
            // Gold is topped up in every city below 100, but food only in threatened cities, by
            // 100 times GameInstance.Difficulty converted with GameMath.Int. For example, a
            // difficulty of 1.5 adds 150.
            foreach (var city in cities.Where(c => c.Gold < 100))
            {
                city.Gold += GameMath.Int(100 * GameInstance.Difficulty);
            }
            foreach (var city in decisiveCities.Where(c => c.Food < 100))
            {
                city.Food += GameMath.Int(100 * GameInstance.Difficulty);
            }
        }
        /// <summary>
        /// Sets the standing command and target of every active AI army at the start of a battle
        /// turn. Both sides point everything at the player leader first. Armies then switch to the
        /// best enemy close to them, and non-leaders fall back toward the AI leader when enemies
        /// are near it. The defending side uses a radius of 16, the attacking side 10. After that
        /// one army is picked to cast a strategy, and weak armies are set to flee. The method then
        /// starts the queue that Battle_PerformAICommand works through.
        /// </summary>
        public static void Battle_PrepareAICommand()
        {
            var battle = BattleLogic.CurrentBattle;
            var ai = battle.AICorps;
            var player = battle.PlayerCorps;
            if (ai.Side == BattleSide.Defence)
            {
                foreach (var army in ai.ActiveArmies)
                {

                    // The AI leader on the defending side advances toward the player leader by
                    // default.
                    army.AICommand = army.IsLeader ? BattleAICommand.Forward : BattleAICommand.Defence;
                    army.TargetArmy = player.Leader;
                }
                foreach (var army in ai.ActiveArmies)
                {
                    if (!army.IsLeader)
                    {
                        army.AICommand = BattleAICommand.Forward;
                        var enemies = army.GetDistanceEnemyArmies(16);
                        if (enemies.Length > 0)
                        {
                            // The 9999 bonus puts the player leader ahead of any other enemy in
                            // range. Otherwise the enemy with the highest ForceScore is chosen.
                            army.TargetArmy = enemies
                                .OrderByDescending(e => (e.IsLeader ? 9999 : 0) + e.General.ForceScore)
                                .First();
                        }
                    }
                }
                // If any enemy is within 16 of the AI leader, every non-leader is set to Back and
                // targets the enemy nearest the leader. This overrides the choice made in the
                // previous loop.
                var distanceEnemies = ai.Leader.GetDistanceEnemyArmies(16);
                if (distanceEnemies.Length > 0)
                {
                    foreach (var army in ai.ActiveArmies)
                    {
                        if (!army.IsLeader)
                        {
                            army.AICommand = BattleAICommand.Back;
                            army.TargetArmy = distanceEnemies
                                .OrderBy(e => Point.Distance(ai.Leader.Location, e.Location))
                                .First();
                        }
                    }
                }
            }
            else
            {
                foreach (var army in ai.ActiveArmies)
                {
                    army.AICommand = BattleAICommand.Forward;
                    army.TargetArmy = player.Leader;
                }
                foreach (var army in ai.ActiveArmies)
                {
                    // On the attacking side the leader also retargets to the best enemy within 10.
                    var enemies = army.GetDistanceEnemyArmies(10);
                    if (enemies.Length > 0)
                    {
                        army.TargetArmy = enemies
                            .OrderByDescending(e => (e.IsLeader ? 9999 : 0) + e.General.ForceScore)
                            .First();
                    }
                }
                var distanceEnemies = ai.Leader.GetDistanceEnemyArmies(10);
                if (distanceEnemies.Length > 0)
                {
                    foreach (var army in ai.ActiveArmies)
                    {
                        if (!army.IsLeader)
                        {
                            army.AICommand = BattleAICommand.Back;
                            army.TargetArmy = distanceEnemies
                                .OrderBy(e => Point.Distance(ai.Leader.Location, e.Location))
                                .First();
                        }
                    }
                }
            }

            BattleArmy strategyCaster = null;
            int strategyCasterRate = 0;
            // force is true only when no army has Forward or Back. In that case the random minimum
            // success rate is dropped, so any strategy with a positive rate can be chosen.
            bool force = ai.ActiveArmies.Count(a => a.AICommand == BattleAICommand.Forward || a.AICommand == BattleAICommand.Back) == 0;
            foreach (var army in ai.ActiveArmies)
            {
                // The call writes AIStrategy and TargetArmy on every army for which it finds a
                // qualifying strategy, not only on the army finally chosen, so other armies'
                // targets can change here.
                var rate = _findStrategySuccessRate(army, force);
                // Strict comparison, so on a tie the earlier army in ActiveArmies stays the
                // caster.
                if (rate > strategyCasterRate)
                {
                    strategyCaster = army;
                    strategyCasterRate = rate;
                }
            }
            if (strategyCaster != null)
            {
                strategyCaster.AICommand = BattleAICommand.Strategy;
                Debug.Log(strategyCaster.General.Name + "准备释放 " + strategyCaster.AIStrategy.GetDescription());
            }
            // This runs after the strategy pick, so a weak or dying caster is switched to Flee.
            foreach (var army in ai.ActiveArmies)
            {
                _checkWeakArmy(army);
            }
            // Clearing the marker lets the first queue be built unless the corps has no action
            // points.
            _Last_AI_ActionPoint = 0;
            _Battle_StartAITurn();
        }
        /// <summary>
        /// Looks for the strategy and target with the best success rate that beats a minimum rate,
        /// which is random unless force is set. It returns that rate, or 0 if nothing qualifies.
        /// Every time a better candidate is found, AIStrategy and TargetArmy are overwritten on the
        /// army, so a result of 0 leaves them as they were.
        /// </summary>
        static int _findStrategySuccessRate(BattleArmy army,bool force = false)
        {
            int successRate = 0;
            var min = CalculatePossibleStrategyRate(army);
            if (force)
            {
                min = 0.0F;
            }
            // Strategies are sorted by their enum value, highest first, and Ambush is never chosen
            // here.
            var strategies = CoreMethod.Battle_GetStrategiesByGeneral(army.General).Where(s => s != BattleStrategy.Ambush).OrderByDescending(s => s);
            // Enemies in cast range are tried weakest first. Because a later candidate must be
            // strictly better, ties keep the higher strategy value and the weaker target.
            var distanceEnemies = army.GetDistanceEnemyArmies(army.StrategyCastRange).OrderBy(a => a.General.ForceScore);
            foreach (var s in strategies)
            {
                // Strategies the corps cannot pay for with its current action points are skipped.
                if (army.Corps.ActionPoint < CoreMethod.Battle_GetStrategyCost(s))
                {
                    continue;
                }
                foreach (var target in distanceEnemies)
                {
                    if (!army.CheckStrategyUsable(target, s))
                    {
                        continue;
                    }
                    if (target.IsWeak())
                    {
                        continue;
                    }
                    var targetDelay = target.GetDelayStrategy();
                    // A strategy is not repeated on a target that already carries the same delayed
                    // strategy.
                    if (targetDelay != null && targetDelay.Strategy == s)
                    {
                        continue;
                    }
                    // Total army, food and stamina damage across every damage entry must be above
                    // 10.
                    if (army.CalculateStrategyDamage(target, s).Sum(damage => damage.ArmyReduce + damage.FoodReduce + damage.StaminaReduce) <= 10)
                    {
                        continue;
                    }
                    // Fire arrows are not aimed at a corps holding more than 500 food.
                    if (s == BattleStrategy.FireArrow && target.Corps.Food > 500)
                    {
                        continue;
                    }
                    var rate = CoreMethod.Battle_StrategySuccessRate(army, target, s);
                    if (rate > min && rate > successRate)
                    {
                        army.AIStrategy = s;
                        army.TargetArmy = target;
                        successRate = rate;
                    }
                }
            }
            return successRate;
        }
        /// <summary>
        /// Sets Flee for armies that are weak or whose general is dying. A non-leader flees in
        /// either case. The leader flees only if its general is dying or the whole corps has fewer
        /// than 1000 troops. For example, a weak leader whose corps still has 1500 troops keeps its
        /// command.
        /// </summary>
        static void _checkWeakArmy(BattleArmy army)
        {

            if (army.IsWeak() || army.IsGeneralDying())
            {
                if (!army.IsLeader)
                {
                    army.AICommand = BattleAICommand.Flee;
                }
                else if (army.Corps.TotalArmy < 1000 || army.IsGeneralDying())
                {
                    army.AICommand = BattleAICommand.Flee;
                }
            }
        }
        /// <summary>
        /// Handles one decision for the army at the head of the queue on each call. Inactive,
        /// stopped and fleeing armies are dequeued straight away. An army that returns with an
        /// Attack, Strategy or March status without being dequeued stays at the head and is
        /// evaluated again on the next call. When the queue is empty, a new one is built if the
        /// action points changed, and the method calls itself to act at once.
        /// </summary>
        public static void Battle_PerformAICommand()
        {
            var player = BattleLogic.CurrentBattle.PlayerCorps;
            var ai = BattleLogic.CurrentBattle.AICorps;
            if (_AI_BattleArmyQueue.Count > 0)
            {
                var army = _AI_BattleArmyQueue.Peek();
                // Reset first, so an army that matches no branch below ends with Stay.
                army.AIStatus = BattleAIStatus.Stay;
                BattleLogic.SelectBattleArmy(army);
                if (army.Status != ArmyStatus.Active)
                {
                    _AI_BattleArmyQueue.Dequeue();
                    return;
                }
                // The delayed strategy is cached on the army. A delay with Stop set makes the army
                // lose this pass.
                army.DelayStrategy = army.GetDelayStrategy();
                if (army.DelayStrategy != null && army.DelayStrategy.Stop)
                {
                    _AI_BattleArmyQueue.Dequeue();
                    return;
                }
                _checkWeakArmy(army);
                if (army.AICommand == BattleAICommand.Flee)
                {
                    army.AIStatus = BattleAIStatus.Flee;
                    _AI_BattleArmyQueue.Dequeue();
                    return;
                }
                // A defending or casting army hits back first at an adjacent enemy that has
                // TurnKill and at least a 20% success rate against it. This needs 2 or more action
                // points.
                if (army.AICommand == BattleAICommand.Defence || army.AICommand == BattleAICommand.Strategy)
                {
                    var attacking = army.GetAroundEnemyArmies();
                    foreach (var attacker in attacking)
                    {
                        if (ai.ActionPoint >= 2 && CoreMethod.Battle_GetStrategiesByGeneral(attacker.General).Contains(BattleStrategy.TurnKill) && CoreMethod.Battle_StrategySuccessRate(attacker, army, BattleStrategy.TurnKill) >= 20)
                        {
                            army.AIStatus = BattleAIStatus.Attack;
                            army.TargetArmy = attacker;
                            return;
                        }
                    }
                }
                if (army.AICommand == BattleAICommand.Strategy)
                {
                    int rate = _findStrategySuccessRate(army, true);
                    if (rate > 0)
                    {
                        army.AIStatus = BattleAIStatus.Strategy;
                        // The minimum is rolled again here. A rate above the new roll keeps the
                        // army at the head for another cast, while a lower rate dequeues it after
                        // this cast.
                        if (rate <= CalculatePossibleStrategyRate(army))
                        {
                            _AI_BattleArmyQueue.Dequeue();
                        }
                        return;
                    }
                }
                if (army.AICommand == BattleAICommand.Forward || army.AICommand == BattleAICommand.Wait || army.AICommand == BattleAICommand.Back)
                {
                    var around = army.GetAroundEnemyArmies();
                    if (around.Length > 0 && ai.ActionPoint >= 2)
                    {
                        army.AIStatus = BattleAIStatus.Attack;
                        // The -9999 term makes an adjacent player leader the first choice.
                        // Otherwise the adjacent enemy with the lowest ForceScore is attacked.
                        army.TargetArmy = around.OrderBy(a => (a.IsLeader ? -9999 : 0) + a.General.ForceScore).First();
                        return;
                    }
                    // Every reachable spot is scored by the player armies next to it. The value is
                    // 10000 for the player leader, plus 1.5 times the intelligence score, plus the
                    // force score. The best spot must also lie closer than Force / 10.
                    var paths = BattleFieldLogic.FindPathForRange(army, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
                    var allPlayers = player.ActiveArmies;
                    var maxAttack = new BattleArmy[0];
                    var AttackRange = CalculateMinAttackRange(army);
                    foreach (var spot in paths)
                    {
                        // Spots that would leave 2 or fewer action points after the move are
                        // skipped, so the army can still attack when it arrives.
                        if (ai.ActionPoint - spot.Cost <= 2)
                        {
                            continue;
                        }
                        var aroundPoints = spot.SpotPoint.GetAroundPoints();
                        var nearPlayers = allPlayers.Where(e => aroundPoints.Contains(e.Location)).ToArray();
                        var nearValue = nearPlayers.Sum(a => (a.IsLeader ? 10000 : 0) + a.General.Intelligence.ScoreProperty() * 1.5f + a.General.Force.ScoreProperty());
                        var maxValue = maxAttack.Sum(a => (a.IsLeader ? 10000 : 0) + a.General.Intelligence.ScoreProperty() * 1.5f + a.General.Force.ScoreProperty());
                        // For example, a general with Force 75 only considers spots closer than 7.
                        // Only a strictly higher total value replaces the current best spot.
                        if (nearPlayers.Length > 0 && nearValue > maxValue && Point.Distance(spot.SpotPoint, army.Location) < AttackRange)
                        {
                            maxAttack = nearPlayers;
                            army.Destination = spot;
                        }
                    }
                    if (maxAttack.Length > 0)
                    {
                        army.AIStatus = BattleAIStatus.March;
                        return;
                    }
                }
                if (army.AICommand == BattleAICommand.Forward || army.AICommand == BattleAICommand.Back)
                {
                    // If no path to the target is found, the status stays Stay and the army is
                    // still dequeued.
                    var spot = BattleFieldLogic.FindPathForTarget(army, army.TargetArmy.Location);
                    if (spot != null)
                    {
                        army.Destination = spot;
                        army.AIStatus = BattleAIStatus.March;
                    }
                }
                _AI_BattleArmyQueue.Dequeue();
            }
            else if (_Battle_StartAITurn())
            {
                // If the newly built queue is empty, the recursive call finds the action points
                // unchanged and ends the stage, so the recursion stops.
                Battle_PerformAICommand();
            }
        }
        /// <summary>
        /// Ends the stage and returns false when the corps has no action points or when a whole
        /// pass left them unchanged. Otherwise it builds a new queue, highest key first, with the
        /// key set to the command's enum value times 10000 plus ForceScore. For example, a command
        /// with value 2 and a ForceScore of 150 gives 20150. On the attacking side the leader gets
        /// key 0, so it comes after every army with a positive key.
        /// </summary>
        static bool _Battle_StartAITurn()
        {
            var ai = BattleLogic.CurrentBattle.AICorps;
            if (ai.ActionPoint <= 0 || ai.ActionPoint == _Last_AI_ActionPoint)
            {
                BattleLogic.NextStage();
                return false;
            }
            else
            {
                var queue = ai.ActiveArmies.OrderByDescending(a => (a.IsLeader && ai.Side == BattleSide.Attack) ? 0 : (int)a.AICommand * 10000 + a.General.ForceScore).ToArray();
                _AI_BattleArmyQueue = new Queue<BattleArmy>(queue);
                _Last_AI_ActionPoint = ai.ActionPoint;
                return true;
            }
        }
        /// <summary>
        /// Minimum success rate for casting a strategy: 54 for a military general and 34 otherwise,
        /// minus GameMath.Rand(0, Intelligence / 10). For example, a military general with
        /// Intelligence 80 gets 54 minus GameMath.Rand(0, 8).
        /// </summary>
        static float CalculatePossibleStrategyRate(BattleArmy army)
        {
            return (army.General.IsMilitary ? 54 : 34) - GameMath.Rand(0, army.General.Intelligence / 10);
        }
        /// <summary>
        /// Integer division, so Force 85 gives 8 and any Force below 10 gives 0, which rules out
        /// every spot.
        /// </summary>
        static int CalculateMinAttackRange(BattleArmy army)
        {
            return army.General.Force / 10;
        }
        /// <summary>
        /// Recruits troops in each threatened city up to a capacity of 1000 per general, minus
        /// current troops and reserve. For example, 3 generals with 2200 troops and a reserve of
        /// 300 leave room for 500. A city weaker than its enemies may spend all its gold, while
        /// others keep 100 back. The whole kingdom spends one command if at least one city
        /// recruited.
        /// </summary>
        internal static void City_RecruitArmy(Kingdom kingdom, GamePlay play)
        {
            var recruitCount = 0;
            var decisiveCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).ToArray();
            foreach (var city in decisiveCities)
            {
                var generals = city.GetGenerals();
                var free = generals.Length * 1000 - generals.Sum(g => g.Army) - city.Redif;
                if (free > 0)
                {
                    var gold = city.ForceScore < city.EnemyForceScore ? city.Gold : city.Gold - 100;
                    // The amount CoreMethod.City_RecruitArmy returns for the gold budget is raised
                    // by 100 and then capped at the free capacity.
                    var recruit = Math.Min(CoreMethod.City_RecruitArmy(gold) + 100, free);
                    if (city.RecruitArmy(recruit) > 0)
                    {
                        recruitCount++;
                    }
                }
            }
            if (recruitCount > 0)
            {
                play.CommandCount--;
            }
        }
        /// <summary>
        /// Every city searches once, with the general that has the highest Morality plus
        /// Intelligence. A found general is recruited and found resources are added, while any
        /// other result is ignored. No command is spent.
        /// </summary>
        internal static void AI_SearchCity(Kingdom kingdom)
        {
            foreach (var city in kingdom.GetCities())
            {
                var searcher = city.GetGenerals().OrderByDescending(g => g.Morality + g.Intelligence).FirstOrDefault();
                var found = CoreMethod.City_Search(city, searcher);
                if (found is GeneralResource)
                {
                    city.RecruitGeneral(found as GeneralResource);
                }
                else if (found is CityResource)
                {
                    city.AddResource(found as CityResource);
                }
            }
        }
        /// <summary>
        /// Three passes over the cities. The first gives food or gold to the people where Rule is
        /// below 50 and the leader's Morality is below 80. The second builds anti-disaster works.
        /// The third rewards generals whose loyalty is below 75. None of them changes
        /// play.CommandCount.
        /// </summary>
        internal static void City_Prevention(Kingdom kingdom, GamePlay play)
        {
            // Every city, ordered from least to most threatened.
            var cities = kingdom.GetCities().OrderBy(c => c.EnemyForceScore);
            int GivePeopleCount = 0;
            foreach (var city in cities)
            {
                var leader = city.GetLeader();
                if (city.Rule < 50 && leader.Morality < 80)
                {
                    CityResource cr = new CityResource();
                    // Gold is preferred. 100 gold is given only if the city has 300 or more,
                    // otherwise 100 food if it has 500 or more, otherwise nothing.
                    if (city.Gold >= 300)
                    {
                        cr.Gold = 100;
                    }
                    else if (city.Food >= 500)
                    {
                        cr.Food = 100;
                    }
                    if (!cr.IsNothing())
                    {
                        city.GivePeople(cr);
                        GivePeopleCount++;
                    }
                }
            }
            int DevelopAntiDisasterCount = 0;
            foreach (var city in cities)
            {
                // The general with the highest Morality manages the work, and the fee
                // CoreMethod.City_DevelopmentFee returns for that general is the cost.
                var manager = city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                var cost = CoreMethod.City_DevelopmentFee(manager);
                // Below 50 anti-disaster, the work needs 100 gold above the cost. Between 50 and
                // 89 it also needs 200 above the cost and must pass the AI_Kingdom_Possible check
                // with 0.25.
                if ((city.AntiDisaster < 50 && city.Gold >= cost + 100) || (city.AntiDisaster < 90 && (CoreMethod.AI_Kingdom_Possible(city.GetKingdom(), 0.25f) && city.Gold >= cost + 200)))
                {
                    if (city.DevelopAntiDisaster(manager, cost) > 0)
                    {
                        DevelopAntiDisasterCount++;
                    }
                }
            }
            int RewardGeneralCount = 0;
            foreach (var city in cities)
            {
                // Disloyal generals are rewarded from the highest loyalty down, so if the treasure
                // runs out, the least loyal generals are the ones left without a reward.
                var generals = city.GetGenerals().Where(g => g.Loyal < 75).OrderByDescending(g => g.Loyal).ToArray();
                foreach (var general in generals)
                {
                    CityResource cr = new CityResource();
                    // One treasure is given while any remain, and after that 100 gold, but only
                    // while the city has at least 300 gold.
                    if (city.Treasure > 0)
                    {
                        cr.Treasure = 1;
                    }
                    else if (city.Gold >= 300)
                    {
                        cr.Gold = 100;
                    }
                    if (!cr.IsNothing())
                    {
                        if (CoreMethod.AI_Kingdom_Possible(city.GetKingdom(), 1f))
                        {
                            city.RewardGeneral(general, cr);
                            RewardGeneralCount++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Spends the remaining commands on farm or commerce, whichever is favoured, and on
        /// population. Cities are taken band by band from the lowest level upward, least threatened
        /// first within a band. The outer loop stops once the commands are used up or a full pass
        /// spends none.
        /// </summary>
        internal static void City_DevelopCity(Kingdom kingdom, GamePlay play)
        {
            // The AiIndex cycle takes two develop attempts and then one population attempt.
            // AiIndex values 0 and 1 develop; at 2 the loop stops, so population can be added.
            // Farm is favoured from month 4 to 10 and commerce in the other months. Each level
            // band is 200 wide, up to 998; a city at 999 is fully developed.
            var max = 999;
            var farmLow = play.Month >= 4 && play.Month <= 10;
            var commerceLow = !farmLow;
            // noFarm is true when no city can raise its farm any further. In that case commerce is
            // developed even in farm months, and the same holds the other way round.
            var noFarm = kingdom.GetCities().Where(c => c.Farm < max).Count() == 0;
            var noCommerce = kingdom.GetCities().Where(c => c.Commerce < max).Count() == 0;
            while (play.CommandCount > 0)
            {
                // Commands left at the start of the pass. If a pass spends none, the outer loop
                // stops.
                var executed = play.CommandCount;
                if (farmLow || noCommerce)
                {
                    if (!noFarm)
                    {
                        var j = 200;
                        // j runs over 200, 400, 600, 800 and 1000, covering the bands (0,200],
                        // (200,400] and so on. A city whose Farm is 0 falls in no band.
                        while (j - 200 < max)
                        {
                            var start = play.CommandCount;
                            // When commands were spent, j is not increased, so the same band is
                            // searched again and the same city can be picked again.
                            var city = kingdom.GetCities().Where(c => c.Farm <= j && c.Farm > j - 200 && c.Farm < max).OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                            if (city == null)
                            {
                                j += 200;
                                continue;
                            }
                            var manager = city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                            // AiIndex is stored on the kingdom, so the cycle continues across
                            // cities and months. It rises even when a develop attempt fails. For
                            // example, starting at 1 gives one develop attempt, then AiIndex 2
                            // allows population, and success resets it to 0.
                            while (play.CommandCount > 0 && kingdom.AiIndex % 3 < 2)
                            {
                                var cost = CoreMethod.City_DevelopmentFee(manager);
                                if (city.DevelopFarm(manager, cost) > 0)
                                {
                                    play.CommandCount--;
                                }
                                kingdom.AiIndex++;
                            }
                            if (play.CommandCount > 0)
                            {
                                var cost = CoreMethod.City_DevelopmentFee(manager);
                                // If population fails, AiIndex stays at 2, so the develop loop is
                                // skipped until a population attempt succeeds.
                                if ((kingdom.AiIndex % 3 == 2 && city.AddPopulation(manager, cost) > 0))
                                {
                                    play.CommandCount--;
                                    kingdom.AiIndex = 0;
                                }
                            }
                            // Leaves the band loop as soon as this city spent nothing or the
                            // commands ran out.
                            if (play.CommandCount == start || play.CommandCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
                if (commerceLow || noFarm)
                {
                    if (!noCommerce)
                    {
                        var j = 200;
                        while (j - 200 < max)
                        {
                            var start = play.CommandCount;
                            // Same band search as for farm, using Commerce.
                            var city = kingdom.GetCities().Where(c => c.Commerce <= j && c.Commerce > j - 200 && c.Commerce < max).OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                            if (city == null)
                            {
                                j += 200;
                                continue;
                            }
                            var manager = city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                            while (play.CommandCount > 0 && kingdom.AiIndex % 3 < 2)
                            {
                                var cost = CoreMethod.City_DevelopmentFee(manager);
                                if (city.DevelopCommerce(manager, cost) > 0)
                                {
                                    play.CommandCount--;
                                }
                                kingdom.AiIndex++;
                            }
                            if (play.CommandCount > 0)
                            {
                                var cost = CoreMethod.City_DevelopmentFee(manager);
                                if ((kingdom.AiIndex % 3 == 2 && city.AddPopulation(manager, cost) > 0))
                                {
                                    play.CommandCount--;
                                    kingdom.AiIndex = 0;
                                }
                            }
                            if (play.CommandCount == start || play.CommandCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
                // When both farm and commerce are at the top everywhere, only population is added,
                // in the least threatened city.
                if (noCommerce && noFarm)
                {
                    if (play.CommandCount > 0)
                    {
                        var city = kingdom.GetCities().OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                        var manager = city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                        if (city != null)
                        {
                            var cost = CoreMethod.City_DevelopmentFee(manager);
                            if ((city.AddPopulation(manager, cost) > 0))
                            {
                                play.CommandCount--;
                            }
                        }
                    }
                }
                // A pass in which nothing succeeded ends the method instead of looping forever.
                if (executed == play.CommandCount)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Each city cures one injured general, the one with the highest ForceScore among those
        /// below full stamina. No command is spent.
        /// </summary>
        internal static void City_CureGenerals(Kingdom kingdom)
        {
            foreach (var city in kingdom.GetCities())
            {
                var general = city.GetGenerals().Where(g => g.CurrentStamina < g.Stamina).OrderByDescending(g => g.ForceScore).FirstOrDefault();
                if (general != null)
                {
                    general.Cure();
                }
            }
        }
        /// <summary>
        /// At most one general in the kingdom studies per call: the one with the highest Force
        /// among those with Intelligence below 70, and only if the 0.25 chance check passes.
        /// </summary>
        internal static void City_StudyGenerals(Kingdom kingdom)
        {
            if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.25f))
            {
                var general = kingdom.GetGenerals().Where(g => g.Intelligence < 70).OrderByDescending(g => g.Force).FirstOrDefault();
                if (general != null)
                {
                    general.Study();
                }
            }
        }
        /// <summary>
        /// Goes through generals from the highest Score down and buys at most one item per call.
        /// The weapon is checked before the armour. A general is skipped unless the chance check
        /// passes, rolled again for each general, and the city holds at least 2000 gold.
        /// </summary>
        internal static void City_BuyEquipments(Kingdom kingdom)
        {
            var generals = kingdom.GetGenerals().OrderByDescending(g => g.Score);
            foreach (var general in generals)
            {
                if (!CoreMethod.AI_Kingdom_Possible(kingdom, 0.25f) || general.GetCity().Gold < 2000)
                {
                    continue;
                }
                var weapon = general.GetWeapon();
                // The city-sold, non-special equipment of the same type with the highest Id counts
                // as the newest item. Its Property is compared with the current item's.
                var newWeapon = GameData.GetEquipmentsByType(EquipmentGainMethod.City, weapon.Type).Where(e => !e.IsSpecial()).OrderBy(e => e.Id).Last();
                if (!weapon.IsSpecial() && weapon.Property < newWeapon.Property)
                {
                    general.PurchaseEquipment(newWeapon);
                    break; 
                }
                var plate = general.GetArmor();
                var newPlate = GameData.GetEquipmentsByType(EquipmentGainMethod.City, plate.Type).Where(e => !e.IsSpecial()).OrderBy(e => e.Id).Last();
                if (!plate.IsSpecial() && plate.Property < newPlate.Property)
                {
                    general.PurchaseEquipment(newPlate);
                    break; 
                }
            }
        }

        /// <summary>
        /// Picks a duel action by weighted chance. The weights are attack, heavy attack, critical,
        /// induce and flee, and the picked index i is cast to the DuelCommand with value i + 1. The
        /// base attack weight depends on the force difference and the heavy weight takes the rest
        /// of 100. Low stamina moves weight toward the critical action. A good chance to induce
        /// moves the critical weight into induce. Being low while the opponent is healthy adds a
        /// flee weight.
        /// </summary>
        public static DuelCommand Duel_Command(FightArmy ai, FightArmy player)
        {
            var g = ai.BattleArmy.General;
            var t = player.BattleArmy.General;
            int WinRate = 50;
            // For example, Force 80 against 70 with a roll of 0 gives attackWeight = 60 and
            // heavyWeight = 40.
            var attackWeight = GameMath.Clamp(WinRate + (g.Force - t.Force) + GameMath.Rand(-10, 10), 0, 100);
            var heavyWeight = 100 - attackWeight;
            var criticalWeight = 0;
            var induceWeight = 0;
            var fleeWeight = 0;
            // For example, Stamina 90 with an Amount of 25 is below 90 / 3 = 30, so the stronger
            // critical shift applies.
            if (ai.Leader.Amount < g.Stamina / 3)
            {
                attackWeight -= 20;
                heavyWeight -= 10;
                criticalWeight = 30;
            }
            else if (ai.Leader.Amount < g.Stamina / 2)
            {
                attackWeight -= 10;
                heavyWeight -= 10;
                criticalWeight = 20;
            }
            var induceRate = 0.0F;
            // Only the out value is used. It must be 0.25 or more for induce to get any weight.
            CoreMethod.Duel_Induce(ai, player, out induceRate);
            if (induceRate >= 0.25F)
            {
                induceWeight = 20 + criticalWeight;
                attackWeight -= 10;
                heavyWeight -= 10;
                criticalWeight = 0;
            }
            // This check uses <=, so an Amount of exactly a third triggers flee, although it does
            // not trigger the first critical branch.
            if (ai.Leader.Amount <= g.Stamina / 3 && player.Leader.Amount >= t.Stamina / 2)
            {
                fleeWeight = 20;
                attackWeight -= 10;
                heavyWeight -= 10;
            }
            var choice = GameMath.Possibility(attackWeight, heavyWeight, criticalWeight, induceWeight, fleeWeight);
            return (DuelCommand)(choice + 1);
        }
        /// <summary>
        /// Must run before the first Fight_AICommand of each fight. Otherwise the danger and dying
        /// flags from the previous fight would still be set.
        /// </summary>
        internal static void Fight_AIPrepare()
        {
            _AI_Fight_InDanger = false;
            _AI_Fight_EnterDangerTurn = 999;
            _AI_Fight_Leader_Dying = false;
            _AI_Fight_EnterDyingTurn = 999;
        }
        /// <summary>
        /// Sets the command of every AI unit in the current fight and returns the army's command.
        /// It casts at most one strategy per band of strategy points, then sets unit commands.
        /// Later rules override earlier ones in this order: forward, the general's flee or wait,
        /// then castle and dying defence. Last come the danger latches, the leader's flee and wait,
        /// and the dying leader's capture roll.
        /// </summary>
        internal static FightCommand Fight_AICommand()
        {
            var fight = FightLogic.CurrentFight;
            var player = fight.PlayerArmy;
            var pl = player.Leader;
            var pg = player.BattleArmy.General;
            var ai = fight.AIArmy;
            var al = ai.Leader;
            var ag = ai.BattleArmy.General;
            var aa = ai.GetArmyAmount();
            var pa = player.GetArmyAmount();

            var rate = (float)ag.Force / pg.Force;
            // The AI counts as surrounding when its troops plus leader amount, scaled by the force
            // ratio, are more than twice the player's. For example, a ratio of 80/40 = 2 and 300 +
            // 50 gives 700, which is more than 2 × (200 + 100) = 600.
            var surround = (aa + al.Amount) * rate > (pa + pl.Amount) * 2;
            // The force lead minus the intelligence lead, plus noise from -10 to 10, must be
            // positive.
            var force = ag.Force - pg.Force - (ag.Intelligence - pg.Intelligence) + GameMath.Rand(-10, 10) > 0;
            var finalAttack = aa > pa && pa <= 200;

            if (player.GetArmyAmount() == 0 || pl.Command == FightCommand.Flee)
            {
                // Stop is cast when the player has no troops left or the player leader is fleeing,
                // but only after turn 6.
                if (ai.StrategyPoint >= CoreMethod.Fight_GetStrategyCost(FightStrategy.Stop) && fight.Turn > 6)
                {
                    ai.UseStrategy(FightStrategy.Stop);
                }
            }
            var longBowCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.LongBow);
            var fireCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.FireArrow);
            var raiseCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.Raise);
            var bombCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.Bomb);
            var archer = ai.GetUnitAmountByType(FightUnitType.Archer);
            // LongBow is used only while strategy points are at least its cost but below the
            // FireArrow cost, so the costs split the points into bands. It also needs an attacking
            // archer with a target it can reach within 3.
            if (archer >= 300 && ai.StrategyPoint >= longBowCost && ai.StrategyPoint < fireCost && fight.Turn > 4 && !surround)
            {
                var canLongBow = ai.Units.Where(u => u.Status == FightUnitStatus.Attack && u.Type == FightUnitType.Archer).Any(u => u.FindBestTarget(true, 3) != null);
                if (canLongBow)
                {
                    ai.UseStrategy(FightStrategy.LongBow);
                }
            }
            if (archer >= 300 && ai.StrategyPoint >= fireCost && ai.StrategyPoint < raiseCost)
            {
                if (ai.Units.Where(u => u.Status == FightUnitStatus.Attack && u.Type == FightUnitType.Archer).Count() > 0 && !surround)
                {
                    ai.UseStrategy(FightStrategy.FireArrow);
                }
            }
            if (ai.StrategyPoint >= CoreMethod.Fight_GetStrategyCost(FightStrategy.Raise))
            {
                if (ai.Units.Where(u => u.Status == FightUnitStatus.Attack).Count() > 0)
                {
                    // Raise needs at least 200 troops unless there are not enough points for Bomb.
                    // It is never cast while surrounding.
                    if (ai.GetArmyAmount() >= 200 || ai.StrategyPoint < bombCost)
                    {
                        if (!surround)
                        {
                            ai.UseStrategy(FightStrategy.Raise);
                        }
                    }
                }
            }
            if (ai.StrategyPoint >= bombCost)
            {
                var direction = ai.GetForwardDirection();
                // The bomb lands two cells ahead of the leader, and its square must hold more than
                // 1 enemy troop and none of the AI's own.
                var castPoint = al.Location + (direction == FightUnitDirection.Left ? Point.Left : Point.Right) * 2;
                var points = castPoint.GetSquarePoints();
                var hitEnemy = player.Units.Where(u => points.Contains(u.Location)).Sum(u => u.Amount);
                var hitMine = ai.Units.Where(u => points.Contains(u.Location)).Sum(u => u.Amount);
                if (hitEnemy > 1 && hitMine == 0)
                {
                    ai.UseStrategy(FightStrategy.Bomb);
                }
            }
            var aroundEnemy = al.FindAttackingEnemies().Length;
            // Counts the enemies engaging each non-general unit. Any engagement is reason enough
            // to push every unit forward.
            var forwardCount = ai.Units.Where(u => u.Type != FightUnitType.General).Sum(u => u.FindAttackingEnemies().Length);
            foreach (var u in ai.Units)
            {
                if (fight.PlayerSide == FightSide.Defender)
                {
                    if (u.Type != FightUnitType.General)
                    {
                        u.Command = FightCommand.Forward;
                    }
                }
                // Outside castle terrain, non-generals advance, and the general advances only in
                // the final attack, when the AI outnumbers a player down to 200 or fewer troops.
                if (surround || force || forwardCount > 0)
                {
                    if (fight.Terrain != TerrainType.Castle)
                    {
                        if (u.Type != FightUnitType.General)
                        {
                            u.Command = FightCommand.Forward;
                        }
                        else if (finalAttack)
                        {
                            u.Command = FightCommand.Forward;
                        }
                    }
                }
                if (u.Type == FightUnitType.General)
                {
                    var myAround = u.FindAttackingEnemies().Sum(enemy => enemy.Amount);
                    // The enemy threshold scales with the force ratio. For example, a ratio of 1.5
                    // makes 150 engaging enemy troops enough to hold the general back, or to make
                    // it flee if dying.
                    if (ai.IsLeaderDying() && myAround > 100 * rate && al.Amount > 10)
                    {
                        u.Command = FightCommand.Flee;
                    }
                    else if (myAround >= 100 * rate)
                    {
                        u.Command = FightCommand.Wait;
                    }
                }
                // When the player attacks a castle, or the AI leader is dying, non-generals switch
                // to defence while any enemy engages the leader.
                if ((fight.PlayerSide == FightSide.Attacker && fight.Terrain == TerrainType.Castle) || ai.IsLeaderDying())
                {
                    if (u.Type != FightUnitType.General)
                    {
                        if (aroundEnemy > 0)
                        {
                            u.Command = FightCommand.Defence;
                        }
                    }
                }
            }
            // The dying and danger states are latched once and keep the turn they started, so the
            // later checks can count how long they have lasted.
            if (!_AI_Fight_Leader_Dying)
            {
                if (ai.IsLeaderDying())
                {
                    _AI_Fight_Leader_Dying = true;
                    _AI_Fight_EnterDyingTurn = fight.Turn;
                }
            }
            if (!_AI_Fight_InDanger)
            {
                if (!surround && ai.IsWeak())
                {
                    _AI_Fight_InDanger = true;
                    _AI_Fight_EnterDangerTurn = fight.Turn;
                }
            }
            if (_AI_Fight_Leader_Dying || _AI_Fight_InDanger)
            {
                // A leader flees only after turn 6, only while not captured or dead, and only with
                // an Amount above 10.
                if (fight.Turn > 6)
                {
                    if (al.Status != FightUnitStatus.Capture && al.Status != FightUnitStatus.Dead && al.Amount > 10)
                    {
                        if ((aroundEnemy > 0 && _AI_Fight_Leader_Dying) || (!surround && _AI_Fight_InDanger))
                        {
                            al.Command = FightCommand.Flee;
                        }
                    }
                }
            }
            // An active Stop strategy keeps the leader waiting, even if it was set to flee above.
            if (ai.HasStrategy(FightStrategy.Stop))
            {
                al.Command = FightCommand.Wait;
            }
            if (_AI_Fight_Leader_Dying)
            {
                var max_ga = GameMath.Max(ag.Force, ag.Intelligence);
                // For example, a max of 90, a roll of 6 and a roll of 8 allow 90 / 6 + 8 = 23
                // turns as dying before cantSurvive becomes true.
                var cantSurvive = fight.Turn - _AI_Fight_EnterDyingTurn > max_ga / GameMath.Rand(6, 7) + GameMath.Rand(5, 10) && fight.Turn > 6;
                var backwardDirection = ai.GetBackwardDirection();
                var fleeLocation = al.GetFleeLocation();
                // A null result means the leader has nowhere to go backward. This only counts
                // while the leader is not at the left or right edge, X 0 or 19.
                var noWhere = fight.FindTowardLocation(al, fleeLocation, backwardDirection);
                if (al.Amount > 0)
                {
                    if ((al.Amount < 10 * GameMath.Rand(2f, 2.5F) && cantSurvive) || (al.Amount < 10 * GameMath.Rand(2.5F, 3F) && noWhere == null && al.Location.X > 0 && al.Location.X < 19))
                    {
                        if (aroundEnemy > 0)
                        {
                            // Capture is rolled with GameMath.Rate(100 - Loyal, 100), so a lower
                            // loyalty gives a larger first argument. A king is never captured this
                            // way.
                            if (GameMath.Rate(100 - ag.Loyal, 100) && !al.FightArmy.BattleArmy.General.IsKing)
                            {
                                al.Status = FightUnitStatus.Capture;
                            }
                        }
                    }
                }
            }

            var firstUnit = ai.Units.FirstOrDefault(u => u.Type != FightUnitType.General);
            // The first non-general unit's command stands for the whole army. The leader's command
            // is used only when no such unit exists or the leader is fleeing.
            return al.Command == FightCommand.Flee ? FightCommand.Flee : (firstUnit == null ? al.Command : firstUnit.Command);
        }
        /// <summary>
        /// When the player attacks a castle, the AI always takes the Castle format. Otherwise it
        /// picks a random format value: 1 to 2 on castle terrain, 1 to 4 elsewhere.
        /// </summary>
        internal static FightFormat Fight_AI_SelectFormat()
        {
            if (FightLogic.CurrentFight.Terrain == TerrainType.Castle)
            {
                if (FightLogic.CurrentFight.PlayerSide == FightSide.Attacker)
                {
                    return FightFormat.Castle;
                }
                return (FightFormat)GameMath.Rand(1, 2);
            }
            return (FightFormat)GameMath.Rand(1, 4);
        }

        /// <summary>
        /// The monthly turn for an AI kingdom. Strategy comes first, and Kingdom_AI_Adjustment runs
        /// both before and after administration, so cities are rebalanced after searching,
        /// recruiting and developing change them. An attack on an unowned city is planned only when
        /// no attack on another kingdom's city was planned.
        /// </summary>
        public static GameEvent[] Kingdom_Domination(Kingdom kingdom, GamePlay play)
        {
            GamePlayLogic.CheckAndAdapt(play);
            var events = _kingdom_Strategy(kingdom, play);
            Kingdom_AI_Adjustment(kingdom);
            _kingdom_AI_Admin(kingdom, play);
            Kingdom_AI_Adjustment(kingdom);
            GamePlayLogic.CheckAndAdapt(play);
            var battles = _kingdom_Battle_OtherCity(kingdom, play);
            if (battles.Length == 0)
            {
                battles = _kingdom_Battle_EmptyCity(kingdom, play);
            }
            var result = new List<GameEvent>();
            result.AddRange(events);
            result.AddRange(battles);
            return result.ToArray();
        }
        /// <summary>
        /// Attacks on unowned cities are not fought. The battle already has WinSide set to Attack,
        /// so it costs one command and adds both the start event and the success event before it is
        /// finalized.
        /// </summary>
        static GameEvent[] _kingdom_Battle_EmptyCity(Kingdom kingdom, GamePlay play)
        {
            var result = new List<GameEvent>();
            var battle = Kingdom_AttackEmptyCity(kingdom);
            if (battle != null)
            {
                play.CommandCount--;
                var e = new GameEvent(GameEventType.AttackOtherCity, "进攻无主城市"); ;
                e.Result = battle;
                e.Description = string.Format("{0}开始进攻{1}", kingdom.Name.FormatSuccess(), battle.TargetCity.Name.FormatWarning());
                result.Add(e);
                BattleLogic.FinalizeBattle(battle);
                var r = new GameEvent(GameEventType.AttackSuccess, "成功占领无主城市");
                r.Result = battle;
                r.Description = string.Format("{0}成功占领{1}", kingdom.Name.FormatSuccess(), battle.TargetCity.Name.FormatWarning());
                result.Add(r);
            }
            return result.ToArray();
        }
        /// <summary>
        /// An attack between AI kingdoms is emulated and finalized at once, and an extinction event
        /// is added if the target kingdom is gone. An attack on the player's city is returned only
        /// as a start event, and the battle is not finalized here.
        /// </summary>
        static GameEvent[] _kingdom_Battle_OtherCity(Kingdom kingdom, GamePlay play)
        {
            var result = new List<GameEvent>();
            var battle = Kingdom_AttackOtherKingdomCity(kingdom);
            if (battle != null)
            {
                var e = battle.PlayerSide == BattleSide.Defence ? new GameEvent(GameEventType.AttackPlayerCity, "进攻我方城市") : new GameEvent(GameEventType.AttackOtherCity, "进攻他方城市");
                e.Result = battle;
                e.Description = string.Format("{0}开始进攻{1}的{2}", kingdom.Name.FormatSuccess(), battle.TargetKingdom.Name.FormatWarning(), battle.TargetCity.Name.FormatWarning());
                result.Add(e);
                if (e.Type == GameEventType.AttackOtherCity)
                {
                    Kingdom_EmulateBattle(battle);
                    result.Add(battle.GetBattleResultEvent());
                    BattleLogic.FinalizeBattle(battle);
                    if (battle.TargetKingdom.Status == KingdomStatus.Extinct)
                    {
                        result.Add(new GameEvent(GameEventType.Extinct, "势力灭亡") { Description = string.Format("{0}退出历史舞台,永远消逝在历史的长河中!", battle.TargetKingdom.Name.FormatDanger()) });
                    }
                }
            }
            return result.ToArray();
        }
        static GameEvent[] _kingdom_Strategy(Kingdom kingdom, GamePlay play)
        {
            var result = new List<GameEvent>();
            var sowEvent = Kingdom_SowDiscord(kingdom, play);
            if (sowEvent != null)
            {
                result.Add(sowEvent);
            }
            return result.ToArray();
        }
        /// <summary>
        /// The order matters for commands: searching is free, recruiting costs at most one,
        /// prevention costs none, and developing uses whatever commands remain. Curing, study and
        /// equipment cost no commands.
        /// </summary>
        static void _kingdom_AI_Admin(Kingdom kingdom, GamePlay play)
        {
            AI_SearchCity(kingdom);
            City_RecruitArmy(kingdom, play);
            City_Prevention(kingdom, play);
            City_DevelopCity(kingdom, play);
            City_CureGenerals(kingdom);
            City_StudyGenerals(kingdom);
            City_BuyEquipments(kingdom);
        }
        /// <summary>
        /// Leaders are set first, because moving generals excludes each leader and recalculating
        /// troops works on the generals' new cities. Resources come last, as they are shared out by
        /// the number of generals per city.
        /// </summary>
        internal static void Kingdom_AI_Adjustment(Kingdom kingdom)
        {
            Kingdom_AssignCityLeader(kingdom);
            Kingdom_BalanceCityGenerals(kingdom);
            Kingdom_AdjustArmy(kingdom);
            Kingdom_BalanceCityResource(kingdom);
        }


        /// <summary>
        /// Needs a command. The targets are employed generals of other kingdoms in cities linked to
        /// any of this kingdom's cities, lowest loyalty first. If the chance check passes and some
        /// target is under the defection threshold, the kingdom tries to make it defect. Otherwise
        /// it tries to sow discord against a target under the higher threshold. A success spends
        /// one command. A discord event is returned only when the target belongs to the player.
        /// </summary>
        internal static GameEvent Kingdom_SowDiscord(Kingdom kingdom, GamePlay play)
        {
            if (play.CommandCount <= 0)
            {
                return null;
            }
            var connectedCityIds = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                connectedCityIds.AddRange(city.ConnectedCityIds);
            }
            var kingdomConnectedCityIds = connectedCityIds.Distinct().ToArray();
            GameEvent result = null;
            var rate = kingdom.Ambitious / 100.0F;
            // The strategist is the general with the highest Intelligence. First expects the
            // kingdom to have at least one general.
            var strategist = kingdom.GetGenerals().OrderByDescending(g => g.Intelligence).First();
            // For example, Ambitious 60 gives 30 - 10 × 0.4 + 1 = 27, so targets need loyalty
            // below 27.
            var betrayLoyal = GameMath.Int(30 - 10 * (1.0F - rate) + 1);
            var betrayGeneral = GameData.GetAllGenerals().Where(g => kingdomConnectedCityIds.Contains(g.CityId) && g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id && g.Loyal < betrayLoyal).OrderBy(g => g.Loyal).FirstOrDefault();
            // This branch is left, and discord tried instead, both when no target qualifies and
            // when the chance check fails.
            if (CoreMethod.AI_Kingdom_Possible(kingdom, 1.0F) && betrayGeneral != null)
            {
                var formerKingdom = betrayGeneral.GetKingdom();
                if (GeneralLogic.InstigateDefection(strategist, betrayGeneral))
                {
                    result = new GameEvent(GameEventType.Instigate, "策反他方武将") { Description = string.Format("{0}已经成功策反{1}的{2},{2}加入{0}!", kingdom.Name.FormatWarning(), formerKingdom.Name.FormatWarning(), betrayGeneral.Name.FormatDanger()) };
                    play.CommandCount--;
                }
            }
            else
            {
                // For example, Ambitious 60 gives 75 - 4 + 1 = 72.
                var dangerLoyal = GameMath.Int(75 - 10 * (1.0F - rate) + 1);
                var dangerGeneral = GameData.GetAllGenerals().Where(g => kingdomConnectedCityIds.Contains(g.CityId) && g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id && g.Loyal < dangerLoyal).OrderBy(g => g.Loyal).FirstOrDefault();
                if (CoreMethod.AI_Kingdom_Possible(kingdom, 1.0F) && dangerGeneral != null)
                {
                    if (GeneralLogic.SowDiscord(strategist, dangerGeneral) > 0)
                    {
                        if (dangerGeneral.GetKingdom() == play.PlayerKingdom)
                        {
                            result = new GameEvent(GameEventType.Sow, "离间他方武将") { Description = string.Format("{0}正在试图离间{1}的{2}", kingdom.Name.FormatWarning(), dangerGeneral.GetCity().GetKingdom().Name.FormatWarning(), "武将".FormatDanger()) };
                        }
                        play.CommandCount--;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the unowned neighbouring city that is least threatened by its strongest enemy
        /// neighbour. Ties keep the more developed city. The attackers are non-leader generals from
        /// this kingdom's cities, strongest city first. If their total force times adjustRate beats
        /// that threat times 0.8 times reduceRate and the chance check passes, it returns a battle
        /// already won. The battle has no defending corps and no food or gold.
        /// </summary>
        internal static Battle Kingdom_AttackEmptyCity(Kingdom kingdom)
        {
            var allConnectedCities = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                allConnectedCities.AddRange(city.ConnectedCityIds);
            }
            var attackCities = allConnectedCities
                .Distinct()
                .Select(c => GameData.GetCityById(c))
                .Where(c => c.KingdomId == 0)
                .OrderByDescending(c => c.DevelopmentScore)
                .ToArray();

            var emptyCity = (City)null;
            var min = 9999.0F;
            foreach (var city in attackCities)
            {
                var connect = city.TopEnemyCity;
                // A city with no enemy neighbour scores 0, so it is chosen ahead of any threatened
                // one, and then a single general with positive force is enough.
                var force = (connect == null) ? 0.0F : (connect.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(connect.GetKingdom(), 1));
                if (force < min)
                {
                    emptyCity = city;
                    min = force;
                }
            }

            var battle = (Battle)null;
            var adjustRate = CoreMethod.AI_Kingdom_AdjustRate(kingdom, 1);
            var reduceRate = CoreMethod.AI_Kingdom_ReduceRate(kingdom, 1);
            var finalAttk = 0.8F * reduceRate;

            if (emptyCity != null)
            {
                var attackGenerals = new List<General>();
                var ownCities = kingdom.GetCities().OrderByDescending(c => c.ForceScore).ToArray();
                foreach (var city in ownCities)
                {
                    var force = city.ForceScore;
                    var connect = city.TopEnemyCity;
                    var other = (connect == null) ? 0.0F : (connect.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(connect.GetKingdom(), 1));
                    // Weakest first. A city stops giving generals at the first one whose departure
                    // would leave it unable to hold its own enemy neighbour at the finalAttk
                    // level.
                    var generalQ = city.GetGenerals().Where(g => g.Id != city.LeaderId).OrderBy(g => g.ForceScore);
                    foreach (var general in generalQ)
                    {
                        if (((force - general.ForceScore) * adjustRate) > (other * finalAttk))
                        {
                            attackGenerals.Add(general);
                            force -= general.ForceScore;
                            // For example, with min 100 and reduceRate 1 the attackers need a
                            // ForceScore times adjustRate above 80, and gathering stops as soon as
                            // they reach it.
                            if (attackGenerals.Sum(g => g.ForceScore) * adjustRate > min * finalAttk)
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (attackGenerals.Sum(g => g.ForceScore) * adjustRate > min * finalAttk)
                    {
                        break;
                    }
                }
                var totalAttk = attackGenerals.Sum(g => g.ForceScore);
                if (attackGenerals.Count > 0 && totalAttk * adjustRate > min * finalAttk)
                {
                    UnityEngine.Debug.Log(string.Format("{0} 考虑对空城 {1} 发起攻击!", kingdom.Name, emptyCity.Name));
                    if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.25F))
                    {
                        // The source city is the strongest of this kingdom's cities linked to the
                        // target. It need not be a city the generals came from.
                        var sourceCity = emptyCity.GetConnectedCities().Where(c => c.KingdomId == kingdom.Id).OrderByDescending(c => c.ForceScore).First();
                        var leader = attackGenerals.OrderByDescending(g => g.LeaderScore).First();
                        var corpsGenerals = attackGenerals.ToArray();
                        var AttackCorps = new BattleCorps(BattleSide.Attack, 0, 0, leader, corpsGenerals);
                        battle = new Battle(sourceCity, emptyCity, AttackCorps, null, BattleSide.None);
                        battle.WinSide = BattleSide.Attack;
                    }
                }
            }
            return battle;
        }
        /// <summary>
        /// Tries every hostile, non-allied neighbouring city and, for each, gathers generals that
        /// its own cities can spare. It chooses the target with the largest positive margin between
        /// the gathered force and the defence, after the defence is scaled by food and adjust rate.
        /// The attack is created only if the source city has enough food and a 0.50 chance check
        /// passes.
        /// </summary>
        internal static Battle Kingdom_AttackOtherKingdomCity(Kingdom kingdom)
        {
            var battle = (Battle)null;

            var adjustRate = CoreMethod.AI_Kingdom_AdjustRate(kingdom, 1);
            var reduceRate = CoreMethod.AI_Kingdom_ReduceRate(kingdom, 1);
            var finalAttk = 0.8F * reduceRate;
            var finalDef = 0.8F * reduceRate;
            // One random multiplier between adjustRate and 1 is used for every candidate target in
            // this call.
            var rate = GameMath.Rand(adjustRate, 1f);
            var allConnectedCities = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                allConnectedCities.AddRange(city.ConnectedCityIds);
            }
            var maxAttk = 0.0F;
            var targetCity = (City)null;
            var sourceCity = (City)null;
            var attackGenerals = new List<General>();
            var attackCities = allConnectedCities.Distinct().Select(c => GameData.GetCityById(c)).Where(c => c.KingdomId != 0 && c.KingdomId != kingdom.Id && !kingdom.IsAlliance(c.GetKingdom()));
            foreach (var candidateCity in attackCities)
            {
                var candidateGenerals = new List<General>();
                var ownCities = kingdom.GetCities().OrderByDescending(c => c.ForceScore).ToArray();
                foreach (var city in ownCities)
                {
                    var force = city.ForceScore;
                    // Each own city keeps enough force against its strongest other hostile
                    // neighbour, leaving the candidate target out because that target is the one
                    // being attacked.
                    var connect = city.GetConnectedCities().Where(c => c.KingdomId != kingdom.Id && c.KingdomId != 0 && c.Id != candidateCity.Id);
                    var other = connect.Count() == 0 ? 0.0F : connect.Max(c => c.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(c.GetKingdom(), 1));
                    var generalQ = city.GetGenerals().Where(g => g.Id != city.LeaderId).OrderByDescending(g => g.ForceScore);
                    foreach (var general in generalQ)
                    {
                        // Strongest generals first. The first general that cannot be spared,
                        // because of the defence, a force that would drop to 0 or below, 100
                        // troops or fewer, or the cap of 10, ends the search for that city. The
                        // cap counts candidates from all cities together.
                        if (((force - general.ForceScore) * rate) > other * finalDef && force - general.ForceScore > 0 && general.Army > 100 && candidateGenerals.Count < 10)
                        {
                            candidateGenerals.Add(general);
                            force -= general.ForceScore;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var defendArmy = GameMath.Min(candidateCity.GetGenerals().Sum(g => g.Army), 10000);
                var monthFood = CoreMethod.Army_MonthlyArmyFood(defendArmy) * 2.0F / 3.0F;
                // A defender short of food counts as weaker. For example, needing 600 and holding
                // 300 gives a food rate of 0.5.
                var foodRate = monthFood > 0 && candidateCity.Food < monthFood ? candidateCity.Food / monthFood : 1.0F;
                var targetAdjustRate = CoreMethod.AI_Kingdom_AdjustRate(candidateCity.GetKingdom(), 1);
                var targetForce = candidateCity.ForceScore * foodRate * targetAdjustRate;
                var attk = candidateGenerals.Sum(g => g.ForceScore) * rate - targetForce * finalAttk;
                // maxAttk starts at 0, so only a positive margin can select a target.
                if (attk > maxAttk)
                {
                    maxAttk = attk;
                    targetCity = candidateCity;
                    sourceCity = candidateCity.GetConnectedCities().Where(c => c.KingdomId == kingdom.Id).OrderByDescending(c => c.ForceScore).First();
                    attackGenerals = candidateGenerals;
                }
            }
            if (targetCity != null && sourceCity != null && attackGenerals.Count > 0)
            {
                var food = CoreMethod.Army_MonthlyArmyFood(attackGenerals.Sum(g => g.Army));
                // The source city must hold two thirds of a month's upkeep for the attackers,
                // scaled by reduceRate.
                var min = GameMath.Int(food * 2.0F / 3.0F * reduceRate);
                UnityEngine.Debug.LogWarning(string.Format("{0} 准备对 {1} 发起攻击, 当前粮食{2} 最低军粮{3}!", kingdom.Name, targetCity.Name, sourceCity.Food, min));
                if (sourceCity.Food >= min)
                {
                    UnityEngine.Debug.LogWarning(string.Format("{0} 考虑对 {1} 发起攻击!", kingdom.Name, targetCity.Name));
                    if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.50F))
                    {
                        var leader = attackGenerals.OrderByDescending(g => g.LeaderScore).First();
                        var corpsGenerals = attackGenerals.OrderByDescending(g => g.ForceScore).Take(10).ToArray();
                        // A full month of food is taken if the source has it. Otherwise the
                        // attackers take the larger of the minimum and the source's food minus
                        // 200.
                        var corpsFood = sourceCity.Food >= food ? food : GameMath.Max(new int[]
                    {
                        min,
                        sourceCity.Food - 200
                    });
                        var gold = Math.Min(sourceCity.Gold / 2, 200);
                        var AttackCorps = new BattleCorps(BattleSide.Attack, corpsFood, gold, leader, corpsGenerals);
                        var defendLeader = targetCity.GetLeader();
                        // The defending corps uses the target city's TopGenerals and all of its
                        // food and gold.
                        var defendGenerals = targetCity.TopGenerals;
                        var defendFood = targetCity.Food;
                        var defendGold = targetCity.Gold;
                        var DefendCorps = new BattleCorps(BattleSide.Defence, defendFood, defendGold, defendLeader, defendGenerals);
                        var playerKingdom = GameData.GetGamePlay().PlayerKingdom;
                        // PlayerSide is Defence when the player owns the target.
                        // _kingdom_Battle_OtherCity uses this to leave the battle for the player
                        // to fight.
                        battle = new Battle(sourceCity, targetCity, AttackCorps, DefendCorps, playerKingdom.HasCity(targetCity) ? BattleSide.Defence : BattleSide.None);
                    }
                }
            }
            return battle;
        }

        /// <summary>
        /// Settles a battle without playing it. Force times food rate is compared on both sides,
        /// and the defence gets a random bonus of 1.1 to 1.3. Troops shrink, experience and food
        /// follow the losses, the winner loots gold and food, losing generals may be captured, and
        /// then the losers retreat or are dismissed.
        /// </summary>
        internal static void Kingdom_EmulateBattle(Battle battle)
        {
            var attacker = battle.SourceKingdom;
            var defender = battle.TargetKingdom;
            var attackRate = CoreMethod.AI_Kingdom_AdjustRate(attacker, 1);
            var targetRate = CoreMethod.AI_Kingdom_AdjustRate(defender, 1);
            var reduceRate = CoreMethod.AI_Kingdom_ReduceRate(attacker, 1);
            var targetReduce = CoreMethod.AI_Kingdom_ReduceRate(defender, 1);
            var attackForce = battle.AttackCorps.AllArmies.Sum(g => g.General.ForceScore) * attackRate;
            var defendForce = battle.DefendCorps.AllArmies.Sum(g => g.General.ForceScore) * targetRate;
            var attackFood = (CoreMethod.Army_MonthlyArmyFood(battle.AttackCorps.TotalArmy) * 2.0F / 3.0F) * reduceRate;
            var attackFoodRate = attackFood > 0 && battle.AttackCorps.Food < attackFood ? battle.AttackCorps.Food / attackFood : 1.0F;
            var defendFood = (CoreMethod.Army_MonthlyArmyFood(battle.DefendCorps.TotalArmy) * 2.0F / 3.0F) * targetReduce;
            var defendFoodRate = defendFood > 0 && battle.DefendCorps.Food < defendFood ? battle.DefendCorps.Food / defendFood : 1.0F;
            // For example, attack 300 against defence 250 with full food: 250 × 1.2 = 300 is not
            // less than 300, so the defence wins.
            battle.WinSide = attackForce * attackFoodRate > defendForce * defendFoodRate * GameMath.Rand(1.1F, 1.3F) ? BattleSide.Attack : BattleSide.Defence;
            UnityEngine.Debug.Log(string.Format("Attack Force:{0} Attack Food Rate:{1} Attack Adjust Rate: {4} <=> Defence Force: {2} Defence Food Rate:{3} Defence Adjust Rate: {5}", attackForce, attackFoodRate, defendForce, defendFoodRate, attackRate, targetRate));
            var attackTotal = battle.AttackCorps.TotalArmy;
            var defendTotal = battle.DefendCorps.TotalArmy;
            foreach (var attackGeneral in battle.AttackCorps.Generals)
            {
                // Each general keeps a fresh random share of troops: 11 to 50 percent on the
                // winning side, 0 to 10 percent on the losing side.
                attackGeneral.Army = attackGeneral.Army * ((battle.WinSide == BattleSide.Attack) ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) / 100;
            }
            foreach (var defendGeneral in battle.DefendCorps.Generals)
            {
                defendGeneral.Army = defendGeneral.Army * ((battle.WinSide == BattleSide.Defence) ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) / 100;
            }
            var defendLost = defendTotal - battle.DefendCorps.TotalArmy;
            foreach (var attackGeneral in battle.AttackCorps.Generals)
            {
                // The enemy's losses are split evenly across this side's generals, and integer
                // division drops the remainder.
                CoreMethod.General_GetExperience(attackGeneral, defendLost / battle.AttackCorps.Generals.Length);
            }
            var attackLost = attackTotal - battle.AttackCorps.TotalArmy;
            foreach (var defendGeneral in battle.DefendCorps.Generals)
            {
                CoreMethod.General_GetExperience(defendGeneral, attackLost / battle.DefendCorps.Generals.Length);
            }
            var defendLossRate = defendLost / (float)defendTotal;
            // Food becomes a random fraction of itself, between half the loss rate and the loss
            // rate. For example, losing 80 percent of troops leaves 40 to 80 percent of the food.
            battle.DefendCorps.Food = GameMath.Int(battle.DefendCorps.Food * GameMath.Rand(defendLossRate / 2, defendLossRate));
            var attackLossRate = attackLost / (float)attackTotal;
            battle.AttackCorps.Food = GameMath.Int(battle.AttackCorps.Food * GameMath.Rand(attackLossRate / 2, attackLossRate));
            if (battle.WinSide == BattleSide.Attack)
            {
                // A winning attacker takes 30 to 50 percent of the defence's gold and food. A
                // winning defence takes only 10 to 30 percent from the attacker.
                var goldLoot = battle.DefendCorps.Gold * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Gold -= goldLoot;
                battle.AttackCorps.Gold += goldLoot;
                var foodLoot = battle.DefendCorps.Food * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Food -= foodLoot;
                battle.AttackCorps.Food += foodLoot;
            }
            else
            {
                var goldLoot = battle.AttackCorps.Gold * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Gold -= goldLoot;
                battle.DefendCorps.Gold += goldLoot;
                int foodLoot = battle.AttackCorps.Food * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Food -= foodLoot;
                battle.DefendCorps.Food += foodLoot;
            }
            var captures = battle.WinSide == BattleSide.Attack ? battle.DefendCorps.AllArmies : battle.AttackCorps.AllArmies;
            foreach (var army in captures)
            {
                // A general who is king of his own kingdom is never captured here.
                if (army.General.Equals(army.General.GetKingdom().GetKing()))
                {
                    continue;
                }
                // For example, Force 90, Intelligence 70 and Loyal 60 give GameMath.Rate(50,
                // 1000). Stronger or more loyal generals get a smaller first argument.
                if (GameMath.Rate(200 - GameMath.Max(army.General.Force, army.General.Intelligence) - army.General.Loyal, 1000))
                {
                    army.Capture();
                }
            }
            if (battle.WinSide == BattleSide.Defence)
            {
                battle.AttackCorps.Flee(battle.SourceCity);
            }
            else
            {
                // When no retreat city is found, the defending corps is dismissed.
                var destination = CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                if (destination != null)
                {
                    battle.DefendCorps.Flee(destination);
                }
                else
                {
                    battle.DefendCorps.Dismiss();
                }
            }
        }
    }
}
