/*
 * Drives the battle command bar for the current army. It shows a set of buttons and stores the
 * chosen command in BattleLogic.CurrentCommand, then walks the player through choose, confirm and
 * finalize steps. Each perform handler either opens a picker (flee city, equipment, strategy, move
 * path or attack target) with only a back button, or goes straight to ShowConfirm. The confirm
 * button runs _confirm; for Flee, Attack, Shop, Hospital and School that shows an event result
 * whose callback is _finalizeCommand, where the effect is applied. The picked city, the picked
 * equipment and the acting army are held in fields shared across these steps, so they must be set
 * before confirm runs.
 */
using Game;
using Game.AI;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 战斗命令控件
/// </summary>
public class BattleCommandController : MonoBehaviour {

    /// <summary>
    /// Every button field is filled in Awake by exact child name, so renaming a child in the scene
    /// makes the listener wiring there throw a null reference.
    /// </summary>
    private Transform _btnMove;
    private Transform _btnAttack;
    private Transform _btnStrategy;
    private Transform _btnWait;
    private Transform _btnFlee;
    private Transform _btnDeployment;
    private Transform _btnConfirm;
    private Transform _btnBack;
    private Transform _btnShop;
    private Transform _btnHospital;
    private Transform _btnSchool;
    private Transform _setting;

    /// <summary>
    /// Set in _selectFleeCity and read later by ShowConfirm, _confirm and _finalizeCommand, all for
    /// the Flee command.
    /// </summary>
    private City _fleeCity;
    /// <summary>
    /// Set by selectEquipment from the id the equipment picker returns; both the Shop confirmation
    /// and the purchase read it.
    /// </summary>
    private Equipment _equipment;
    /// <summary>
    /// Captured at the start of _confirm, so _finalizeCommand, which runs later as an event
    /// callback, acts on the same army.
    /// </summary>
    private BattleArmy _currentArmy;

    private void Awake() {

        _btnMove = transform.FindChild("btnMove");
        _btnAttack = transform.FindChild("btnAttack");
        _btnStrategy = transform.FindChild("btnStrategy");
        _btnWait = transform.FindChild("btnWait");
        _btnFlee = transform.FindChild("btnFlee");
        _btnDeployment = transform.FindChild("btnDeployment");
        _btnConfirm = transform.FindChild("btnConfirm");
        _btnBack = transform.FindChild("btnBack");
        _btnShop = transform.FindChild("btnShop");
        _btnHospital = transform.FindChild("btnHospital");
        _btnSchool = transform.FindChild("btnSchool");
        _setting = transform.FindChild("Setting");

        _btnMove.GetComponent<Button>().onClick.AddListener(_performMoveCommand);
        _btnAttack.GetComponent<Button>().onClick.AddListener(_performAttackCommand);
        _btnStrategy.GetComponent<Button>().onClick.AddListener(_performStrategyCommand);
        _btnWait.GetComponent<Button>().onClick.AddListener(_performWaitCommand);
        _btnFlee.GetComponent<Button>().onClick.AddListener(_performFleeCommand);
        _btnDeployment.GetComponent<Button>().onClick.AddListener(_finishDeployment);

        // Confirm and back are shared by every command; their handlers branch on
        // BattleLogic.CurrentCommand rather than on which button led there.
        _btnConfirm.GetComponent<Button>().onClick.AddListener(_confirm);
        _btnBack.GetComponent<Button>().onClick.AddListener(_back);
        _btnShop.GetComponent<Button>().onClick.AddListener(_performShopCommand);
        _btnHospital.GetComponent<Button>().onClick.AddListener(_performHospitalCommand);
        _btnSchool.GetComponent<Button>().onClick.AddListener(_performSchoolCommand);

        _setting.GetComponent<Button>().onClick.AddListener(_showSetting);

    }

    /// <summary>
    /// 显示重新布阵按钮
    /// </summary>
    internal void ShowForDeployment(BattleArmy army) {
        // Clearing first also closes any open picker, so only the deployment button is left.
        HideAllCommands();
        _btnDeployment.gameObject.SetActive(true);
        // 显示布阵提示
        BattleInstance.ShowArmyMessage(army, "请重新部署我的位置");
    }

    /// <summary>
    /// Shows the full command set for an army's action; shop, hospital and school appear only on
    /// matching terrain, so an army on a School tile sees the school button and not the other two.
    /// </summary>
    internal void ShowForGeneral(BattleArmy army) {
        // 查看当前的地形
        var terrain = BattleFieldLogic.GetTerrainByPoint(
            BattleLogic.CurrentBattle.BattleField, army.Location);
        HideAllCommands();
        // 显示所有命令
        _btnMove.gameObject.SetActive(true);
        _btnAttack.gameObject.SetActive(true);
        _btnStrategy.gameObject.SetActive(true);
        _btnWait.gameObject.SetActive(true);
        _btnFlee.gameObject.SetActive(true);
        _btnShop.gameObject.SetActive(terrain == TerrainType.Weapon);
        _btnHospital.gameObject.SetActive(terrain == TerrainType.Hopital);
        _btnSchool.gameObject.SetActive(terrain == TerrainType.School);

        BattleInstance.ShowArmyMessage(army, "大人,请下达本回合命令");
    }

    /// <summary>
    /// 显示二次命令
    /// </summary>
    internal void ShowConfirm(BattleArmy currentArmy, BattleArmy targetArmy = null) {
        // 设置当前目标
        currentArmy.TargetArmy = targetArmy;
        // Setting the target before anything else means commands called without one (Wait, Flee,
        // Move, Shop, School, Hospital) clear a target left from an earlier choice, since
        // targetArmy defaults to null.
        HideAllCommands();
        _btnConfirm.gameObject.SetActive(true);
        _btnBack.gameObject.SetActive(true);
        // With confirm visible, back is moved to x = -73 so the two sit side by side; ShowBackOnly
        // moves it to x = -142 instead, and both keep the current y.
        _btnBack.localPosition = new Vector3(-73, _btnBack.localPosition.y);
        string message = "";
        // The message depends on the command a perform handler stored earlier; a command with no
        // case leaves the message empty.
        switch (BattleLogic.CurrentCommand) {
            case BattleCommand.Wait:
                message = "是否全军待命,静观对方如何行动?";
                break;
            case BattleCommand.Flee:
                // _fleeCity must already be set by _selectFleeCity, because the flee confirm is
                // only reached through that callback.
                message = string.Format("是否确认{0}向{1}撤退?",
                    GameUI.FormatSuccess(currentArmy.IsLeader ? "全军" : currentArmy.General.Name),
                    GameUI.FormatWarning(_fleeCity.Name));
                break;
            case BattleCommand.Move:
                message = "是否确认移动到这里?";
                break;
            case BattleCommand.Strategy:
                // targetArmy must be non-null for Strategy and Attack, because both messages read
                // its general's name.
                var strategyName = BattleStrategyLogic.CurrentStrategy.GetDescription();
                message = string.Format("是否确认对{0}释放{1}?",
                    GameUI.FormatWarning(targetArmy.General.Name), GameUI.FormatDanger(strategyName));
                break;
            case BattleCommand.Attack:
                message = string.Format("是否确认对{0}发起进攻?", GameUI.FormatDanger(targetArmy.General.Name));
                break;
            case BattleCommand.Shop:
                // The general's current armor or weapon is fetched according to which slot the
                // selected equipment fills.
                var currentEquipment = _equipment.isArmor
                    ? currentArmy.General.GetArmor()
                    : currentArmy.General.GetWeapon();
                message = string.Format("是否确认购买装备{0}?",
                    GameUI.FormatSuccess(_equipment.Name), GameUI.FormatWarning(currentEquipment.Name));
                break;
            case BattleCommand.School:
                message = string.Format("是否让{0}在这里寻求名师的指点?",
                    GameUI.FormatSuccess(currentArmy.General.Name));
                break;
            case BattleCommand.Hospital:
                message = string.Format("是否让{0}在这里接受全面治疗?",
                    GameUI.FormatSuccess(currentArmy.General.Name));
                break;
        }
        BattleInstance.ShowOnlyMessage(message);
    }

    /// <summary>
    /// Used while a picker is open: only back remains, and _back reselects the current army.
    /// </summary>
    internal void ShowBackOnly(string message) {
        HideAllCommands();
        _btnBack.gameObject.SetActive(true);
        _btnBack.localPosition = new Vector3(-142, _btnBack.localPosition.y);
        BattleInstance.ShowOnlyMessage(message);
    }

    /// <summary>
    /// 隐藏所有命令
    /// </summary>
    internal void HideAllCommands() {
        // Closing the flee-city, equipment and strategy pickers here means every Show method
        // starts from a clean panel; the Setting button is never hidden.
        BattleInstance.HideFleeCitySelect();
        BattleInstance.HideEquipmentSelect();
        BattleInstance.ToggleBattleStrategy(false);
        _btnMove.gameObject.SetActive(false);
        _btnAttack.gameObject.SetActive(false);
        _btnStrategy.gameObject.SetActive(false);
        _btnWait.gameObject.SetActive(false);
        _btnFlee.gameObject.SetActive(false);
        _btnDeployment.gameObject.SetActive(false);
        _btnConfirm.gameObject.SetActive(false);
        _btnBack.gameObject.SetActive(false);
        _btnShop.gameObject.SetActive(false);
        _btnHospital.gameObject.SetActive(false);
        _btnSchool.gameObject.SetActive(false);
    }


    #region 各命令的实现


    /// <summary>
    /// 执行待命命令
    /// </summary>
    private void _performWaitCommand() {
        // Wait needs no target or picker, so it goes straight to confirmation.
        BattleLogic.CurrentCommand = BattleCommand.Wait;
        ShowConfirm(BattleLogic.GetCurrentBattleArmy());
    }

    /// <summary>
    /// 执行撤退命令
    /// </summary>
    private void _performFleeCommand() {
        BattleLogic.CurrentCommand = BattleCommand.Flee;
        // 显示选择撤逃城市
        ShowBackOnly("请选择撤退的城市?");
        // Opened after ShowBackOnly, because ShowBackOnly calls HideAllCommands, which would close
        // this picker again; _selectFleeCity receives either a city or null.
        BattleInstance.ShowFleeCitySelect(
            BattleLogic.GetCurrentBattleArmy(), _selectFleeCity);
    }

    /// <summary>
    /// 执行移动命令
    /// </summary>
    private void _performMoveCommand() {
        // The command is stored before the path is shown, so a later ShowConfirm builds the move
        // message.
        BattleLogic.CurrentCommand = BattleCommand.Move;
        ShowBackOnly("请选择移动的目标地?");
        BattleInstance.ShowPath();
    }
    /// <summary>
    /// 执行攻击命令
    /// </summary>
    private void _performAttackCommand() {
        BattleLogic.CurrentCommand = BattleCommand.Attack;
        var currentArmy = BattleLogic.GetCurrentBattleArmy();
        // Attacking needs at least 2 action points, so an army with 1 gets only a warning and the
        // command buttons stay as they were.
        if (currentArmy.Corps.ActionPoint < 2) {
            BattleInstance.ShowOnlyMessage(GameUI.FormatWarning("没有足够的行动力进行攻击!"));
            return;
        }
        var enemies = BattleFieldLogic.GetAroundEnemyArmies(currentArmy);
        // 从周围的武将中寻找攻击的目标
        if (enemies.Length == 1) { // 敌人只有一个时
            // A single neighbouring enemy is taken as the target without asking.
            ShowConfirm(currentArmy, enemies[0]);
        } else if (enemies.Length > 1) {
            // 提示用户选择攻击的目标
            foreach (var army in enemies) {
                // With several neighbours each one is marked, and the player is asked to pick one.
                army.Marked = true;
            }
            ShowBackOnly("请选择攻击的目标?");
        } else {
            // With no neighbours only a warning is shown, and the command buttons stay visible.
            BattleInstance.ShowOnlyMessage(GameUI.FormatWarning("周围没有敌人可以攻击!"));
        }
        
    }


    /// <summary>
    /// 执行计策命令
    /// </summary>
    private void _performStrategyCommand() {
        BattleLogic.CurrentCommand = BattleCommand.Strategy;
        ShowBackOnly("请选择施放计策?");
        // Opened after ShowBackOnly for the same reason as the flee picker: its HideAllCommands
        // closes the strategy panel.
        BattleInstance.ToggleBattleStrategy(true);
    }

    /// <summary>
    /// 执行商店命令
    /// </summary>
    private void _performShopCommand() {
        BattleLogic.CurrentCommand = BattleCommand.Shop;
        ShowBackOnly("请选择需要购买的装备?");
        var currentArmy = BattleLogic.GetCurrentBattleArmy();
        // The picker reports the chosen equipment id to selectEquipment.
        BattleInstance.ShowEquipmentSelect(currentArmy.General, selectEquipment);
    }


    /// <summary>
    /// 执行书院命令
    /// </summary>
    private void _performSchoolCommand() {
        BattleLogic.CurrentCommand = BattleCommand.School;
        // No picker is needed; whether intelligence qualifies is checked only after confirmation,
        // in _confirm.
        ShowConfirm(BattleLogic.GetCurrentBattleArmy());
    }


    /// <summary>
    /// 执行医院命令
    /// </summary>
    private void _performHospitalCommand() {
        BattleLogic.CurrentCommand = BattleCommand.Hospital;
        // Whether the general is wounded is checked only after confirmation, in _confirm.
        ShowConfirm(BattleLogic.GetCurrentBattleArmy());
    }

    #endregion

    /// <summary>
    /// 确认
    /// </summary>
    private void _confirm() {
        // Hiding first removes confirm and back, so the same command cannot be confirmed twice
        // while its event result is showing.
        HideAllCommands();
        _currentArmy = BattleLogic.GetCurrentBattleArmy();
        string message = "";
        switch (BattleLogic.CurrentCommand) {
            case BattleCommand.Wait:
                // Wait has no event to show, so it finalizes at once.
                _finalizeCommand();
                break;
            case BattleCommand.Flee:
                message = string.Format("<color=red>{0}</color>向<color=orange>{1}</color>撤退了",
                    _currentArmy.IsLeader ? "全军" : _currentArmy.General.Name, _fleeCity.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyFlee, message, _finalizeCommand);
                break;
            case BattleCommand.Move:
                // Move and Strategy hand control to BattleInstance with their own callbacks and
                // never reach _finalizeCommand.
                BattleInstance.StartMove(null, BattleInstance.MoveToCurrentArmy);
                break;
            case BattleCommand.Attack:
                message = string.Format("<color=lime>{0}</color>向<color=orange>{1}</color>发起了进攻",
                    _currentArmy.General.Name, _currentArmy.TargetArmy.General.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyAttack, message, _finalizeCommand);
                break;
            case BattleCommand.Strategy:
                // 显示效果
                BattleInstance.ShowStrategyEffect(_currentArmy,
                    BattleStrategyLogic.CurrentStrategy, BattleInstance.ShowCurrentArmy);
                break;
            case BattleCommand.Shop:
                // Gold is checked before the event, so with 100 gold and a price of 120 only a
                // warning appears; _finalizeCommand checks again before deducting.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice) {
                    message = string.Format("<color=lime>{0}</color>获得了<color=orange>{1}</color>",
                        _currentArmy.General.Name, _equipment.Name);
                    BattleInstance.ShowEventResult(BattleEvent.GetWeapon, message, _finalizeCommand);
                } else {
                    BattleInstance.ShowArmyMessage(_currentArmy, GameUI.FormatDanger("部队没有携带足够的金!"));
                }
                break;
            case BattleCommand.Hospital:
                // Only a general below full stamina is cured; at full stamina only a message is
                // shown.
                if (_currentArmy.General.CurrentStamina < _currentArmy.General.Stamina) {
                    message = string.Format("<color=lime>{0}</color>获得了全面治疗",
                        _currentArmy.General.Name);
                    BattleInstance.ShowEventResult(BattleEvent.Cure, message, _finalizeCommand);
                } else {
                    BattleInstance.ShowArmyMessage(_currentArmy, GameUI.FormatDanger("该武将并未受伤!"));
                }
                break;
            case BattleCommand.School:
                // Only intelligence from 60 to 69 qualifies: 70 or more is refused as having no
                // potential and below 60 as too poor, so 65 passes and 59 does not.
                if (_currentArmy.General.Intelligence >= 70) {
                    BattleInstance.ShowArmyMessage(_currentArmy,
                        GameUI.FormatDanger("名师认为该武将已经没有潜能了!"));
                } else if (_currentArmy.General.Intelligence < 60) {
                    BattleInstance.ShowArmyMessage(_currentArmy,
                        GameUI.FormatDanger("名师认为该武将资质太差!"));
                } else {
                    message = string.Format("<color=lime>{0}</color>获得了名师的指点",
                        _currentArmy.General.Name);
                    BattleInstance.ShowEventResult(BattleEvent.Study, message, _finalizeCommand);
                }
                break;
        }
    }

    /// <summary>
    /// 回退
    /// </summary>
    private void _back() {
        // Reselecting the current army through BattleInstance is how both back and the attack
        // finalization return the view to that army.
        var currentArmy = BattleLogic.GetCurrentBattleArmy();
        BattleInstance.SelectBattleArmy(currentArmy);
    }

    /// <summary>
    /// 完成部署
    /// </summary>
    private void _finishDeployment() {
        // Only the stage changes here; BattleController.FixedUpdate sees the new stage and starts
        // the attack turn.
        BattleLogic.CurrentBattle.CurrentStage = BattleStage.AttackTurn;
    }

    /// <summary>
    /// 选择撤退城市
    /// </summary>
    private void _selectFleeCity(City city) {
        // A null city only shows a no-retreat message; otherwise the city is stored before
        // ShowConfirm, whose Flee message reads it.
        if (city != null) {
            _fleeCity = city;
            ShowConfirm(BattleLogic.GetCurrentBattleArmy());
        } else {
            BattleInstance.ShowOnlyMessage(GameUI.FormatDanger("我们已经无路可退!"));
        }
    }

    /// <summary>
    /// 选中装备
    /// </summary>
    private void selectEquipment(short id) {
        // An id the lookup does not resolve leaves _equipment null and stops here, so the Shop
        // confirmation is only reached with a found item.
        _equipment = GameData.GetEquipmentById(id);
        if (_equipment != null) {
            ShowConfirm(BattleLogic.GetCurrentBattleArmy());
        }
    }

    /// <summary>
    /// 完成命令
    /// </summary>
    private void _finalizeCommand() {
        // 检查命令是否完成
        switch (BattleLogic.CurrentCommand) {
            // Wait ends the side's stage directly through BattleLogic.NextStage.
            case BattleCommand.Wait:
                BattleLogic.NextStage();
                break;
            case BattleCommand.Flee:
                // 撤退本回合都用完
                if (_currentArmy.IsLeader) {
                    // 撤退只有全军撤退了
                    _currentArmy.Corps.Flee(_fleeCity);
                    // 我军撤退,AI方获胜
                    BattleInstance.ShowOnlyMessage(GameUI.FormatDanger("我军全军撤退!"));
                    // A leader's flight ends the whole battle: the AI side wins, and Finalize
                    // makes BattleController end the battle on its next FixedUpdate.
                    BattleLogic.CurrentBattle.WinSide = BattleLogic.CurrentBattle.AISide;
                    BattleLogic.CurrentBattle.CurrentStage = BattleStage.Finalize;
                } else {
                    // 武将撤退,需要移动到驻扎地
                    // 离开该地点
                    _currentArmy.Flee(_fleeCity);
                    // A non-leader flees alone, and the view moves back to the player's leader.
                    BattleInstance.MoveToMyLeader();
                }
                break;
            case BattleCommand.Attack:
                // 打开检测画面
                _back();
                // _back first restores the current army's selection; the fight then uses the
                // target stored at confirmation.
                BattleInstance.StartFight(_currentArmy, _currentArmy.TargetArmy);
                break;
            case BattleCommand.Shop:
                // Gold is checked again before it is deducted, so 150 gold and a price of 120
                // leaves 30.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice) {
                    _currentArmy.Corps.Gold -= _equipment.PlayerPrice;
                    GeneralLogic.GainEquipment(_currentArmy.General, _equipment);
                    BattleInstance.ShowArmyMessage(_currentArmy, "获得装备" + GameUI.FormatSuccess(_equipment.Name + "!"));
                }
                break;
            case BattleCommand.Hospital:
                // Cure returns the amount of stamina restored, which is shown to the player.
                var restored = GeneralLogic.Cure(_currentArmy.General);
                BattleInstance.ShowArmyMessage(_currentArmy, "回复体力" + GameUI.FormatSuccess(restored) + "点!");
                break;
            case BattleCommand.School:
                // The new intelligence replaces the old value rather than adding to it, so a
                // general who passed the 60 to 69 check ends with whatever GameMath.Rand(77, 81)
                // returns.
                _currentArmy.General.Intelligence = GameMath.Rand(77, 81);
                BattleInstance.ShowArmyMessage(_currentArmy, "该武将的智力提升到" +
                    GameUI.FormatSuccess(_currentArmy.General.Intelligence) + "!");
                break;
        }
    }


    /// <summary>
    /// Bound in Awake to the Setting child, which HideAllCommands leaves visible.
    /// </summary>
    private void _showSetting() {
        GameUI.ShowSetting();
    }
}
