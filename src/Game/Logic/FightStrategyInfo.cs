namespace Game.Logic {
	/// <summary>
	/// 作用在某一兵种上的计策及其剩余回合
	/// </summary>
	public class FightStrategyInfo {
		/// <param name="unitType">Unit type.</param>
		/// <param name="strategy">Strategy.</param>
		public FightStrategyInfo(FightUnitType unitType, FightStrategy strategy) {
			UnitType = unitType;
			Strategy = strategy;
			// Stop lasts 3 turns and every other strategy 5, the same values AddStrategy uses when
			// an active strategy is added again.
			Turns = (strategy == FightStrategy.Stop) ? 3 : 5;
		}
		/// <summary>
		/// 作用的兵种
		/// </summary>
		/// <value>The type of the unit.</value>
		public FightUnitType UnitType { get; private set; }
		/// <summary>
		/// 计策
		/// </summary>
		/// <value>The strategy.</value>
		public FightStrategy Strategy { get; private set; }
		/// <summary>
		/// 剩余回合,每回合由 RefreshStrategy 减一,到 0 时移除
		/// </summary>
		/// <value>The turns.</value>
		public int Turns { get; set; }
	}
}
