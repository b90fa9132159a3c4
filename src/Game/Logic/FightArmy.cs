using System.Collections.Generic;

namespace Game.Logic {
	/// <summary>
	/// 战斗小队
	/// </summary>
	public class FightArmy {
		/// <param name="fight">Fight.</param>
		/// <param name="army">Army.</param>
		/// <param name="side">Side.</param>
		public FightArmy(Fight fight, BattleArmy army, FightSide side) {
			CurrentFight = fight;
			BattleArmy = army;
			Side = side;
			Format = FightFormat.Goose;
			Units = new List<FightUnit>();
			// Strategy points come from the general alone, so every new FightArmy starts a fight
			// with a full pool regardless of points spent in earlier fights.
			StrategyPoint = Core.CoreMethod.Fight_GetStrategyPoint(army.General);
			Strategies = new List<FightStrategyInfo>(); //每次战斗初始化
		}
		/// <summary>
		/// 战斗
		/// </summary>
		/// <value>The current fight.</value>
		public Fight CurrentFight { get; private set; }
		/// <summary>
		/// 所属哪一方
		/// </summary>
		/// <value>The side.</value>
		public FightSide Side { get; private set; }
		/// <summary>
		/// 单位编队形式：
		/// 鹅行阵，雁行阵，鹤翼阵，方圆阵，偃月阵，锋矢阵｜单军团只能选择鹅行阵
		/// </summary>
		/// <value>The formart.</value>
		public FightFormat Format { get; set; }
		/// <summary>
		/// 军队
		/// </summary>
		/// <value>The battle army.</value>
		public BattleArmy BattleArmy { get; private set; }
		/// <summary>
		/// 主攻单位
		/// </summary>
		/// <value>The leader.</value>
		public FightUnit Leader { get; set; }
		/// <value>The strategy point.</value>
		public int StrategyPoint { get; set; }
		/// <summary>
		/// 小队中的单位
		/// </summary>
		/// <value>The units.</value>
		public List<FightUnit> Units { get; private set; }
		/// <summary>
		/// 可使用的计策
		/// </summary>
		/// <value>The strategies.</value>
		public List<FightStrategyInfo> Strategies { get; set; }
		/// <summary>
		/// 对手小队
		/// </summary>
		/// <value>The opponent army.</value>
		public FightArmy OpponentArmy {
			get {
				// Assumes CurrentFight has both Attacker and Defender set; a side other than
				// Attacker always maps to the Attacker as opponent.
				return (Side == FightSide.Attacker) ? CurrentFight.Defender : CurrentFight.Attacker;
			}
		}
	}
}
