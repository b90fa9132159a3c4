/*
 * Static front for the battle scene's UI, linking the panels to the BattleLogic, BattleFieldLogic
 * and BattleStrategyLogic layers. InitInstance must run first: it looks up the battle root and its
 * child panels once and caches their controllers in static fields, and most other members forward
 * to those controllers or to the logic layers. StartFight hides the battle root and loads the
 * Fight scene. EndFight reactivates it and uses the two armies' status to decide whether the
 * battle ends, a successor king is chosen or play goes on. ShowStrategyEffect and
 * ShowStrategyDelayEffect store their state in shared static fields, which the matching finalize
 * method reads when the spawned effect's callback fires, so a second call before the effect ends
 * overwrites the pending state.
 */
using System;
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

internal static class BattleInstance
{
    private static Transform _battle;
    private static Transform _battleAnnounce;
    private static Transform _battleField;
    private static Transform _battleCommand;
    private static Transform _battleEvent;
    private static Transform _battleMessage;
    private static Transform _battleStrategy;
    private static Transform _equipmentSelect;
    private static Transform _battleResult;
    private static Transform _generalSelect;
    private static BattleController _battleController;

    private static BattleFieldController _battleFieldController;

    // ReSharper disable once InconsistentNaming
    private static BattleCommandController _battleCommandController;
    private static BattleMessageController _battleMessageController;
    private static BattleEventController _battleEventController;
    private static FleeCitySelectController _fleeCitySelectionController;
    private static EquipmentSelectController _equipmentSelectController;
    private static BattleResultController _battleResultController;
    private static GeneralSelectController _generalSelectController;

    /// <summary>
    /// Damage entries from the last successful success roll, kept until _finalizeStrategy reads
    /// them in the effect callback.
    /// </summary>
    private static BattleStrategyDamage[] _strategyDamages;
    private static bool _strategySuccess;
    private static BattleStrategy _currentStrategy;
    /// <summary>
    /// Shared by both stratagem paths: it holds the caster for ShowStrategyEffect but the victim
    /// for ShowStrategyDelayEffect.
    /// </summary>
    private static BattleArmy _currentStrategyArmy;
    private static Action _currentStrategyCallback;
    private static BattleDelayStrategy _delayStrategyDamage;
    private static Action _delayStrategyCallback;

    public static Transform BattleField { get { return _battleField; } }

    /// <summary>
    /// Child paths are fixed names under BattleRoot/Battle. If a child is missing,
    /// Transform.FindChild returns null, so the GetComponent calls below throw, or the first later
    /// use does.
    /// </summary>
    public static void InitInstance()
    {
        _battle = GameObject.Find("BattleRoot/Battle").transform;
        _battleAnnounce = _battle.FindChild("BattleAnnounce");
        _battleField = _battle.FindChild("Map/Viewport/BattleField");
        _battleCommand = _battle.FindChild("BattleCommand");
        _battleEvent = _battle.FindChild("BattleEventResult");
        _battleMessage = _battle.FindChild("BattleMessage");
        _battleStrategy = _battle.FindChild("BattleStrategy");
        _equipmentSelect = _battle.FindChild("EquipmentSelect");
        _battleResult = _battle.FindChild("BattleResult");
        _generalSelect = _battle.FindChild("GeneralSelect");

        _battleController = _battle.GetComponent<BattleController>();
        _battleFieldController = _battleField.GetComponent<BattleFieldController>();
        _battleCommandController = _battleCommand.GetComponent<BattleCommandController>();
        _battleEventController = _battleEvent.GetComponent<BattleEventController>();
        _battleMessageController = _battleMessage.GetComponent<BattleMessageController>();
        _fleeCitySelectionController = _battle.transform.FindChild("FleeCitySelect").GetComponent<FleeCitySelectController>();
        _equipmentSelectController = _equipmentSelect.GetComponent<EquipmentSelectController>();
        _battleResultController = _battleResult.GetComponent<BattleResultController>();
        _generalSelectController = _generalSelect.GetComponent<GeneralSelectController>();
    }

    public static void ShowAnnounce()
    {
        _battleAnnounce.gameObject.SetActive(true);
    }

    public static void PlayMusic(bool play)
    {
        _battleController.MusicPlay = play;
    }

    /// <summary>
    /// The battle root is only deactivated, not unloaded, so EndFight can reactivate the same
    /// objects and their state when the Fight scene returns.
    /// </summary>
    public static void StartFight(BattleArmy attacker, BattleArmy defender)
    {
        PlayMusic(false);
        _battle.gameObject.SetActive(false);
        // The fight scene takes its two armies from FightLogic.CurrentFight.
        FightLogic.CurrentFight = new Fight(attacker, defender);
        // Any delayed stratagem on the defender's tile is removed before the fight starts.
        BattleStrategyLogic.RemoveDelayStrategy(defender.Location);
        SceneHelper.ToScene("Fight", false);
    }

    public static void EndFight()
    {
        _battle.gameObject.SetActive(true);
        PlayMusic(true);
        // The current army is the one that started the fight, so mine and other are picked by
        // side. For example, if an AI army attacked, current is that AI army, mine is its
        // TargetArmy and other is current.
        var current = BattleLogic.GetCurrentBattleArmy();
        var side = BattleLogic.CurrentBattle.PlayerSide;
        var mine = current.Corps.Side == side
            ? current
            : current.TargetArmy;
        var other = current.Corps.Side == side
            ? current.TargetArmy
            : current;
        // The player's leader is checked first, so if both leaders fall in one fight, the
        // player-defeat branch wins.
        if (mine.IsLeader
            && (mine.Status == ArmyStatus.Captured || mine.Status == ArmyStatus.Dead))
        {
            _battleCommandController.HideAllCommands();
            _battleMessageController.ShowOnlyMessage(string.Format("我方主将{0}被击败了,战役结束!", mine.General.Name.FormatDanger()));
            if (mine.General.IsKing)
            {
                _battleMessageController.ShowOnlyMessage("我已被击败,请选择继任者继续我的梦想!");
                // Generals of this corps who are captured or dead are removed from the kingdom's
                // list, so only generals still free can succeed.
                var generals = mine.Corps.AllArmies
                    .Where(a => a.Status == ArmyStatus.Captured || a.Status == ArmyStatus.Dead)
                    .Select(a => a.General);
                var validGenerals = mine.General.GetKingdom().GetGenerals().Except(generals).ToArray();
                // The choice goes to alterKingAfterKingFailForPlayer, which also makes the player
                // corps flee.
                _generalSelectController.ShowForSelect(validGenerals, alterKingAfterKingFailForPlayer, GeneralSelectMode.Single);
            }
            else
            {
                mine.Corps.Flee();
            }
        }
        else if (other.IsLeader
                 && (other.Status == ArmyStatus.Captured || other.Status == ArmyStatus.Dead))
        {
            _battleCommandController.HideAllCommands();
            _battleMessageController.ShowOnlyMessage(string.Format("敌方主将{0}被击败了,战役结束!", other.General.Name.FormatSuccess()));
            other.Corps.Flee();
        }
        else
        {
            // Only when neither leader fell is the fight charged two action points and the battle
            // continued.
            BattleLogic.SpendActionPoint(2);
            // Each status is checked on its own, so both the enemy loss and the player's loss can
            // be reported after the same fight.
            if (other.Status == ArmyStatus.Captured)
            {
                _battleMessageController.ShowGeneralMessage(mine, string.Format("生擒对方武将{0}", other.General.Name.FormatSuccess()));
            }
            if (other.Status == ArmyStatus.Dead)
            {
                _battleMessageController.ShowGeneralMessage(mine, string.Format("对方武将{0}已经被击杀!", other.General.Name.FormatSuccess()));
            }
            if (mine.Status == ArmyStatus.Captured)
            {
                _battleMessageController.ShowGeneralMessage(mine, string.Format("我方武将{0}被对方生擒", mine.General.Name.FormatDanger()));
                // Moves the camera and selection to the player's leader, because the player's army
                // can no longer be selected (SelectBattleArmy ignores armies that are not Active).
                MoveToMyLeader();
            }
            if (mine.Status == ArmyStatus.Dead)
            {
                _battleMessageController.ShowGeneralMessage(mine, string.Format("我方武将{0}已经阵亡!", mine.General.Name.FormatDanger()));
                MoveToMyLeader();
            }
            // check if still ai turn
            if (BattleLogic.GetCurrentSide() == BattleLogic.CurrentBattle.AISide)
            {
                _battleController.NextAIBattleArmy();
            }
        }
    }

    public static void ShowEventResult(BattleEvent eve, string message, Action callback)
    {
        _battleEventController.Show(eve, message, callback);
    }

    public static void CenterBattleField(Point position, bool forceCenter = true)
    {
        _battleFieldController.CenterPosition(position, forceCenter);
    }

    /// <summary>
    /// Clicks are ignored while an army is moving or when the army is not Active.
    /// </summary>
    public static void SelectBattleArmy(BattleArmy battleArmy)
    {
        if (_battleFieldController.IsArmyMoving || battleArmy.Status != ArmyStatus.Active)
        {
            return;
        }

        // Player armies get commands based on the stage: deployment commands during Deployment, or
        // the general's commands during attack and defence turns. Any other stage shows nothing.
        if (battleArmy.Corps.Side == BattleLogic.CurrentBattle.PlayerSide)
        {
            switch (BattleLogic.CurrentBattle.CurrentStage)
            {
                case BattleStage.Deployment:
                    _battleCommandController.ShowForDeployment(battleArmy);
                    break;
                case BattleStage.AttackTurn:
                case BattleStage.DefenceTurn:
                    _battleFieldController.ClearSelectTileButtons();
                    _battleCommandController.HideAllCommands();
                    var delayStrategy = BattleStrategyLogic.GetDelayStrategy(battleArmy);
                    // A delayed stratagem with Stop set blocks the command menu, and only a
                    // message is shown.
                    if (delayStrategy != null && delayStrategy.Stop)
                    {
                        ShowArmyMessage(battleArmy, string.Format("{0}无法行动", battleArmy.General.Name.FormatDanger()));
                    }
                    else
                    {
                        _battleCommandController.ShowForGeneral(battleArmy);
                    }
                    break;
            }
        }
        else
        {
            _battleMessageController.ShowGeneralMessage(battleArmy, string.Format("{0}行动中", battleArmy.General.Name.FormatWarning()));
            _battleCommandController.HideAllCommands();
        }
        // Reached for enemy armies and for blocked player armies too, so BattleLogic records the
        // selection in every case that passed the guard.
        BattleLogic.SelectBattleArmy(battleArmy);
    }

    public static void MoveToMyLeader()
    {
        ShowArmy(BattleLogic.CurrentBattle.PlayerCorps.Leader);
    }

    public static void MoveToAILeader()
    {
        ShowArmy(BattleLogic.CurrentBattle.AICorps.Leader);
    }

    public static void MoveToCurrentArmy()
    {
        var current = BattleLogic.GetCurrentBattleArmy();
        ShowArmy(current);
    }

    /// <summary>
    /// Unlike MoveToCurrentArmy, this passes forceCenter false to the field controller.
    /// </summary>
    public static void ShowCurrentArmy()
    {
        var current = BattleLogic.GetCurrentBattleArmy();
        ShowArmy(current, false);
    }

    /// <summary>
    /// Centring still happens when SelectBattleArmy returns early for a moving or inactive army.
    /// </summary>
    public static void ShowArmy(BattleArmy army, bool forceCenter = true)
    {
        SelectBattleArmy(army);
        _battleFieldController.CenterPosition(army.Location, forceCenter);
    }

    /// <summary>
    /// Checks the corps' action points against the stratagem cost first. Otherwise it finds enemies
    /// within StrategyCastRange that the stratagem can hit, puts select buttons on every other
    /// point in range and marks those enemies. For example, 9 points in range with 2 usable enemies
    /// gives 7 tile buttons and 2 marked armies.
    /// </summary>
    public static void ShowStrategyRangeSelection()
    {
        var current = BattleLogic.GetCurrentBattleArmy();
        var strategy = BattleStrategyLogic.CurrentStrategy;
        var cost = CoreMethod.Battle_GetStrategyCost(strategy);
        if (current.Corps.ActionPoint < cost)
        {
            ShowOnlyMessage(GameUI.FormatWarning("行动力不足以释放该计策!"));
        }
        else
        {
            // A lazy query, run again by the Contains for each point, by Count() and by the
            // foreach loop.
            var validEnemies = BattleFieldLogic.GetDistanceEnemyArmies(current, current.StrategyCastRange)
                .Where(e => BattleStrategyLogic.CheckStrategyUsable(current, e, strategy));
            var enemyPoints = validEnemies.Select(e => e.Location);
            var points = BattleFieldLogic.GetRangePoints(current.Location, current.StrategyCastRange);
            var valid = points.Where(p => !enemyPoints.Contains(p)).ToArray();
            _battleFieldController.PlaceSelectTileButtons(valid);
            // Tile buttons are placed even when no enemy qualifies. Only the message changes.
            if (validEnemies.Count() == 0)
            {
                ShowOnlyMessage(GameUI.FormatWarning("不存在可以使用该计策的目标!"));
            }
            else
            {
                foreach (var enemy in validEnemies)
                {
                    enemy.Marked = true;
                }
                ShowOnlyMessage(string.Format("请选择释放{0}的目标?", strategy.GetDescription().FormatWarning()));
            }
        }
    }

    public static void ShowPath()
    {
        var current = BattleLogic.GetCurrentBattleArmy();
        _battleFieldController.ShowPathForCurrentArmy(current);
    }

    public static void StartMove(PathSpot startSpot = null, Action callback = null)
    {
        _battleFieldController.StartMoveArmy(startSpot, callback);
    }

    public static void ShowArmyMessage(BattleArmy army, string message = "")
    {
        _battleMessageController.ShowGeneralMessage(army, message);
    }

    public static void ShowOnlyMessage(string message = "", Action callback = null, float delay = 0f)
    {
        _battleMessageController.ShowOnlyMessage(message, callback, delay);
    }

    public static void ShowFleeCitySelect(BattleArmy army, Action<City> callback)
    {
        _fleeCitySelectionController.Show(army, callback);
    }

    public static void HideFleeCitySelect()
    {
        _fleeCitySelectionController.Hide();
    }

    public static void ToggleBattleStrategy(bool show)
    {
        if (show)
        {
            _battleStrategy.GetComponent<BattleStrategyController>().Show();
        }
        else
        {
            _battleStrategy.GetComponent<BattleStrategyController>().Hide();
        }
    }

    /// <summary>
    /// The callback is set before Show, so it is already there when the player picks an item.
    /// </summary>
    public static void ShowEquipmentSelect(General general, Action<short> selectEquipment)
    {
        _equipmentSelectController.SelectEquipment = selectEquipment;
        _equipmentSelectController.Show(EquipmentGainMethod.BattleField, EquipmentType.All,
                                        BattleLogic.CurrentBattle.TargetCity, general);
    }

    public static void HideEquipmentSelect()
    {
        _equipmentSelectController.Hide();
    }

    public static void ShowCommandConfirm(BattleArmy targetArmy = null)
    {
        var current = BattleLogic.GetCurrentBattleArmy();
        _battleCommandController.ShowConfirm(current, targetArmy);
    }

    public static void ShowCommandBack(string message)
    {
        _battleCommandController.ShowBackOnly(message);
    }

    public static void HideAllCommands()
    {
        _battleCommandController.HideAllCommands();
    }

    public static void ShowResult()
    {
        _battleResultController.Show();
    }

    public static void ShowGeneralSelect(General[] generals, Action<General[]> selectGenerals)
    {
        _generalSelectController.ShowForSelect(generals, selectGenerals, GeneralSelectMode.Single);
    }

    /// <summary>
    /// Only the first successor is used. An empty selection skips the change of king, but the
    /// player corps still flees.
    /// </summary>
    private static void alterKingAfterKingFailForPlayer(General[] successors)
    {
        if (successors.Length > 0)
        {
            // The player's kingdom is the source kingdom when the player attacks, and the target
            // kingdom otherwise.
            var kingdom = BattleLogic.CurrentBattle.PlayerSide == BattleSide.Attack
                ? BattleLogic.CurrentBattle.SourceKingdom
                : BattleLogic.CurrentBattle.TargetKingdom;

            KingdomLogic.AlterKing(kingdom, successors[0]);
        }
        BattleLogic.CurrentBattle.PlayerCorps.Flee();
    }

    /// <summary>
    /// Rolls success against the caster's TargetArmy. On success it spawns one effect per damage
    /// entry, at the receiver's tile, from a prefab path built from the stratagem's integer value.
    /// On failure it spawns a single defence effect at the target. Either way the view is centred
    /// on the midpoint between caster and target.
    /// </summary>
    public static void ShowStrategyEffect(BattleArmy caster, BattleStrategy strategy, Action callback)
    {
        _currentStrategyArmy = caster;
        _currentStrategy = strategy;
        _currentStrategyCallback = callback;

        _strategySuccess = BattleStrategyLogic.CheckStrategySuccess(_currentStrategyArmy,
                                                                     _currentStrategyArmy.TargetArmy, strategy);
        if (_strategySuccess)
        {
            _strategyDamages = BattleStrategyLogic.CalculateStrategyDamage(_currentStrategyArmy,
                                                                            _currentStrategyArmy.TargetArmy, strategy);
            foreach (var d in _strategyDamages)
            {
                var position = BattleFieldLogic.GetBattleFieldPosition(d.Receiver.Location);
                var effect = AlleriaUnity.Instantiate<GameObject>("Battle/Strategy/Effect" + (int)strategy, _battleField,
                                                  position, true);
                // Only the main target's effect gets the callback, so _finalizeStrategy runs once
                // however many receivers there are.
                if (d.IsMainTarget)
                {
                    var effectController = effect.GetComponent<EffectController>();
                    effectController.CallBack = _finalizeStrategy;
                }
            }
        }
        else
        {
            var position = BattleFieldLogic.GetBattleFieldPosition(_currentStrategyArmy.TargetArmy.Location);
            var effect = AlleriaUnity.Instantiate<GameObject>("Battle/Strategy/EffectDefence", _battleField,
                                              position, true);
            var effectController = effect.GetComponent<EffectController>();
            effectController.CallBack = _finalizeStrategy;
        }
        CenterBattleField(Point.Center(caster.Location, caster.TargetArmy.Location));
    }

    /// <summary>
    /// Runs from the effect callback. On success BattleStrategyLogic.FinalizeStrategy applies the
    /// damages before the message is built, so the remaining values shown are after the damage. On
    /// failure the stratagem cost is charged here.
    /// </summary>
    private static void _finalizeStrategy()
    {
        if (_strategySuccess)
        {
            BattleStrategyLogic.FinalizeStrategy(_currentStrategyArmy, _strategyDamages, _currentStrategy);
            // The main receiver is named, and the count that follows is the full entry count
            // including the main target. With 3 entries the text names the main general plus a
            // count of 3.
            var mainDamage = _strategyDamages.Where(s => s.IsMainTarget).First();
            var mainArmy = mainDamage.Receiver;
            var message = GameUI.FormatWarning(mainArmy.General.Name);
            if (_strategyDamages.Length > 1)
            {
                message += string.Format("等{0}名武将", _strategyDamages.Length);
            }
            // Summed over all receivers after FinalizeStrategy. For example, losses of 100 and 50
            // with 400 and 250 left give 150 reduced and 650 remaining.
            var reducedArmy = _strategyDamages.Sum(d => d.ArmyReduce);
            var remainingArmy = _strategyDamages.Sum(d => d.Receiver.General.Army);
            // A line is added only for what the stratagem took.
            if (reducedArmy > 0)
            {
                // For Ambush the reduced soldiers are reported as troops placed in ambush, not as
                // losses.
                if (_currentStrategy == BattleStrategy.Ambush)
                {
                    message += string.Format("在此地埋伏下{0}名士兵.", reducedArmy.FormatSuccess());
                }
                else
                {
                    message += string.Format("士兵阵亡{0}名,还剩{1}名.", reducedArmy.FormatDanger(), remainingArmy.FormatWarning());
                }
            }
            // Stamina and food losses are summed over all receivers, but the remaining values come
            // from the main target's general and corps only.
            var reducedStamina = _strategyDamages.Sum(d => d.StaminaReduce);
            if (reducedStamina > 0)
            {
                message += string.Format("体力减少{0},还剩{1}.", reducedStamina.FormatDanger(), mainArmy.General.CurrentStamina.FormatWarning());
            }
            var reducedFood = _strategyDamages.Sum(d => d.FoodReduce);
            if (reducedFood > 0)
            {
                message += string.Format("粮草损失{0},还剩{1}.", reducedFood.FormatDanger(), mainArmy.Corps.Food.FormatWarning());
            }
            // Betrayal takes precedence, so at most one of the betrayal and confusion lines is
            // added.
            if (_strategyDamages.Count(d => d.Betray) > 0)
            {
                message += "加入对方阵营.";
            }
            else if (_strategyDamages.Count(d => d.StopTurn > 0) > 0)
            {
                message += "陷入混乱,无法行动.";
            }
            // The stored callback is passed on with a delay of 1.5, and the failure branch below
            // uses 1.
            ShowOnlyMessage(string.Format("{0}成功,{1}", _currentStrategy.GetDescription().FormatSuccess(), message), _currentStrategyCallback, 1.5f);
        }
        else
        {
            BattleLogic.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(_currentStrategy));
            var message = string.Format("{0}被{1}识破了,计策失败.", _currentStrategy.GetDescription().FormatDanger(), _currentStrategyArmy.TargetArmy.General.Name.FormatWarning());
            ShowOnlyMessage(message, _currentStrategyCallback, 1f);
        }
    }

    /// <summary>
    /// Calculation happens first, then the victim and damage are stored for _finalizeDelayStrategy.
    /// The effect plays at the stratagem's location rather than the army's, and the view is centred
    /// there without forcing.
    /// </summary>
    public static void ShowStrategyDelayEffect(BattleArmy target, BattleDelayStrategy delayDamage, Action delayCallBack = null)
    {
        _currentStrategyArmy = target;
        BattleStrategyLogic.CalculateDelayStrategy(delayDamage, _currentStrategyArmy);
        _delayStrategyDamage = delayDamage;
        _delayStrategyCallback = delayCallBack;

        var position = BattleFieldLogic.GetBattleFieldPosition(delayDamage.Location);
        var effect = AlleriaUnity.Instantiate<GameObject>("Battle/Strategy/Effect" + (int)delayDamage.Strategy, _battleField,
                                          position, true);
        var effectController = effect.GetComponent<EffectController>();
        effectController.CallBack = _finalizeDelayStrategy;
        CenterBattleField(delayDamage.Location, false);
    }

    /// <summary>
    /// Applies the stored delayed damage to the stored army, then reports the losses and, when Stop
    /// is set, that the army cannot act.
    /// </summary>
    private static void _finalizeDelayStrategy()
    {
        BattleStrategyLogic.FinalizeDelayStrategy(_delayStrategyDamage, _currentStrategyArmy);
        var message = GameUI.FormatWarning(_currentStrategyArmy.General.Name);
        message += string.Format("中了{0},", _delayStrategyDamage.Strategy.GetDescription().FormatDanger());
        if (_delayStrategyDamage.Damage > 0)
        {
            message += string.Format("士兵阵亡{0}名.", _delayStrategyDamage.Damage.FormatDanger());
        }
        if (_delayStrategyDamage.Stop)
        {
            message += "陷入混乱,无法行动.";
        }
        ShowOnlyMessage(message, _delayStrategyCallback, 1.5f);
    }
}
