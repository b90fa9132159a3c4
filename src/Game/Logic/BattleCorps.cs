using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic {
  /// <summary>
  /// 軍團: one side of a battle, one army per general, with the food and gold it carries.
  /// </summary>
  public class BattleCorps {
    private List<BattleArmy> _armies;

    /// <param name="side">Side.</param>
    /// <param name="food">Food carried.</param>
    /// <param name="gold">Gold carried.</param>
    /// <param name="leader">Leader, one of the generals.</param>
    /// <param name="generals">Generals.</param>
    public BattleCorps(BattleSide side, int food, int gold, General leader, General[] generals) {
      this.Side = side;
      this.Food = food;
      this.Gold = gold;
      this._armies = generals.Select(g => new BattleArmy(g, this)).ToList();
      this.Leader = this._armies.First(a => a.General == leader);
    }

    /// <summary>
    /// 所屬戰役
    /// </summary>
    public Battle Battle { get; set; }

    /// <summary>
    /// 攻防陣營
    /// </summary>
    public BattleSide Side { get; private set; }

    /// <summary>
    /// 糧草
    /// </summary>
    public int Food { get; set; }

    /// <summary>
    /// 金
    /// </summary>
    public int Gold { get; set; }

    /// <summary>
    /// 行動力 (refilled by BattleLogic.StartTurn, spent by BattleLogic.SpendActionPoint)
    /// </summary>
    public int ActionPoint { get; internal set; }

    /// <summary>
    /// 主將的軍隊
    /// </summary>
    public BattleArmy Leader { get; private set; }

    /// <summary>
    /// 所有軍隊, including those that fled, were captured or died.
    /// </summary>
    public BattleArmy[] AllArmies => this._armies.ToArray();

    /// <summary>
    /// 可動的軍隊
    /// </summary>
    public BattleArmy[] ActiveArmies => this._armies.Where(a => a.Status == ArmyStatus.Active).ToArray();

    /// <summary>
    /// 可動軍隊的武將
    /// </summary>
    public General[] Generals => this.ActiveArmies.Select(a => a.General).ToArray();

    /// <summary>
    /// 可動軍隊的總兵力
    /// </summary>
    public int TotalArmy => this.ActiveArmies.Sum(a => a.General.Army);

    /// <summary>
    /// 是否為電腦操作
    /// </summary>
    public bool IsAI => this.Battle.PlayerSide != this.Side;

    /// <summary>
    /// 全軍撤退的城市; null when there is nowhere to go.
    /// </summary>
    internal City FleeCity { get; private set; }

    /// <summary>
    /// 撤退時沒有指定城市: the attacker goes back to its source city, the defender to the best
    /// retreat city (null if its kingdom has no other city).
    /// </summary>
    internal City DefaultFleeCity => this.Side == BattleSide.Attack ? this.Battle.SourceCity : CoreMethod.Battle_GetBestRetreatCity(this.Battle.TargetCity);

    /// <summary>
    /// 全軍撤退: every active army flees, the other side wins and the battle ends.
    /// </summary>
    public void Flee(City city = null) {
      this.FleeCity = city ?? this.DefaultFleeCity;
      foreach (var army in this.ActiveArmies) {
        army.Flee(this.FleeCity);
      }
      this.Battle.WinSide = this.Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack;
      this.Battle.CurrentStage = BattleStage.Finalize;
    }

    /// <summary>
    /// 全軍解散: every active army is disbanded and its general leaves service.
    /// </summary>
    public void Dismiss() {
      foreach (var army in this.ActiveArmies) {
        army.Status = ArmyStatus.Dismiss;
        army.General.Dismiss();
      }
    }

    internal void AddArmy(BattleArmy army) {
      this._armies.Add(army);
    }

    internal void RemoveArmy(BattleArmy army) {
      this._armies.Remove(army);
    }
  }
}
