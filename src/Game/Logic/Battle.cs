using System.Linq;
using Game.Data;

namespace Game.Logic {
  /// <summary>
  /// 戰鬥中計算的邏輯
  /// </summary>
  public class Battle {
    /// <summary>
    /// 雙方軍團隊
    /// </summary>
    private System.Collections.Generic.List<BattleCorps> _corps;
    /// <summary>
    /// 戰鬥目前階段
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleStage _currentStage;
    /// <summary>
    /// 戰鬥目前地形
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleField _field;
    /// <summary>
    /// 目前回合數
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int _turn;
    /// <summary>
    /// 攻擊方勢力
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private Kingdom _sourceKingdom;
    /// <summary>
    /// 防守方勢力
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private Kingdom _targetKingdom;
    /// <summary>
    /// 攻擊方城市
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private City _sourceCity;
    /// <summary>
    /// 防守方城市
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private City _targetCity;
    /// <summary>
    /// 勝利方陣營
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleSide _winSide;
    /// <summary>
    /// 玩家陣營
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleSide _playerSide;
    /// <summary>
    /// 攻擊方軍團
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleCorps _attackingCorps;
    /// <summary>
    /// 防守方軍團
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BattleCorps _defendingCorps;

    /// <summary>
    /// 初始化戰鬥邏輯
    /// </summary>
    /// <param name="sourceCity">Source city.</param>
    /// <param name="targetCity">Target city.</param>
    /// <param name="attackCorps">Attack corps.</param>
    /// <param name="defendCorps">Defend corps.</param>
    /// <param name="playerSide">Player side.</param>
    public Battle(City sourceCity, City targetCity, BattleCorps attackCorps, BattleCorps defendCorps, BattleSide playerSide = BattleSide.None) {
      this.Turn = 0;
      this.SourceCity = sourceCity;
      // Kingdoms are read from the cities at the start of the battle and are not updated
      // afterwards.
      this.SourceKingdom = sourceCity.GetKingdom();
      this.TargetCity = targetCity;
      this.TargetKingdom = targetCity.GetKingdom();
      this.PlayerSide = playerSide;
      this.AttackCorps = attackCorps;
      // Each corps gets a back-reference to this battle.
      attackCorps.Battle = this;

      this._corps = new System.Collections.Generic.List<BattleCorps>();
      this._corps.Add(attackCorps);
      // The defending corps may be null, for example when a city is undefended. DefendCorps then
      // stays null, so PlayerCorps, AICorps and GetCorpsBySide can return null.
      if (defendCorps != null) {
        defendCorps.Battle = this;
        this.DefendCorps = defendCorps;
        this._corps.Add(defendCorps);
      }

      this.WinSide = BattleSide.None;
      this.CurrentStage = BattleStage.Deployment;

      // The attacking corps' gold and food are taken out of the source city when the battle is
      // created, so building a Battle has a side effect on the city.
      CityResource resource = new CityResource {
        Gold = attackCorps.Gold,
        Food = attackCorps.Food
      };

      CityLogic.RemoveResource(sourceCity, resource);

      // The field is looked up by the defending city's id, so each target city has its own map.
      this.BattleField = GameData.GetBattleFieldByCityId(targetCity.Id);
    }

    /// <summary>
    /// 戰鬥目前進度
    /// </summary>
    /// <value>The current stage.</value>
    public BattleStage CurrentStage {
      get { return this._currentStage; }
      set { this._currentStage = value; }
    }

    /// <summary>
    /// 目前戰場資料
    /// </summary>
    /// <value>The battle field.</value>
    public BattleField BattleField {
      get { return this._field; }
      private set { this._field = value; }
    }

    /// <summary>
    /// 目前回合
    /// </summary>
    /// <value>The turn.</value>
    public int Turn {
      get { return this._turn; }
      set { this._turn = value; }
    }

    /// <summary>
    /// 攻擊方城市勢力
    /// </summary>
    /// <value>The source kingdom.</value>
    public Kingdom SourceKingdom {
      get { return this._sourceKingdom; }
      private set { this._sourceKingdom = value; }
    }

    /// <summary>
    /// 防守方勢力
    /// </summary>
    /// <value>The target kingdom.</value>
    public Kingdom TargetKingdom {
      get { return this._targetKingdom; }
      private set { this._targetKingdom = value; }
    }

    /// <summary>
    /// 攻擊方之城市
    /// </summary>
    /// <value>The source city.</value>
    public City SourceCity {
      get { return this._sourceCity; }
      private set { this._sourceCity = value; }
    }

    /// <summary>
    /// 防守方之城市
    /// </summary>
    /// <value>The target city.</value>
    public City TargetCity {
      get { return this._targetCity; }
      private set { this._targetCity = value; }
    }

    /// <summary>
    /// 勝利方
    /// </summary>
    /// <value>The win side.</value>
    public BattleSide WinSide {
      get { return this._winSide; }
      set { this._winSide = value; }
    }

    /// <summary>
    /// 目前時間
    /// </summary>
    /// <value>The date.</value>
    public int Date => (this.Turn + 1) / 2;

    /// <summary>
    /// 玩家陣營
    /// </summary>
    /// <value>The player side.</value>
    public BattleSide PlayerSide {
      get { return this._playerSide; }
      private set { this._playerSide = value; }
    }

    /// <summary>
    /// 敵方陣營
    /// </summary>
    /// <value>The AI side.</value>
    public BattleSide AISide => this.PlayerSide == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack;

    /// <summary>
    /// 玩家軍團
    /// </summary>
    /// <value>The player corps.</value>
    public BattleCorps PlayerCorps => this.PlayerSide == BattleSide.Attack ? this.AttackCorps : this.DefendCorps;

    /// <summary>
    /// 敵方軍團
    /// </summary>
    /// <value>The corpsai.</value>
    public BattleCorps AICorps => this.PlayerSide == BattleSide.Attack ? this.DefendCorps : this.AttackCorps;

    /// <summary>
    /// 攻擊方軍團
    /// </summary>
    /// <value>The attack corps.</value>
    public BattleCorps AttackCorps {
      get { return this._attackingCorps; }
      private set { this._attackingCorps = value; }
    }

    /// <summary>
    /// 防守方軍團
    /// </summary>
    /// <value>The defend corps.</value>
    public BattleCorps DefendCorps {
      get { return this._defendingCorps; }
      private set { this._defendingCorps = value; }
    }

    /// <summary>
    /// 所有軍隊
    /// </summary>
    /// <value>All armies.</value>
    public BattleArmy[] AllArmies {
      get {
        // Union removes duplicate army references, and it is skipped when there is no defending
        // corps.
        return this.DefendCorps == null ? this.AttackCorps.AllArmies : this.AttackCorps.AllArmies.Union(this.DefendCorps.AllArmies).ToArray();
      }
    }

    /// <summary>
    /// 可動的軍隊
    /// </summary>
    /// <value>All active armies.</value>
    public BattleArmy[] AllActiveArmies {
      get {
        // Only active armies take part in the lookups, blocking and pathfinding in
        // BattleFieldLogic. The array is rebuilt on every call.
        return this.AllArmies.Where(a => a.Status == ArmyStatus.Active).ToArray();
      }
    }

    /// <summary>
    /// 依照陣營找軍團
    /// </summary>
    /// <returns>The corps by side.</returns>
    /// <param name="side">Side.</param>
    public BattleCorps GetCorpsBySide(BattleSide side) {
      // Any side other than Attack returns the defending corps, which can be null.
      return side == BattleSide.Attack ? this.AttackCorps : this.DefendCorps;
    }
  }
}
