using System;
using System.Linq;
using System.Collections.Generic;
using Game.Core;
using Game.Data;

namespace Game.Logic {
	/// <summary>
	/// 战斗的回合流程。
	/// Units act one at a time: ActionNextUnit gives the next unit its action (Action = true with
	/// Idle, Move or Attack), its FightUnitController carries it out and calls ActionNextUnit again
	/// when it ends. When every unit of the turn has acted, the next turn starts by itself.
	/// </summary>
	public static class FightLogic {
		/// <summary>
		/// 本回合还要行动的单位,行动两次的单位排两次
		/// </summary>
		static Queue<FightUnit> _actionQueue = new Queue<FightUnit>();
		/// <summary>
		/// 当前战斗
		/// </summary>
		/// <value>The current fight.</value>
		public static Fight CurrentFight { get; set; }
		/// <summary>
		/// 开始新回合：刷新计策,排好行动顺序(攻守双方单位交替),让第一个单位行动
		/// </summary>
		public static void StartTurn() {
			var fight = CurrentFight;
			fight.Turn++;
			fight.Attacker.RefreshStrategy();
			fight.Defender.RefreshStrategy();
			_actionQueue.Clear();
			var attackers = fight.Attacker.Units.Where(_canAction).ToArray();
			var defenders = fight.Defender.Units.Where(_canAction).ToArray();
			for(int i = 0; i < Math.Max(attackers.Length, defenders.Length); i++) {
				if(i < attackers.Length) {
					_enqueue(attackers[i]);
				}
				if(i < defenders.Length) {
					_enqueue(defenders[i]);
				}
			}
			// With nobody left to act there is no turn to run; the fight has ended.
			if(_actionQueue.Count > 0) {
				ActionNextUnit();
			}
		}
		/// <summary>
		/// 让下一个单位行动,本回合都行动完了则开始下一回合
		/// </summary>
		public static void ActionNextUnit() {
			if(CurrentFight.Status == FightStatus.End) {
				return;
			}
			while(_actionQueue.Count > 0) {
				var unit = _actionQueue.Dequeue();
				// Units that fell or fled after the order was made are skipped.
				if(_canAction(unit)) {
					_action(unit);
					return;
				}
			}
			StartTurn();
		}
		/// <summary>
		/// 战场上的所有单位(不含阵亡和已撤离的)
		/// </summary>
		/// <returns>The all active units.</returns>
		public static IEnumerable<FightUnit> GetAllActiveUnits() {
			return CurrentFight.Attacker.Units.Concat(CurrentFight.Defender.Units)
				.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee);
		}
		/// <summary>
		/// 战斗是否结束：任一方主将阵亡、被擒、撤退或罢兵
		/// </summary>
		/// <returns><c>true</c>, if the fight ended, <c>false</c> otherwise.</returns>
		/// <param name="endMessage">End message.</param>
		public static bool TestEndFight(out string endMessage) {
			endMessage = null;
			foreach(var army in new FightArmy[] { CurrentFight.PlayerArmy, CurrentFight.AIArmy }) {
				var name = army.BattleArmy.General.Name;
				switch(army.Leader.Status) {
				case FightUnitStatus.Dead:
					endMessage = name + "阵亡";
					break;
				case FightUnitStatus.Capture:
					endMessage = name + "被擒";
					break;
				case FightUnitStatus.Flee:
					endMessage = name + "撤退";
					break;
				case FightUnitStatus.Leave:
					endMessage = "双方罢兵";
					break;
				}
				if(endMessage != null) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 战斗结果写回两支部队：剩余士兵、主将体力、经验,主将被擒或阵亡时部队状态
		/// </summary>
		public static void FinalizeFight() {
			var fight = CurrentFight;
			// Kills are counted before either army's troops are written back.
			int attackerKills = _lostAmount(fight.Defender);
			int defenderKills = _lostAmount(fight.Attacker);
			_writeBack(fight.Attacker, attackerKills);
			_writeBack(fight.Defender, defenderKills);
		}
		/// <summary>
		/// 战斗 扩展：在移动距离内获取最靠近目标的合理坐标
		/// </summary>
		/// <returns>The next location, or null when blocked or already there.</returns>
		public static Point FindTowardLocation(this Fight fight, FightUnit unit, Point target, FightUnitDirection preferDirection) {
			return FightFieldLogic.FindTowardLocation(unit, target, preferDirection);
		}
		static bool _canAction(FightUnit unit) {
			return unit.Status != FightUnitStatus.Dead && unit.Status != FightUnitStatus.Flee
				&& unit.Status != FightUnitStatus.Capture && unit.Status != FightUnitStatus.Leave;
		}
		static void _enqueue(FightUnit unit) {
			for(int i = 0; i < unit.ActionCount; i++) {
				_actionQueue.Enqueue(unit);
			}
		}
		/// <summary>
		/// 按命令决定单位这次的行动：射程内有敌人就攻击,否则向命令的目标移动,没有目标则待机
		/// </summary>
		static void _action(FightUnit unit) {
			var army = unit.FightArmy;
			var opponent = army.OpponentArmy;
			var target = unit.FindBestTarget();
			var direction = army.GetForwardDirection();
			Point goal = null;
			switch(unit.Command) {
			case FightCommand.Forward:
				//全军出击：向最近的敌人前进(优先非主将)
				var enemies = opponent.Units.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee);
				var nearest = enemies.Where(u => u.Type != FightUnitType.General).OrderBy(u => Point.Distance(u.Location, unit.Location)).FirstOrDefault()
					?? enemies.FirstOrDefault();
				goal = nearest == null ? null : nearest.Location;
				break;
			case FightCommand.Surround:
				//包围敌方主将
				goal = opponent.Leader.Location;
				break;
			case FightCommand.Defence:
				//回援主将：攻击主将的敌人,没有则回到主将身边
				var attacking = army.Leader.FindAttackingEnemies().OrderBy(u => Point.Distance(u.Location, unit.Location)).FirstOrDefault();
				if(attacking != null) {
					goal = attacking.Location;
				} else if(Point.Range(unit.Location, army.Leader.Location) > 1) {
					goal = army.Leader.Location;
				}
				break;
			case FightCommand.Charge:
				//冲锋：沿本行一直向敌方后方突进
				goal = new Point(direction == FightUnitDirection.Left ? 0 : 19, unit.Location.Y);
				break;
			case FightCommand.Flee:
				//撤退：不再攻击,退往后方边缘,到达边缘即撤离战场
				target = null;
				goal = unit.GetFleeLocation();
				direction = army.GetBackwardDirection();
				break;
			}
			// Stop keeps the whole army in place; Challenge keeps its leader in place. Both still
			// let the units attack.
			bool canMove = !army.HasStrategy(FightStrategy.Stop) &&
				!(unit.Type == FightUnitType.General && army.HasStrategy(FightStrategy.Challenge));
			Point next = null;
			if(target == null && goal != null && canMove) {
				next = FightFieldLogic.FindTowardLocation(unit, goal, direction);
			}
			if(target != null) {
				unit.TargetUnit = target;
				unit.Direction = FightFieldLogic.GetDirection(unit.Location, target.Location);
				unit.Status = FightUnitStatus.Attack;
			} else if(unit.Command == FightCommand.Flee && canMove && unit.Location.X == goal.X) {
				// The controller hides a fled unit and passes the turn on.
				unit.Status = FightUnitStatus.Flee;
			} else if(next != null) {
				unit.Direction = FightFieldLogic.GetDirection(unit.Location, next);
				unit.Location = next;
				unit.Status = FightUnitStatus.Move;
			} else {
				unit.Status = FightUnitStatus.Idle;
			}
			unit.Action = true;
		}
		/// <summary>
		/// 小队在这场战斗中损失的士兵(不含主将)
		/// </summary>
		static int _lostAmount(FightArmy army) {
			return army.BattleArmy.General.Army - army.Units.Where(u => u.Type != FightUnitType.General).Sum(u => u.Amount);
		}
		static void _writeBack(FightArmy army, int kills) {
			var battleArmy = army.BattleArmy;
			var general = battleArmy.General;
			// Fled soldiers survive; a captured or dead leader loses all of them.
			general.Army = army.GetArmyAmount(true);
			general.CurrentStamina = army.Leader.Amount;
			if(army.Leader.Status == FightUnitStatus.Capture) {
				battleArmy.Status = ArmyStatus.Captured;
			} else if(army.Leader.Status == FightUnitStatus.Dead) {
				battleArmy.Status = ArmyStatus.Dead;
			}
			CoreMethod.General_GetExperience(general, kills);
		}
	}
}
