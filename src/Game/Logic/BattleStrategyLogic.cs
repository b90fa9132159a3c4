/*
 * Runs the battle tactics: it checks whether a tactic fits the caster and target (terrain,
 * position, army, stamina, food), rolls its success, builds one damage record per affected army,
 * and applies those records. The array returned by CalculateStrategyDamage is what
 * FinalizeStrategy applies; that step also grants the caster experience and spends action points.
 * Some tactics leave lasting effects in the shared static DelayDamages list, keyed by field
 * location. Those entries are later priced by CalculateDelayStrategy, applied by
 * FinalizeDelayStrategy, and dropped by ClearDelayStrategy or RemoveDelayStrategy. Initialize
 * resets this shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    internal static class BattleStrategyLogic
    {
        /// <summary>
        /// Within this class it is only written, reset to None by Initialize.
        /// </summary>
        public static BattleStrategy CurrentStrategy;
        /// <summary>
        /// Pending lasting effects. Each location holds at most one entry, because
        /// _addDelayStrategyByLocation replaces any entry already there, and all entries from one
        /// cast share an Id.
        /// </summary>
        public static List<BattleDelayStrategy> DelayDamages = new List<BattleDelayStrategy>();

        public static void Initialize()
        {
            CurrentStrategy = BattleStrategy.None;
            DelayDamages.Clear();
        }

        /// <summary>
        /// Starts from true, so a strategy with no case below (such as None) counts as usable. The
        /// terrain and neighbour facts are worked out once, before the switch, for every case.
        /// </summary>
        public static bool CheckStrategyUsable(this BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            var isUsable = true;
            var targetTerrain = BattleFieldLogic.GetTerrainByPoint(BattleLogic.CurrentBattle.BattleField, target.Location);
            // Counts the friendly armies around the target, leaving out any that stand on castle
            // terrain.
            var aroundFriendCount = BattleFieldLogic.GetAroundFriendArmies(target).Count(a => BattleFieldLogic.GetTerrainByPoint(BattleLogic.CurrentBattle.BattleField, a.Location) != TerrainType.Castle);
            var casterTerrain = BattleFieldLogic.GetTerrainByPoint(BattleLogic.CurrentBattle.BattleField, caster.Location);
            // True only for an orthogonal neighbour: range 1 and a shared X or Y. For example,
            // (3,4) to (3,5) passes, but (3,4) to (4,5) fails the X/Y test.
            var isLocationInCross = Point.Range(caster.Location, target.Location) == 1 && (caster.Location.X == target.Location.X || caster.Location.Y == target.Location.Y);
            var isTerrainBurnable = (targetTerrain == TerrainType.Plain
                                     || targetTerrain == TerrainType.Hopital
                                     || targetTerrain == TerrainType.School
                                     || targetTerrain == TerrainType.Weapon);
            var isHasArmy = target.General.Army > 0;
            var isHasStamina = target.General.CurrentStamina > 0;
            switch (strategy)
            {
                case BattleStrategy.Befriend:
                    // Befriend needs a target that is not a leader and not in a castle. Its
                    // success later turns the target over through _befriendBattleArmy.
                    isUsable = !target.IsLeader && !(targetTerrain == TerrainType.Castle);
                    break;
                case BattleStrategy.Fire:
                    isUsable = (isTerrainBurnable || targetTerrain == TerrainType.Forest) && isHasArmy;
                    break;
                case BattleStrategy.Trap:
                    isUsable = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && isHasStamina;
                    break;
                case BattleStrategy.Hit:
                case BattleStrategy.False:
                    isUsable = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && isHasArmy;
                    break;
                case BattleStrategy.Water:
                    isUsable = targetTerrain == TerrainType.River && isHasArmy;
                    break;
                case BattleStrategy.FireArrow:
                    // FireArrow is the only case that needs a leader target, and it looks at the
                    // target corps' food rather than its army.
                    isUsable = target.IsLeader && targetTerrain != TerrainType.Castle && target.Corps.Food > 0;
                    break;
                case BattleStrategy.TurnKill:
                    isUsable = targetTerrain == TerrainType.Castle && isLocationInCross && isHasArmy;
                    break;
                case BattleStrategy.Together:
                    isUsable = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && aroundFriendCount > 0;
                    break;
                case BattleStrategy.Rock:
                    isUsable = ((casterTerrain == TerrainType.Castle || casterTerrain == TerrainType.Mounain)
                                 && isLocationInCross && isHasArmy && isHasStamina);
                    break;
                case BattleStrategy.Chain:
                case BattleStrategy.Flood:
                    // Unlike aroundFriendCount, this counts only neighbouring friends that stand
                    // on river.
                    var riverFriendCount = BattleFieldLogic.GetAroundFriendArmies(target).Count(a => BattleFieldLogic.GetTerrainByPoint(BattleLogic.CurrentBattle.BattleField, a.Location) == TerrainType.River);
                    isUsable = (targetTerrain == TerrainType.River && riverFriendCount > 0);
                    break;
                case BattleStrategy.Ambush:
                    // Depends on the caster alone; the target's state is not checked. Needing 100
                    // army matches the fixed 100 that FinalizeStrategy takes from the caster.
                    isUsable = (casterTerrain == TerrainType.Forest && caster.General.Army >= 100);
                    break;
                case BattleStrategy.CrossBow:
                    isUsable = casterTerrain == TerrainType.Castle && isLocationInCross && isHasArmy;
                    break;
                case BattleStrategy.Flame:
                    isUsable = ((isTerrainBurnable || targetTerrain == TerrainType.Forest) && aroundFriendCount > 0);
                    break;
                case BattleStrategy.Voodoo:
                    isUsable = ((isTerrainBurnable || targetTerrain == TerrainType.Forest || targetTerrain == TerrainType.Mounain) && isHasArmy);
                    break;
            }
            return isUsable;
        }

        public static bool CheckStrategySuccess(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            var rate = CoreMethod.Battle_StrategySuccessRate(caster, target, strategy);
            return GameMath.Rate(rate, 100);
        }

        /// <summary>
        /// The first record is always the chosen target, flagged true. Together, Chain/Flood and
        /// Flame add the target's friends as extra receivers, flagged false. Random rolls are made
        /// separately for each receiver.
        /// </summary>
        public static BattleStrategyDamage[] CalculateStrategyDamage(this BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            var targetArmies = new List<BattleArmy>();
            var damages = new List<BattleStrategyDamage>();
            damages.Add(new BattleStrategyDamage(caster, target, true));

            if (strategy == BattleStrategy.Together)
            {
                targetArmies.AddRange(BattleFieldLogic.GetAroundFriendArmies(target));
            }
            else if (strategy == BattleStrategy.Chain || strategy == BattleStrategy.Flood)
            {
                targetArmies.AddRange(BattleFieldLogic.GetConnectFriendArmies(target).Where(a => BattleFieldLogic.GetTerrainByPoint(BattleLogic.CurrentBattle.BattleField, a.Location) == TerrainType.River));
            }
            else if (strategy == BattleStrategy.Flame)
            {
                targetArmies.AddRange(BattleFieldLogic.GetConnectFriendArmies(target));
            }

            damages.AddRange(targetArmies.Select(a => new BattleStrategyDamage(caster, a, false)));

            // Each strategy fills only the fields it uses; the rest keep their defaults.
            foreach (var damage in damages)
            {
                var damageCalc = 0;
                if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Together || strategy == BattleStrategy.TurnKill)
                {
                    // Integer maths. For example, Intelligence 80, a roll of 10 and Level 5 give
                    // 80*10/10 + 4 + 30 = 114.
                    damageCalc = caster.General.Intelligence * GameMath.Rand(9, 13) / 10 + (caster.General.Level - 1) + 30;
                }

                if (strategy == BattleStrategy.Water || strategy == BattleStrategy.Flood)
                {
                    // For example, Intelligence 80, a roll of 20 and Level 5 give 160 + 4 + 7 =
                    // 171.
                    damageCalc = caster.General.Intelligence * GameMath.Rand(20, 26) / 10 + (caster.General.Level - 1) + 7;
                }

                if (strategy == BattleStrategy.Hit || strategy == BattleStrategy.Rock)
                {
                    damageCalc = caster.General.Force * GameMath.Rand(14, 20) / 10;
                }

                if (strategy == BattleStrategy.Flame)
                {
                    damageCalc = caster.General.Intelligence * GameMath.Rand(30, 35) / 10;
                }

                if (strategy == BattleStrategy.CrossBow)
                {
                    damageCalc = GameMath.Rand(150, 349) + (caster.General.Intelligence + caster.General.Force) / 2;
                }

                if (strategy == BattleStrategy.Ambush)
                {
                    // A fixed value. FinalizeStrategy deducts it from the caster, not from the
                    // receiver.
                    damageCalc = 100;
                }

                if (strategy == BattleStrategy.Voodoo)
                {
                    damageCalc = GameMath.Rand(80, 150);
                }

                // Only a positive raw damage is set. It goes through GameMath.Cut together with
                // the receiver's current army.
                if (damageCalc > 0)
                {
                    damage.ArmyReduce = GameMath.Cut(damage.Receiver.General.Army, damageCalc, 0);
                }

                if (strategy == BattleStrategy.Trap || strategy == BattleStrategy.Rock)
                {
                    // For example, a roll of 6, Level 5, Intelligence 80 and Force 70 give 6 * (4
                    // + 15) / 10 = 11.
                    var staminaCalc = GameMath.Rand(5, 7) * (caster.General.Level - 1 + (caster.General.Intelligence + caster.General.Force) / 10) / 10;
                    damage.StaminaReduce = GameMath.Cut(damage.Receiver.General.CurrentStamina, staminaCalc, 1);
                }

                if (strategy == BattleStrategy.FireArrow)
                {
                    // Not passed through Cut. For example, 1000 food, a roll of 12 and
                    // Intelligence 80 give 120 + 16 = 136.
                    damage.FoodReduce = damage.Receiver.Corps.Food * GameMath.Rand(10, 14) / 100 + caster.General.Intelligence / 5;
                }

                if (strategy == BattleStrategy.False)
                {
                    damage.StopTurn = 2;
                }

                if (strategy == BattleStrategy.Chain)
                {
                    damage.StopTurn = 3;
                }

                if (strategy == BattleStrategy.Voodoo)
                {
                    damage.StopTurn = GameMath.Rand(5, 8);
                }

                // Set on every receiver, so it is true for all records only when the strategy is
                // Befriend.
                damage.Betray = strategy == BattleStrategy.Befriend;
            }
            return damages.ToArray();
        }

        /// <summary>
        /// One Guid is made per cast and shared by every delayed entry the cast creates, so
        /// FinalizeDelayStrategy can remove them as a group. Experience adds up the army and
        /// stamina taken from receivers, and is granted once after the loop.
        /// </summary>
        public static void FinalizeStrategy(BattleArmy caster, BattleStrategyDamage[] damages, BattleStrategy strategy)
        {
            var exp = 0;
            var delayDamageGuid = Guid.NewGuid().ToString();
            foreach (var damage in damages)
            {
                if (damage.ArmyReduce > 0)
                {
                    if (strategy == BattleStrategy.Ambush)
                    {
                        // Ambush takes the army from the caster and gives no experience for it.
                        caster.General.Army -= damage.ArmyReduce;
                    }
                    else
                    {
                        damage.Receiver.General.Army -= damage.ArmyReduce;
                        exp += damage.ArmyReduce;
                    }
                }
                if (damage.StaminaReduce > 0)
                {
                    damage.Receiver.General.CurrentStamina -= damage.StaminaReduce;
                    exp += damage.StaminaReduce;
                }
                if (damage.FoodReduce > 0)
                {
                    damage.Receiver.Corps.Food -= damage.FoodReduce;
                }
                if (damage.Betray)
                {
                    _befriendBattleArmy(caster, damage.Receiver);
                }
                // False, Chain and Voodoo leave an entry on the receiver's tile. Stop is set when
                // a stop count exists, and Turn falls back to 1. Voodoo's army loss is applied now
                // as well, and its stored Damage is rerolled later by CalculateDelayStrategy.
                if (strategy == BattleStrategy.False
                    || strategy == BattleStrategy.Chain
                    || strategy == BattleStrategy.Voodoo)
                {
                    _addDelayStrategyByLocation(new BattleDelayStrategy
                    {
                        Id = delayDamageGuid,
                        Caster = caster,
                        Location = damage.Receiver.Location,
                        Stop = damage.StopTurn > 0,
                        Strategy = strategy,
                        Turn = damage.StopTurn > 0 ? damage.StopTurn : 1,
                        Damage = damage.ArmyReduce
                    });
                }

                if (strategy == BattleStrategy.Ambush)
                {
                    // Puts a one-turn, non-stopping entry on each connected terrain point around
                    // the receiver. Its Damage is left unset until CalculateDelayStrategy fills
                    // it.
                    var targetPoints = BattleFieldLogic.GetConnectTerrainPoints(damage.Receiver.Location);
                    foreach (var targetPoint in targetPoints)
                    {
                        _addDelayStrategyByLocation(new BattleDelayStrategy
                        {
                            Id = delayDamageGuid,
                            Caster = caster,
                            Location = targetPoint,
                            Stop = false,
                            Strategy = strategy,
                            Turn = 1
                        });
                    }
                }
            }
            CoreMethod.General_GetExperience(caster.General, exp);
            // The action-point cost depends only on the strategy, not on how many armies were hit.
            BattleLogic.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(strategy));
        }

        /// <summary>
        /// Moves the target to the caster's city and corps. Loyalty is mirrored against 79; for
        /// example, 50 becomes 29.
        /// </summary>
        static void _befriendBattleArmy(BattleArmy caster, BattleArmy target)
        {
            target.General.CityId = caster.General.CityId;
            target.General.Loyal = 79 - target.General.Loyal;
            target.ChangeCorps(caster.Corps);
        }

        /// <summary>
        /// Returns the first entry on the army's tile that was cast by another side. The army's own
        /// side's entries are ignored.
        /// </summary>
        public static BattleDelayStrategy GetDelayStrategy(this BattleArmy army)
        {
            return DelayDamages.Where(d => d.Location == army.Location && d.Caster.Corps.Side != army.Corps.Side).FirstOrDefault();
        }

        /// <summary>
        /// Returns the entries cast by any side other than the given one, that is, those that would
        /// act on that side.
        /// </summary>
        public static BattleDelayStrategy[] GetDelayStrategiesBySide(BattleSide side)
        {
            return DelayDamages.Where(d => d.Caster.Corps.Side != side).ToArray();
        }

        static void _addDelayStrategyByLocation(BattleDelayStrategy delayDamage)
        {
            // A newer entry overwrites the older one on the same tile, even if the older one came
            // from another caster or strategy.
            DelayDamages.RemoveAll(d => d.Location == delayDamage.Location);
            DelayDamages.Add(delayDamage);
        }

        /// <summary>
        /// Only Voodoo and Ambush recompute Damage when triggered; other strategies keep the Damage
        /// stored at cast time. For example, an Ambush roll of 35 with Intelligence 80 gives 280
        /// before Cut.
        /// </summary>
        public static void CalculateDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target)
        {
            if (delayDamage.Strategy == BattleStrategy.Voodoo)
            {
                var damage = GameMath.Rand(80, 150);
                delayDamage.Damage = GameMath.Cut(target.General.Army, damage, 0);
            }
            if (delayDamage.Strategy == BattleStrategy.Ambush)
            {
                var damage = GameMath.Rand(30, 40) * delayDamage.Caster.General.Intelligence / 10;
                delayDamage.Damage = GameMath.Cut(target.General.Army, damage, 0);
            }
        }

        public static void FinalizeDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target)
        {
            var turn = BattleLogic.CurrentBattle.Turn;
            // AffectTurn limits an entry to acting once per battle turn. Entries that have used up
            // their turns do nothing more.
            if (turn > delayDamage.AffectTurn && delayDamage.Turn > 0)
            {
                if (delayDamage.Damage > 0)
                {
                    target.General.Army -= delayDamage.Damage;
                    // The experience goes to the caster, as for a tactic's direct damage.
                    CoreMethod.General_GetExperience(delayDamage.Caster.General, delayDamage.Damage);
                }
                // Records the turn it acted, so a second call in the same turn is skipped.
                delayDamage.Turn--;
                delayDamage.AffectTurn = BattleLogic.CurrentBattle.Turn;
                // A non-stopping entry that reaches zero removes every entry of the same cast. So
                // one triggered Ambush tile clears all of its tiles. Stopping entries stay at zero
                // until ClearDelayStrategy.
                if (delayDamage.Turn == 0 && !delayDamage.Stop)
                {
                    DelayDamages.RemoveAll(d => d.Id == delayDamage.Id);
                }
            }
        }

        public static void ClearDelayStrategy()
        {
            // Removes every used-up entry, including stopping ones left at zero turns.
            DelayDamages.RemoveAll(d => d.Turn <= 0);
        }

        public static void RemoveDelayStrategy(Point location)
        {
            // Drops whatever entry is on the tile, whichever side cast it.
            DelayDamages.RemoveAll(d => d.Location == location);
        }
    }
}
