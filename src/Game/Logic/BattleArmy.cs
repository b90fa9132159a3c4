using Game.Data;

namespace Game.Logic {
  /// <summary>
  /// 戰場上的一支軍隊: one general and his troops on the battle grid. Troops are General.Army and
  /// hit points General.CurrentStamina, changed in place by fights and stratagems. Moves of the
  /// general on the map (flee, capture, death) wait for BattleLogic.FinalizeBattle.
  /// </summary>
  public class BattleArmy {
    /// <summary>
    /// 開戰時的兵力
    /// </summary>
    private int _startArmy;

    internal BattleArmy(General general, BattleCorps corps) {
      this.General = general;
      this.Corps = corps;
      this.Status = ArmyStatus.Active;
      this.AIStatus = BattleAIStatus.Stay;
      this._startArmy = general.Army;
    }

    /// <summary>
    /// 武將
    /// </summary>
    public General General { get; private set; }

    /// <summary>
    /// 所屬軍團
    /// </summary>
    public BattleCorps Corps { get; private set; }

    /// <summary>
    /// 戰場座標
    /// </summary>
    public Point Location { get; set; }

    /// <summary>
    /// 戰鬥狀態
    /// </summary>
    public ArmyStatus Status { get; set; }

    /// <summary>
    /// 是否為主將
    /// </summary>
    public bool IsLeader => this.Corps.Leader == this;

    /// <summary>
    /// 是否被選中 (set by BattleLogic.SelectBattleArmy)
    /// </summary>
    public bool Selected { get; internal set; }

    /// <summary>
    /// 是否標記為可選目標
    /// </summary>
    public bool Marked { get; set; }

    /// <summary>
    /// 攻擊或計策的目標
    /// </summary>
    public BattleArmy TargetArmy { get; set; }

    /// <summary>
    /// 計策的施放距離: the distance at which Battle_StrategySuccessRate gives no distance bonus.
    /// </summary>
    public int StrategyCastRange => 6;

    /// <summary>
    /// AI 本階段的命令
    /// </summary>
    public BattleAICommand AICommand { get; set; }

    /// <summary>
    /// AI 本次的行動
    /// </summary>
    public BattleAIStatus AIStatus { get; set; }

    /// <summary>
    /// AI 準備施放的計策
    /// </summary>
    public BattleStrategy AIStrategy { get; set; }

    /// <summary>
    /// AI 行軍的目的地
    /// </summary>
    public PathSpot Destination { get; set; }

    /// <summary>
    /// AI 軍隊所在格的延遲計策
    /// </summary>
    public BattleDelayStrategy DelayStrategy { get; set; }

    /// <summary>
    /// 本場戰役損失的士兵
    /// </summary>
    public int LoseArmy => this._startArmy - this.General.Army;

    /// <summary>
    /// 撤退的城市; null when there is nowhere to go.
    /// </summary>
    internal City FleeCity { get; private set; }

    /// <summary>
    /// 撤退: the army leaves the field. With no city given, the attacker goes back to its source
    /// city and the defender to the best retreat city.
    /// </summary>
    public void Flee(City city) {
      this.Status = ArmyStatus.Flee;
      this.FleeCity = city ?? this.Corps.DefaultFleeCity;
    }

    /// <summary>
    /// 倒戈: the army joins the other corps and stays active.
    /// </summary>
    public void ChangeCorps(BattleCorps corps) {
      this.Corps.RemoveArmy(this);
      corps.AddArmy(this);
      this.Corps = corps;
    }

    /// <summary>
    /// 被俘
    /// </summary>
    public void Capture() {
      this.Status = ArmyStatus.Captured;
    }

    /// <summary>
    /// 是否虛弱: too few troops left, as FightArmyLogic.IsWeak for a fight.
    /// </summary>
    public bool IsWeak() {
      return this.General.Army < 200 - this.General.Force + GameMath.Rand(0, this.General.Force / 2);
    }

    /// <summary>
    /// 武將是否瀕死, as FightArmyLogic.IsLeaderDying for a fight.
    /// </summary>
    public bool IsGeneralDying() {
      return this.General.CurrentStamina <= GameMath.Min(20 + (100 - this.General.Force) / 10 + GameMath.Rand(-5, 5), this.General.Stamina * 2 / 3);
    }
  }
}
