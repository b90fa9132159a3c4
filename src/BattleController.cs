/*
 * Runs the battle screen's loop. FixedUpdate watches BattleLogic.CurrentBattle.CurrentStage: it
 * ends the battle at Finalize, and it starts a new turn once whenever the stage changes to an
 * attack or defence turn. A turn start first applies the day-30 rule and the empty-food retreat
 * rule. It then either replays the player's pending delayed strategies one by one before handing
 * control to the player, or prepares AI commands and walks the AI armies with timed Invoke calls.
 * The AI chain passes through NextAIBattleArmy, _performAIArmy and _nextAIArmy and stops once the
 * current side is no longer the AI side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.AI;
using Game.Logic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Battle画面控制器
/// </summary>
public class BattleController : MonoBehaviour {

    /// <summary>
    /// Holds the stage seen at the last turn start; comparing it with the live stage makes
    /// FixedUpdate start each turn only once.
    /// </summary>
    private BattleStage _lastStage;

    /// <summary>
    /// Remembered when the AI side's turn begins, so the player's view can return to it on the next
    /// player turn.
    /// </summary>
    private BattleArmy _lastSelectPlayerArmy;

    /// <summary>
    /// Pending delayed strategies for the player, taken one per callback by
    /// _showPlayerDelayStrategy.
    /// </summary>
    private Queue<BattleDelayStrategy> _playerDelayStrategies;

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public bool MusicPlay { get; set; }


    public void Awake() {
        // Initialized before Start and the loops use BattleInstance.
        BattleInstance.InitInstance();
        // 防止睡眠
        Screen.sleepTimeout = -1;
        // Music starts on; Update applies this flag to the audio every frame.
        MusicPlay = true;
    }


    // 开始
    private void Start() {
        GameUI.FadeIn();
        BattleInstance.ShowAnnounce();
    }


    // 逻辑循环
    private void FixedUpdate() {
        // 检测战斗是否需要结束
        if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.Finalize) {
            // Finalize is checked every physics step, so any code that sets it, such as a leader's
            // flight, ends the battle here.
            _endBattle();
        } else if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.AttackTurn ||
            BattleLogic.CurrentBattle.CurrentStage == BattleStage.DefenceTurn) {
            // 切换回合
            if (_lastStage != BattleLogic.CurrentBattle.CurrentStage) {
                // 需要记住上一个选择的武将
                if (BattleLogic.GetCurrentSide() == BattleLogic.CurrentBattle.AISide) {
                    // Read before _playBattleTurn calls StartTurn for the new side, so it holds
                    // the army that was current when the stage changed; _startPlayerTurn checks
                    // its side and status before using it.
                    _lastSelectPlayerArmy = BattleLogic.GetCurrentBattleArmy();
                }
                _playBattleTurn();
            }
        }
    }

    // 渲染循环
    private void Update() {
        // 音乐
        GameUI.ToggleAudio(gameObject, MusicPlay);
    }


    // 回合开始的逻辑处理
    private void _playBattleTurn() {
        // Recorded first, so the early returns below still count this stage as started and it is
        // not replayed.
        _lastStage = BattleLogic.CurrentBattle.CurrentStage;
        var currentSide = BattleLogic.GetCurrentSide();
        var currentCorps = BattleLogic.CurrentBattle.GetCorpsBySide(currentSide);
        // 第30日攻击方撤退
        if (currentSide == BattleSide.Attack && BattleLogic.CurrentBattle.Date == 30) {
            // On day 30 the attacker withdraws at the start of its turn, before StartTurn, so that
            // turn never begins and Defence wins.
            BattleLogic.CurrentBattle.AttackCorps.Flee(null);
            BattleLogic.CurrentBattle.WinSide = BattleSide.Defence;
            BattleInstance.ShowEventResult(BattleEvent.DayOut, "久攻不下,攻击方撤退", _endBattle);
            return;
        }
        // 切换回合
        BattleLogic.StartTurn(currentSide);
        // 当前方粮食耗尽
        if (currentCorps.Food <= 0) {
            // 粮食耗尽的一方撤退,对方获胜
            currentCorps.Flee(null);
            // The side with food at 0 or less loses, so defenders running out give the win to
            // Attack.
            BattleLogic.CurrentBattle.WinSide = currentSide == BattleSide.Attack
                ? BattleSide.Defence : BattleSide.Attack;
            var message = currentSide == BattleSide.Attack ? "攻击方" : "防御方";
            BattleInstance.ShowEventResult(BattleEvent.DayOut, message + " 粮草耗尽,开始撤退", _endBattle);
            return;
        }
        else {
            // 显示战斗开始的通知
            BattleInstance.ShowAnnounce();
        }
        // 玩家
        if (currentSide == BattleLogic.CurrentBattle.PlayerSide) {
            // 命令回合开始
            // 看看有没有未处理的计策效果
            var strategies = BattleStrategyLogic.GetDelayStrategiesBySide(currentSide);
            // Rebuilt each player turn from BattleStrategyLogic; each finished effect calls
            // _showPlayerDelayStrategy again to take the next entry.
            _playerDelayStrategies = new Queue<BattleDelayStrategy>(strategies);
            _showPlayerDelayStrategy();
        } else {
            // 将画面先回到AI方主将
            BattleInstance.MoveToAILeader();
            // 先获取好AI命令
            AIMethod.Battle_PrepareAICommand();
            // 逐个进行攻击
            // 设置时间
            Invoke("NextAIBattleArmy", 1.5f);
        }

    }


    /// <summary>
    /// 依次显示玩家 延迟处理的计策效果
    /// </summary>
    private void _showPlayerDelayStrategy() {
        // The queue is drained through callbacks; an entry whose location holds no army, or an
        // army not on the player's side, is skipped at once.
        if (_playerDelayStrategies.Count > 0) {
            // 检查此延迟计策的发动者是否还在 
            var strategy = _playerDelayStrategies.Dequeue();
            var army = BattleFieldLogic.GetArmyByPoint(strategy.Location);
            // 指定地点没武将,或者有武将不是发动者
            if (army == null || army.Corps.Side != BattleLogic.CurrentBattle.PlayerSide) {
                // 尝试显示下一个计策
                _showPlayerDelayStrategy();
            } else {
                // 显示策略 显示完成后继续处理下一个组策
                BattleInstance.ShowStrategyDelayEffect(army, strategy, _showPlayerDelayStrategy);
            }
        } else {
            // 没有延迟性的计策,显示操作界面
            _startPlayerTurn();
        }
    }

    /// <summary>
    /// The remembered army is reused only if it is still active and belongs to the side now acting;
    /// otherwise the view moves to the player's leader.
    /// </summary>
    private void _startPlayerTurn() {
        // 选中上次操作的武将
        if (_lastSelectPlayerArmy != null &&
            _lastSelectPlayerArmy.Status == ArmyStatus.Active &&
            _lastSelectPlayerArmy.Corps.Side == BattleLogic.GetCurrentSide()) {
            BattleInstance.ShowArmy(_lastSelectPlayerArmy, forceCenter:true);
        } else {
            // 选择第一个主将的操作
            BattleInstance.MoveToMyLeader();
        }
    }


    /// <summary>
    /// 进行下一个武将的动作
    /// </summary>
    internal void NextAIBattleArmy() {
        // 先处理完计策效果
        var side = BattleLogic.GetCurrentSide();
        // Once the current side is no longer the AI side, the chain of delayed calls stops here.
        if (side == BattleLogic.CurrentBattle.AISide) {
            // 为单个武将选择命令
            AIMethod.Battle_PerformAICommand();
            var currentArmy = BattleLogic.GetCurrentBattleArmy();
            // 移动画面到该武将
            BattleInstance.SelectBattleArmy(currentArmy);
            // A delayed strategy whose AffectTurn is earlier than the current turn, such as
            // AffectTurn 3 at turn 4, is shown first, with _performAIArmy as its callback.
            if (currentArmy.DelayStrategy != null &&
                currentArmy.DelayStrategy.AffectTurn < BattleLogic.CurrentBattle.Turn) {
                // 将画面移动到策略发动位置 
                BattleInstance.MoveToCurrentArmy();
                BattleInstance.ShowStrategyDelayEffect(currentArmy,
                    currentArmy.DelayStrategy, _performAIArmy);
            } else {
                _performAIArmy();
            }
        }
    }

    /// <summary>
    /// 处理AI武将行动
    /// </summary>
    private void _performAIArmy() {
        var currentArmy = BattleLogic.GetCurrentBattleArmy();
        // 如果非停止,才显示操作画面
        if (currentArmy.AIStatus != BattleAIStatus.Stay) {
            BattleInstance.ShowCurrentArmy();
        }
        // Each AI status leads to one action whose callback or Invoke continues the chain.
        if (currentArmy.AIStatus == BattleAIStatus.Flee) {
            // 撤退处理
            currentArmy.Flee(null);
            // A fleeing leader ends the battle with a player win instead of continuing the chain;
            // a non-leader continues with NextAIBattleArmy after its message.
            if (currentArmy.IsLeader) {
                // 主将撤退
                BattleInstance.HideAllCommands();
                BattleInstance.ShowOnlyMessage(string.Format(
                    "敌方主将{0}撤退了,战役结束!",
                    GameUI.FormatSuccess(currentArmy.General.Name)), null, 0f);
                BattleLogic.CurrentBattle.WinSide = BattleLogic.CurrentBattle.PlayerSide;
                BattleLogic.CurrentBattle.CurrentStage = BattleStage.Finalize;
                // 全员撤退
                currentArmy.Corps.Flee(null);
            } else {
                BattleInstance.ShowOnlyMessage(
                    string.Format("对方武将{0}撤离战场!",
                    GameUI.FormatSuccess(currentArmy.General.Name)), NextAIBattleArmy, 2 );
            }
        } else if (currentArmy.AIStatus == BattleAIStatus.March) {
            // March and Strategy continue through _nextAIArmy, which waits about two thirds of a
            // second before the next army.
            BattleInstance.StartMove(currentArmy.Destination, _nextAIArmy);
        } else if (currentArmy.AIStatus == BattleAIStatus.Strategy) {
            BattleInstance.ShowStrategyEffect(currentArmy, currentArmy.AIStrategy, _nextAIArmy);
        } else if (currentArmy.AIStatus == BattleAIStatus.Attack) {
            BattleInstance.HideAllCommands();
            BattleInstance.ShowOnlyMessage(string.Format(
                "{0}向{1}发起了攻击!",
                GameUI.FormatDanger(currentArmy.General.Name),
                GameUI.FormatSuccess(currentArmy.TargetArmy.General.Name)), null, 0f);
            // Invoke finds _AIAttack by its name string, so renaming the method silently breaks
            // this call; the same holds for NextAIBattleArmy.
            Invoke("_AIAttack", 1.5f);
        } else {
            // 武将不处理
            NextAIBattleArmy();
        }
    }


    /// <summary>
    /// 下一个AI武将
    /// </summary>
    private void _nextAIArmy(){
        Invoke("NextAIBattleArmy", 0.6667f);
    }


    /// <summary>
    /// AI攻击
    /// </summary>
    private void _AIAttack() {
        // The army is read again when the call fires, not captured, so the fight uses whatever
        // BattleLogic reports as current 1.5 seconds later.
        var currentArmy = BattleLogic.GetCurrentBattleArmy();
        BattleInstance.StartFight(currentArmy, currentArmy.TargetArmy);
    }



    /// <summary>
    /// 战斗结束
    /// </summary>
    private void _endBattle() {
        // A flight sets Finalize, so an event's callback may come after the battle has ended.
        if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.End) return;
        // The result screen is shown before BattleLogic finalizes the battle.
        BattleInstance.ShowResult();
        BattleLogic.FinalizeBattle(BattleLogic.CurrentBattle);
    }
}
