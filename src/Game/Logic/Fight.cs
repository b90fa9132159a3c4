using Game.Data;

namespace Game.Logic {
	/// <summary>
	/// 一场战斗：两支部队在小战场上交战的状态。
	/// Built by BattleInstance.StartFight before the Fight scene loads, so it touches no scene object.
	/// </summary>
	public class Fight {
		/// <param name="attacker">Attacker.</param>
		/// <param name="defender">Defender.</param>
		public Fight(BattleArmy attacker, BattleArmy defender) {
			Attacker = new FightArmy(this, attacker, FightSide.Attacker);
			Defender = new FightArmy(this, defender, FightSide.Defender);
			// The fight takes place on the terrain of the defender's tile.
			Terrain = BattleLogic.CurrentBattle.BattleField.GetTerrainByPoint(defender.Location);
			Field = GameData.GetFightFieldByTerrain(Terrain);
			Status = FightStatus.Prepare;
			Time = 0f;
			Turn = 0;
		}
		/// <summary>
		/// 攻方
		/// </summary>
		/// <value>The attacker.</value>
		public FightArmy Attacker { get; private set; }
		/// <summary>
		/// 守方
		/// </summary>
		/// <value>The defender.</value>
		public FightArmy Defender { get; private set; }
		/// <summary>
		/// 玩家的小队(只有一方是玩家)
		/// </summary>
		/// <value>The player army.</value>
		public FightArmy PlayerArmy {
			get { return Attacker.BattleArmy.Corps.IsAI ? Defender : Attacker; }
		}
		/// <summary>
		/// 电脑的小队
		/// </summary>
		/// <value>The AI army.</value>
		public FightArmy AIArmy {
			get { return Attacker.BattleArmy.Corps.IsAI ? Attacker : Defender; }
		}
		/// <value>The player side.</value>
		public FightSide PlayerSide {
			get { return PlayerArmy.Side; }
		}
		/// <value>The AI side.</value>
		public FightSide AiSide {
			get { return AIArmy.Side; }
		}
		/// <summary>
		/// 战斗地形
		/// </summary>
		/// <value>The terrain.</value>
		public TerrainType Terrain { get; private set; }
		/// <summary>
		/// 战斗场地
		/// </summary>
		/// <value>The field.</value>
		public FightField Field { get; private set; }
		/// <summary>
		/// 战斗状态
		/// </summary>
		/// <value>The status.</value>
		public FightStatus Status { get; set; }
		/// <summary>
		/// 战斗进行的时间(秒)
		/// </summary>
		/// <value>The time.</value>
		public float Time { get; set; }
		/// <summary>
		/// 当前回合,由 FightLogic.StartTurn 增加
		/// </summary>
		/// <value>The turn.</value>
		public int Turn { get; internal set; }
	}
}
