/*
 * Extension methods that drive a FightArmy during one fight. They keep its list of timed strategy
 * entries, spend strategy points to apply a strategy to itself or its opponent, build its units
 * from the general's soldier count and formation points, and answer questions about its strength
 * and facing. The strategy list is shared state: UseStrategy adds entries through AddStrategy,
 * HasStrategy and RemoveStrategy read or drop them by strategy alone, and RefreshStrategy ages
 * them once per round. GenerateUnits reads Format and BattleArmy and sets Leader, which
 * GetArmyAmount and IsLeaderDying then read, so it must run before either.
 */
using System.Linq;
using System.Collections.Generic;
using Game.Core;
using Game.Data;

namespace Game.Logic {
	public static class FightArmyLogic {
		/// <summary>
		/// 计策结束事件
		/// </summary>
		internal static event FightStrategyHandler OnUseStrategy;
		/// <summary>
		/// 是否已经使用某种计策
		/// </summary>
		/// <returns><c>true</c>, if strategy was hased, <c>false</c> otherwise.</returns>
		/// <param name="army">Army.</param>
		/// <param name="strategy">Strategy.</param>
		public static bool HasStrategy(this FightArmy army, FightStrategy strategy) {
			// Matches on strategy alone, so an entry for any unit type counts.
			return army.Strategies.Where(s => s.Strategy == strategy).Count() > 0;
		}
		/// <summary>
		/// 移除某种计策
		/// </summary>
		/// <param name="army">Army.</param>
		/// <param name="strategy">Strategy.</param>
		public static void RemoveStrategy(this FightArmy army, FightStrategy strategy) {
			// Drops every entry for this strategy whatever its unit type, for example all the
			// per-type entries that Raise adds.
			army.Strategies.RemoveAll(s => s.Strategy == strategy);
		}
		/// <summary>
		/// 添加某兵种的计策
		/// </summary>
		/// <param name="army">Army.</param>
		/// <param name="strategy">Strategy.</param>
		public static void AddStrategy(this FightArmy army, FightUnitType unitType, FightStrategy strategy) {
			// Entries are keyed by the pair of unit type and strategy, so using the same pair
			// again never adds a second entry.
			var info = army.Strategies.Where(s => s.UnitType == unitType && s.Strategy == strategy).FirstOrDefault();
			if(info == null) {
				army.Strategies.Add(new FightStrategyInfo(unitType, strategy));
			} else {
				// Using an active pair again only resets its remaining turns: 3 for Stop and 5 for
				// every other strategy. RefreshStrategy counts these down.
				info.Turns = (strategy == FightStrategy.Stop) ? 3 : 5;
			}
		}
		/// <summary>
		/// 使用计策
		/// </summary>
		/// <param name="army">Army.</param>
		/// <param name="strategy">Strategy.</param>
		public static void UseStrategy(this FightArmy army, FightStrategy strategy) {
			int cost = Core.CoreMethod.Fight_GetStrategyCost(strategy);
			// With too few points the army is left unchanged and no event is raised.
			if(army.StrategyPoint < cost) {
				return;
			}
			// Same choice of opponent as the OpponentArmy property.
			var opponent = (army.Side == FightSide.Attacker) ? army.CurrentFight.Defender : army.CurrentFight.Attacker;
			bool success = true;
			if(strategy == FightStrategy.Stop) {
				// Stop takes effect only when this random check passes. Stop and Challenge put
				// their entry on the opponent's list, while the other branches put it on this
				// army's own list.
				if(GameMath.Percentage(0.7f)) {
					//寸步难行,让对方全军无法移动三回合
					AddStrategy(opponent, FightUnitType.General, strategy);
				} else {
					success = false;
				}
			} else if(strategy == FightStrategy.Bomb) {
				//全军爆炸,让自己全军Att +20-30,持续5回合
				AddStrategy(army, FightUnitType.General, strategy);
			} else if(strategy == FightStrategy.FireArrow || strategy == FightStrategy.LongBow) {
				//火舞流星,让弓箭兵单位Att +20-30,持续5回合
				AddStrategy(army, FightUnitType.Archer, strategy);
			} else if(strategy == FightStrategy.Raise) {
				//奋起,让步兵全军Att +20-30,持续5回合
				for(FightUnitType unitType = FightUnitType.Cavary; unitType <= FightUnitType.Ladder; unitType++) {
					// Adds one entry per unit type whose enum value lies from Cavary to Ladder
					// inclusive, so this depends on the enum's order.
					AddStrategy(army, unitType, strategy);
				}
			} else if(strategy == FightStrategy.Challenge) {
				//单挑,让对方主帅不可移动，持续5回合
				if(Core.CoreMethod.Duel_JudgeSuccess(army, opponent)) {
					AddStrategy(opponent, FightUnitType.General, strategy);
				} else {
					success = false;
				}
			}
			// Points are spent whether or not the strategy took effect, so a failed Stop or a lost
			// Challenge still costs points. A strategy that matches no branch is also charged and
			// reported as a success.
			army.StrategyPoint -= cost;
			// Subscribers get the outcome only after the points have been taken.
			OnUseStrategy.Invoke(army, strategy, success);
		}
		/// <summary>
		/// 按编队顺序生成单位
		/// </summary>
		/// <param name="fightArmy">Fight army.</param>
		public static void GenerateUnits(this FightArmy fightArmy) {
			// index numbers both the unit Ids and the formation points, so the leader takes slot 0
			// and the queued squads take the slots after it in order.
			int index = 0;
			fightArmy.Units.Clear();
			var leader_general = fightArmy.BattleArmy.General;
			var points = Core.CoreMethod.Fight_GetFormatPoints(fightArmy.Format, fightArmy.BattleArmy.Corps.IsAI);
			//主将
			FightUnit leader = new FightUnit() {
				Id = fightArmy.Side + "" + index,
				 FightArmy = fightArmy,
				 Type = FightUnitType.General,
				 Location = points[0],
				 Amount = leader_general.CurrentStamina,
				 Direction = fightArmy.GetForwardDirection()
			};
			fightArmy.Leader = leader;
			fightArmy.Units.Add(leader);
			index++;
			//存放特殊情况下能够比满额士兵更优先上场的士兵
			Queue<FightUnit> priorityQueue = new Queue<FightUnit>();
			// Soldiers are handed out in squads of 100, walking the unit types downward in enum
			// order from Infantry to Cavary until none remain.
			int totalAmount = leader_general.Army;
			int squadAmount = 100;
			for(FightUnitType type = FightUnitType.Infantry; type >= FightUnitType.Cavary; type--) {
				if(totalAmount == 0) {
					break;
				}
				// A defender fighting on Castle terrain counts as a garrison when asking how many
				// squads of this type are allowed.
				bool isGarrison = fightArmy.Side == FightSide.Defender && fightArmy.CurrentFight.Terrain == TerrainType.Castle;
				int unitCount = CoreMethod.Fight_GetUnitCountByType(leader_general, type, isGarrison);
				if(unitCount == 0) {
					continue;
				}
				// Example: 250 soldiers with room for 3 squads gives surplus 50 and full 2. Since
				// 2 < 3, a 50-man squad is queued first, then two of 100, leaving 0 and ending the
				// loop. With 550 soldiers and 3 squads, full 5 is not below 3, so three squads of
				// 100 are queued and 250 carry over to the next type.
				int surplusAmount = totalAmount % squadAmount, fullAmount = totalAmount / squadAmount;
				if(fullAmount < unitCount && surplusAmount > 0) {
					priorityQueue.Enqueue(new FightUnit() {
						FightArmy = fightArmy,
						Type = type,
						Amount = surplusAmount,
						Direction = fightArmy.GetForwardDirection()
					});
					totalAmount -= surplusAmount;
				}
				int squadCount = GameMath.Min(fullAmount, unitCount);
				for(int i = 0; i < squadCount; i++) {
					priorityQueue.Enqueue(new FightUnit() {
						FightArmy = fightArmy,
						Type = type,
						Amount = squadAmount,
						Direction = fightArmy.GetForwardDirection()
					});
				}
				totalAmount -= squadCount * squadAmount;
			}
			// Dequeue order keeps the type order and puts each type's partial squad ahead of its
			// full ones. points needs one entry per unit, leader included.
			while(priorityQueue.Count > 0) {
				var unit = priorityQueue.Dequeue();
				unit.Id = fightArmy.Side + "" + index;
				unit.Location = points[index];
				fightArmy.Units.Add(unit);
				index++;
			}
		}
		/// <summary>
		/// 获取某种兵种士兵数量
		/// </summary>
		/// <param name="army">Army.</param>
		/// <param name="type">Type.</param>
		/// <param name="includeFlee">If set to <c>true</c> include flee.</param>
		public static int GetUnitAmountByType(this FightArmy army, FightUnitType type, bool includeFlee = false) {
			if(includeFlee) {
				// When includeFlee is false this filters only on Flee status; there is no Dead
				// filter as in GetArmyAmount.
				return army.Units.Where(u => u.Type == type).Sum(u => u.Amount);
			} else {
				return army.Units.Where(u => u.Type == type && u.Status != FightUnitStatus.Flee).Sum(u => u.Amount);
			}
		}
		/// <summary>
		/// 获取小队剩余的人数(not contians leader)
		/// </summary>
		/// <param name="army">Army.</param>
		/// <param name="includeFlee">If set to <c>true</c> include flee.</param>
		public static int GetArmyAmount(this FightArmy army, bool includeFlee = false) {
			// A captured or dead leader makes the whole army count as zero, whatever soldiers
			// remain.
			if(army.Leader.Status == FightUnitStatus.Capture || army.Leader.Status == FightUnitStatus.Dead) {
				return 0;
			}
			if(includeFlee) {
				return army.Units.Where(u => u.Type != FightUnitType.General && u.Status != FightUnitStatus.Dead).Sum(u => u.Amount);
			} else {
				return army.Units.Where(u => u.Type != FightUnitType.General && u.Status != FightUnitStatus.Flee && u.Status != FightUnitStatus.Dead).Sum(u => u.Amount);
			}
		}
		/// <summary>
		/// 获取 小队 进攻方向
		/// </summary>
		/// <returns>The forward direction.</returns>
		/// <param name="fightArmy">Fight army.</param>
		public static FightUnitDirection GetForwardDirection(this FightArmy fightArmy) {
			// AI corps advance toward the left and player corps toward the right;
			// GetBackwardDirection returns the opposite.
			return fightArmy.BattleArmy.Corps.IsAI ? FightUnitDirection.Left : FightUnitDirection.Right;
		}

		/// <summary>
		/// 获取 小队 后退方向
		/// </summary>
		/// <returns>The backward direction.</returns>
		/// <param name="fightArmy">Fight army.</param>
		public static FightUnitDirection GetBackwardDirection(this FightArmy fightArmy) {
			return fightArmy.BattleArmy.Corps.IsAI ? FightUnitDirection.Right : FightUnitDirection.Left;
		}
		/// <summary>
		/// 刷新计策状态(一回合一次)
		/// </summary>
		/// <param name="army">Army.</param>
		public static void RefreshStrategy(this FightArmy army) {
			// Walks backward so that RemoveAt never shifts an unvisited entry into the current
			// index. An entry set to 5 turns survives four calls and is removed on the fifth.
			for(int i = army.Strategies.Count - 1; i >= 0; i--) {
				army.Strategies[i].Turns--;
				if(army.Strategies[i].Turns <= 0) {
					army.Strategies.RemoveAt(i);
				}
			}
		}
		/// <summary>
		/// 是否虚弱(小队剩余人数少于预设值）
		/// </summary>
		/// <returns><c>true</c>, if almose win was ised, <c>false</c> otherwise.</returns>
		/// <param name="army">Army.</param>
		public static bool IsWeak(this FightArmy army) {
			var general = army.BattleArmy.General;
			int weakAmount = 200;
			// The threshold is 200 minus Force plus a random bonus of up to half of Force. For
			// example, Force 80 gives 120 plus Rand(0, 40), so a stronger general needs fewer
			// soldiers before the army counts as weak.
			return army.GetArmyAmount() < weakAmount - general.Force + GameMath.Rand(0, general.Force / 2);
		}
		/// <summary>
		/// 主帅是否即将濒死
		/// </summary>
		/// <returns><c>true</c>, if leader is dying was ised, <c>false</c> otherwise.</returns>
		/// <param name="army">Army.</param>
		public static bool IsLeaderDying(this FightArmy army) {
			var general = army.BattleArmy.General;
			// Integer math: Force 70 gives 20 + 3 plus Rand(-5, 5), about 23, capped at two thirds
			// of Stamina. With Stamina 30 the cap is 20. The leader's Amount holds its stamina,
			// set from CurrentStamina in GenerateUnits.
			return army.Leader.Amount <= GameMath.Min(20 + (100 - general.Force) / 10 + GameMath.Rand(-5, 5), general.Stamina * 2 / 3);
		}
		/// <summary>
		/// Signature that OnUseStrategy listeners must match: the acting army, the strategy used,
		/// and whether it took effect.
		/// </summary>
		internal delegate void FightStrategyHandler(FightArmy army, FightStrategy strategy, bool success);
	}
}
