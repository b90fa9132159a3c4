namespace Game.Logic {
  /// <summary>
  /// 計策對一支軍隊的效果: what one stratagem takes from one receiver. The amounts start at 0 and
  /// are filled by BattleStrategyLogic.CalculateStrategyDamage.
  /// </summary>
  public class BattleStrategyDamage {
    public BattleStrategyDamage(BattleArmy caster, BattleArmy receiver, bool isMainTarget) {
      this.Receiver = receiver;
      this.IsMainTarget = isMainTarget;
    }

    /// <summary>
    /// 受到計策的軍隊
    /// </summary>
    public BattleArmy Receiver { get; private set; }

    /// <summary>
    /// 是否為主要目標 (the one the caster aimed at; spread targets are false)
    /// </summary>
    public bool IsMainTarget { get; private set; }

    /// <summary>
    /// 士兵損失
    /// </summary>
    public int ArmyReduce { get; set; }

    /// <summary>
    /// 體力損失
    /// </summary>
    public int StaminaReduce { get; set; }

    /// <summary>
    /// 糧草損失
    /// </summary>
    public int FoodReduce { get; set; }

    /// <summary>
    /// 是否倒戈
    /// </summary>
    public bool Betray { get; set; }

    /// <summary>
    /// 無法行動的回合數
    /// </summary>
    public int StopTurn { get; set; }
  }
}
