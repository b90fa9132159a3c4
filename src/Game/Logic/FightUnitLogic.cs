using Game.Core;
using Game.Data;

namespace Game.Logic {
	/// <summary>
	/// 战斗单元的攻击、炸弹伤害和射箭花费
	/// </summary>
	public static class FightUnitLogic {
		/// <summary>
		/// 开启"射箭需要金钱"时每次射箭花费的金钱
		/// </summary>
		public const int ARROW_NEED_GOLD = 1;
		/// <summary>
		/// 攻击目标(近战命中或箭矢落地时)
		/// </summary>
		/// <param name="attacker">Attacker.</param>
		public static void AttackTarget(FightUnit attacker) {
			var target = attacker.TargetUnit;
			// The target may have died or fled while the arrow was in flight.
			if(target == null || target.Status == FightUnitStatus.Dead || target.Status == FightUnitStatus.Flee) {
				return;
			}
			_hurt(target, CoreMethod.Fight_GetDamage(attacker, target));
		}
		/// <summary>
		/// 炸弹落点(主将前方两格)九宫格内的单位受到伤害,不分敌我
		/// </summary>
		/// <param name="attacker">Attacker.</param>
		public static void BombTarget(FightUnit attacker) {
			var direction = attacker.FightArmy.GetForwardDirection();
			var center = attacker.Location + ((direction == FightUnitDirection.Left) ? Point.Left : Point.Right) * 2;
			foreach(var point in center.GetSquarePoints()) {
				var unit = FightFieldLogic.GetUnitByLocation(point);
				if(unit != null) {
					_hurt(unit, CoreMethod.Fight_GetBombDamage(attacker, unit));
				}
			}
		}
		/// <summary>
		/// 射箭花费金钱(设置中开启时),金钱不足则不能射箭
		/// </summary>
		/// <returns><c>true</c>, if the arrow may be shot, <c>false</c> otherwise.</returns>
		/// <param name="unit">Unit.</param>
		public static bool SpendArrowGold(FightUnit unit) {
			if(!GameInstance.ArrowNeedGold) {
				return true;
			}
			var corps = unit.FightArmy.BattleArmy.Corps;
			if(corps.Gold < ARROW_NEED_GOLD) {
				return false;
			}
			corps.Gold -= ARROW_NEED_GOLD;
			return true;
		}
		/// <summary>
		/// 撤退的目标位置：本方后方边缘的同一行
		/// </summary>
		/// <returns>The flee location.</returns>
		/// <param name="unit">Unit.</param>
		public static Point GetFleeLocation(this FightUnit unit) {
			int x = unit.FightArmy.GetBackwardDirection() == FightUnitDirection.Left ? 0 : 19;
			return new Point(x, unit.Location.Y);
		}
		static void _hurt(FightUnit unit, int damage) {
			unit.Amount -= damage;
			unit.Hurting = true;
			if(unit.Amount <= 0) {
				unit.Status = FightUnitStatus.Dead;
			}
		}
	}
}
