using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic {
  /// <summary>
  /// 戰役的流程: the battle shown in the Battle scene, whose turn it is, the selected army and the
  /// player's pending command. Stages: Deployment → AttackTurn ⇄ DefenceTurn → Finalize → End.
  /// The deployment button starts the first AttackTurn, NextStage switches turns, a corps that
  /// flees sets Finalize, and FinalizeBattle applies the outcome and sets End.
  /// </summary>
  public static class BattleLogic {
    /// <summary>
    /// 目前選中的軍隊
    /// </summary>
    private static BattleArmy _currentArmy;

    /// <summary>
    /// 目前的戰役; it still holds the finished battle after the scene returns to Main.
    /// </summary>
    public static Battle CurrentBattle { get; private set; }

    /// <summary>
    /// 玩家目前的命令
    /// </summary>
    public static BattleCommand CurrentCommand { get; set; }

    /// <summary>
    /// 玩家進攻他方城市: the defenders are the target city's top generals with its food and gold.
    /// </summary>
    public static void StartMyAttackBattle(BattleCorps attackCorps, City targetCity) {
      City sourceCity = attackCorps.Leader.General.GetCity();
      BattleCorps defendCorps = new BattleCorps(BattleSide.Defence, targetCity.Food, targetCity.Gold, targetCity.GetLeader(), targetCity.TopGenerals);
      _startBattle(new Battle(sourceCity, targetCity, attackCorps, defendCorps, BattleSide.Attack));
    }

    /// <summary>
    /// 他方進攻玩家城市
    /// </summary>
    public static void StartMyDefenceBattle(Battle battle) {
      _startBattle(battle);
    }

    private static void _startBattle(Battle battle) {
      CurrentBattle = battle;
      CurrentCommand = default(BattleCommand);
      _currentArmy = null;
      BattleStrategyLogic.Initialize();
    }

    /// <summary>
    /// 回合開始: each side's turn counts one Turn (two make a day). The side gets its daily
    /// action points, leftover points carrying over, and eats its daily food.
    /// </summary>
    public static void StartTurn(BattleSide side) {
      CurrentBattle.Turn++;
      BattleCorps corps = CurrentBattle.GetCorpsBySide(side);
      corps.ActionPoint = CoreMethod.Army_ActionPoint(corps.ActionPoint, corps.TotalArmy);
      corps.Food -= CoreMethod.Army_DailyArmyFood(corps.TotalArmy);
      BattleStrategyLogic.ClearDelayStrategy();
    }

    /// <summary>
    /// 回合結束: the other side's turn. The selected army stays as it is; AI actions still set
    /// are dropped, so none is replayed in the other side's turn.
    /// </summary>
    public static void NextStage() {
      if (CurrentBattle.CurrentStage == BattleStage.AttackTurn) {
        CurrentBattle.CurrentStage = BattleStage.DefenceTurn;
      } else if (CurrentBattle.CurrentStage == BattleStage.DefenceTurn) {
        CurrentBattle.CurrentStage = BattleStage.AttackTurn;
      }
      foreach (BattleArmy army in CurrentBattle.AllArmies) {
        army.AIStatus = BattleAIStatus.Stay;
      }
    }

    /// <summary>
    /// 選中軍隊 (any army, active or not); target marks from an earlier command are cleared.
    /// </summary>
    public static void SelectBattleArmy(BattleArmy army) {
      _currentArmy = army;
      foreach (BattleArmy a in CurrentBattle.AllArmies) {
        a.Selected = a == army;
      }
      ClearArmyMarks();
    }

    public static BattleArmy GetCurrentBattleArmy() {
      return _currentArmy;
    }

    /// <summary>
    /// 目前行動的陣營, from the stage. Outside the turns (deployment, end) it is the player's.
    /// </summary>
    public static BattleSide GetCurrentSide() {
      switch (CurrentBattle.CurrentStage) {
        case BattleStage.AttackTurn:
          return BattleSide.Attack;
        case BattleStage.DefenceTurn:
          return BattleSide.Defence;
        default:
          return CurrentBattle.PlayerSide;
      }
    }

    /// <summary>
    /// 消耗行動力 of the side whose turn it is. An AI march may cost more than is left; the
    /// points stop at 0, since path finding needs a budget of at least 0.
    /// </summary>
    public static void SpendActionPoint(int points) {
      BattleCorps corps = CurrentBattle.GetCorpsBySide(GetCurrentSide());
      corps.ActionPoint -= GameMath.Cut(corps.ActionPoint, points, 0);
    }

    public static void ClearArmyMarks() {
      foreach (BattleArmy army in CurrentBattle.AllArmies) {
        army.Marked = false;
      }
    }

    /// <summary>
    /// 戰役結算 on the map, once per battle (stage End afterwards):
    /// - dead generals die and captured ones join the captor's city;
    /// - the winner's food and gold go into the target city: a winning attacker takes the city
    ///   (CityLogic.CaptureCity); a winning defender keeps what its corps has left;
    /// - the loser carries its food and gold to the city it fled to. A defender's corps carries
    ///   the city's own stock, so a city that falls is left with the attacker's only;
    /// - fled generals move to their retreat city, or are dismissed if there is none. This comes
    ///   after the capture, so that the fallen city still counts as owned when it is taken;
    /// - a target kingdom left without a city is extinct;
    /// - the target city counts as attacked this month.
    /// </summary>
    public static void FinalizeBattle(Battle battle) {
      if (battle.CurrentStage == BattleStage.End) {
        return;
      }
      battle.CurrentStage = BattleStage.End;
      City target = battle.TargetCity;
      BattleArmy[] armies = battle.AllArmies;

      foreach (BattleArmy army in armies) {
        if (army.Status == ArmyStatus.Dead) {
          army.General.Die();
        } else if (army.Status == ArmyStatus.Captured) {
          BattleCorps captor = army.Corps == battle.AttackCorps ? battle.DefendCorps : battle.AttackCorps;
          City captorCity = captor.Side == battle.WinSide ? target : captor.FleeCity;
          if (captorCity != null) {
            captorCity.CaptureGeneral(army.General);
          }
        }
      }

      if (battle.WinSide == BattleSide.Attack) {
        if (battle.DefendCorps != null) {
          target.Food = 0;
          target.Gold = 0;
          _carryResource(battle.DefendCorps);
        }
        battle.SourceCity.CaptureCity(target, battle.AttackCorps);
      } else {
        target.Food = battle.DefendCorps.Food;
        target.Gold = battle.DefendCorps.Gold;
        _carryResource(battle.AttackCorps);
      }

      foreach (BattleArmy army in armies.Where(a => a.Status == ArmyStatus.Flee)) {
        if (army.FleeCity == null) {
          army.General.Dismiss();
        } else {
          _moveGeneral(army.General, army.FleeCity, army.Corps.Side == BattleSide.Attack ? battle.SourceKingdom : battle.TargetKingdom);
        }
      }

      Kingdom targetKingdom = battle.TargetKingdom;
      if (targetKingdom != null && targetKingdom.GetCities().Length == 0) {
        targetKingdom.Status = KingdomStatus.Extinct;
      }

      GameData.GetGamePlay().CurrentMonthAttackCityIDs.Add(target.Id);
    }

    /// <summary>
    /// 敗方帶走糧草與金
    /// </summary>
    private static void _carryResource(BattleCorps corps) {
      if (corps.FleeCity != null) {
        corps.FleeCity.Food += corps.Food;
        corps.FleeCity.Gold += corps.Gold;
      }
    }

    /// <summary>
    /// 武將撤至某城: an ownerless city is taken for the general's kingdom, as CityLogic.MoveGenerals
    /// does, and both cities get a valid leader.
    /// </summary>
    private static void _moveGeneral(General general, City city, Kingdom kingdom) {
      City from = general.GetCity();
      general.MoveToCity(city);
      if (city.KingdomId == 0) {
        city.KingdomId = kingdom.Id;
      }
      if (from.LeaderId == general.Id) {
        from.AutoAssignLeader();
      }
      city.AutoAssignLeader();
    }
  }
}
