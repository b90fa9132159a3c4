/*
 * Runs the player's command flow for one selected city. It takes an order from the order panel,
 * builds a Command and walks it through the command's step sequence, showing the panel each step
 * needs and hiding the others. Child panels report picks back through callbacks (selectGenerals,
 * selectEquipment, _saveGamePlay); each stores the choice on the command and calls NextStep.
 * NextStep and BackStep move the command's step index and re-enter _showCommandStep, which
 * dispatches on the step; some steps advance by themselves by calling NextStep recursively. A
 * finished command hands control back to the main screen through PlayMyTurn.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DominationController : MonoBehaviour
{
    City _currentCity;
    /// <summary>
    /// The command being built. It is null while the player is still choosing an order, and
    /// BackStep and Update treat null as that order-menu state.
    /// </summary>
    Command _targetCommand;

    Transform _palMain;

    Transform _imgCityData;
    Transform _imgOrder;
    Transform _imgGeneralList;
    Transform _imgGeneralDetails;
    Transform _imgResourceSelect;
    Transform _imgKingdomSelect;
    Transform _imgEquipmentSelect;

    Main _main;
    ResultController _result;
    CityDataController _cityData;
    CitiesController _cities;
    OrderController _order;
    GeneralSelectController _generalList;
    GeneralDetailsController _generalDetails;
    ResourceSelectController _resourceSelect;
    KingdomSelectController _kingdomSelect;
    EquipmentSelectController _equipmentSelect;
    AttorneyController _attorney;

    public Command TargetCommand
    {
        get { return _targetCommand; }
        set { _targetCommand = value; }
    }

    /// <summary>
    /// Last step passed to _showCommandStep, kept apart from TargetCommand.CurrentStep.
    /// selectGenerals reads it through CurrentStep to decide which command field receives the
    /// picked generals.
    /// </summary>
    CommandStep _step;
    // The army leader was picked without asking, so going back passes over his step.
    bool _autoLeader;
    public CommandStep CurrentStep
    {
        get { return _step; }
        set { _step = value; }
    }

    // Use this for initialization
    public void Awake()
    {
        // The cities map controller is looked up under the parent panel, while the sub-panels are
        // named children of this object. Renaming a child breaks FindChild and the GetComponent
        // calls that use its result.
        _palMain = transform.parent;

        _imgCityData = transform.FindChild("imgCityData");
        _imgOrder = transform.FindChild("imgOrder");
        _imgGeneralList = transform.FindChild("imgGeneralSelect");
        _imgGeneralDetails = transform.FindChild("imgGeneralDetails");
        _imgResourceSelect = transform.FindChild("imgResourceSelect");
        _imgKingdomSelect = transform.FindChild("imgKingdomSelect");
        _imgEquipmentSelect = transform.FindChild("imgEquipmentSelect");

        _main = GetComponentInParent<Main>();
        _result = transform.parent.GetComponentInChildren<ResultController>();
        _cities = _palMain.GetComponentInChildren<CitiesController>();
        _cityData = _imgCityData.GetComponent<CityDataController>();
        _order = _imgOrder.GetComponent<OrderController>();
        _generalList = _imgGeneralList.GetComponent<GeneralSelectController>();
        _generalDetails = _imgGeneralDetails.GetComponent<GeneralDetailsController>();
        _resourceSelect = _imgResourceSelect.GetComponent<ResourceSelectController>();
        _kingdomSelect = _imgKingdomSelect.GetComponent<KingdomSelectController>();
        _equipmentSelect = _imgEquipmentSelect.GetComponent<EquipmentSelectController>();
        _attorney = transform.GetComponentInChildren<AttorneyController>();

        // Registers the equipment callback once; EquipmentSelectController invokes it with the id
        // of the clicked item.
        _equipmentSelect.SelectEquipment = selectEquipment;
    }

    void Start()
    {
        // Deactivates the whole panel tree at startup; _showCommandStep and ShowInfo reactivate
        // the root object when needed.
        _hide();
    }

    // Update is called once per frame
    void Update()
    {
        // The right mouse button acts as back. For a spy order it returns the player to picking a
        // city on the map instead of stepping back. On the Confirmation step a right-click does
        // nothing.
        if (Input.GetMouseButtonDown(1))
        {
            if(TargetCommand != null && TargetCommand.Order.Id == GameOrder.ORDER_SPY)
            {
                Hide();
                _cities.StartSelectForCommand(TargetCommand);
            }
            else if(TargetCommand == null || TargetCommand.CurrentStep != CommandStep.Confirmation)
                BackStep();
        }
    }

    /// <summary>
    /// Entry point when a city is chosen. It drops any half-built command and opens the order menu
    /// for that city.
    /// </summary>
    public void ShowOrder(City city)
    {
        _currentCity = city;
        _targetCommand = null;
        _showCommandStep(CommandStep.SelectOrder);
    }

    /// <summary>
    /// Hides every sub-panel but leaves this object active, unlike _hide.
    /// </summary>
    public void Hide()
    {
        _cityData.Hide();
        _order.Hide();
        _generalDetails.Hide();
        _generalList.Hide();
        _resourceSelect.Hide();
        _kingdomSelect.Hide();
        _equipmentSelect.Hide();
        _attorney.Hide();
    }

    /// <summary>
    /// Shows the city's generals and data without the order menu or a command.
    /// </summary>
    public void ShowInfo(City city)
    {
        gameObject.SetActive(true);

        _generalDetails.Show(city);
        _cityData.Show(city);

    }

    void _hide()
    {
        gameObject.SetActiveWithChildren(false);
    }

    /// <summary>
    /// Advances the command one step while it reports itself incomplete. Once Completed is true,
    /// the command is dropped and the turn goes back to the main screen. TargetCommand must not be
    /// null here.
    /// </summary>
    public void NextStep()
    {
        if(!TargetCommand.Completed)
        {
            TargetCommand.CurrentStepIndex++;
            _showCommandStep(TargetCommand.CurrentStep);
        }
        else
        {
            _targetCommand = null;
            _main.PlayMyTurn();
        }
    }

    /// <summary>
    /// With no command, the order panel undoes its own state first, and the city is deselected only
    /// when BackOrder returns true. With a command at index 0 or below, the command is abandoned
    /// and the order menu returns.
    /// </summary>
    public void BackStep()
    {
        if(TargetCommand == null)
        {
            if(_order.BackOrder())
            {
                Hide();
                _main.SelectCity(null);
            }
        }
        else
        {
            if(TargetCommand.CurrentStepIndex <= 0)
            {
                _targetCommand = null;
                _showCommandStep(CommandStep.SelectOrder);
            }
            else
            {
                // If stepping back lands on a leader step that was filled automatically, one more
                // step is taken so the player is not sent to a step that would auto-advance again.
                // Example: index 3 drops to 2, which is SelectSelfLeaderForArmy with _autoLeader
                // set, so the index ends at 1.
                TargetCommand.CurrentStepIndex--;
                if(TargetCommand.CurrentStep == CommandStep.SelectSelfLeaderForArmy && _autoLeader)
                    TargetCommand.CurrentStepIndex--;
                // Steps at or after Confirmation in the enum order are not re-shown on going back.
                // The index is moved forward one again, and nothing on screen changes.
                if(TargetCommand.CurrentStep >= CommandStep.Confirmation)
                    TargetCommand.CurrentStepIndex++;
                else
                    _showCommandStep(TargetCommand.CurrentStep);
            }
        }
    }

    void _showCommandStep(CommandStep step)
    {
        gameObject.SetActive(true);

        // king and leader are computed only when a command exists, because SelectOrder runs with a
        // null command.
        var king = (_targetCommand == null) ? null : _targetCommand.CurrentCity.GetKingdom().GetKing();
        var leader = (_targetCommand == null) ? null : _targetCommand.CurrentCity.GetLeader();

        _step = step;
        switch(_step)
        {
            case CommandStep.SelectOrder:
                _generalList.Hide();
                _resourceSelect.Hide();
                _kingdomSelect.Hide();
                _equipmentSelect.Hide();
                _attorney.Hide();
                _generalDetails.Show(_currentCity);
                _cityData.Show(_currentCity);
                _cities.StopSelectForCommand();
                // The order list is offered only for cities the player's kingdom owns; for other
                // cities only the data and generals panels appear.
                if(GameData.GetGamePlay().PlayerKingdom.HasCity(_currentCity))
                {
                    _order.Show(_currentCity);
                    _updateHelp("请选择命令<color=lime>点击此处</color>可以返回");
                }
                break;
            case CommandStep.SelectSelfGeneral:
            case CommandStep.SelectSelfGenerals:
                _cityData.Hide();
                _resourceSelect.Hide();
                _generalDetails.Hide();
                _kingdomSelect.Hide();
                _equipmentSelect.Hide();
                _order.Hide();

                // The list is sorted by the order's main property, in the order direction, and
                // filtered by what the command needs. Multi mode is used only for
                // SelectSelfGenerals.
                _generalList.OrderProperty = _targetCommand.Order.MajorProperty;
                _generalList.OrderDesc = _targetCommand.Order.MajorPropertyDesc;
                _generalList.Filter = _targetCommand.NeedGeneralFilter;
                _generalList.ShowForSelect(_currentCity.GetGenerals(), selectGenerals,
                    (step == CommandStep.SelectSelfGenerals) ? GeneralSelectMode.Multi : GeneralSelectMode.Single);
                _updateHelp("请选择执行<color=green>" + _targetCommand.Order.Name + "</color>的武将");
                break;
            case CommandStep.SelectSelfLeaderForArmy:
                // Picks the army leader without asking where possible: a lone general, else the
                // king if he is in the army, else the city leader. Only in the remaining case does
                // the player choose. Example: generals {A, king} gives the king, sets _autoLeader,
                // and NextStep runs at once.
                var autoLeader = true;
                if(_targetCommand.TargetGenerals.Length == 1)
                {
                    _targetCommand.CurrentGeneral = _targetCommand.TargetGenerals[0];
                }
                else if(_targetCommand.TargetGenerals.Contains(king))
                {
                    _targetCommand.CurrentGeneral = king;
                }
                else if(_targetCommand.TargetGenerals.Contains(leader))
                {
                    _targetCommand.CurrentGeneral = leader;
                }
                else
                {
                    autoLeader = false;
                }
                _autoLeader = autoLeader;

                if(!autoLeader)
                {
                    _cityData.Hide();
                    _resourceSelect.Hide();
                    _generalDetails.Hide();
                    _order.DisableButtons(false);
                    _generalList.OrderProperty = _targetCommand.Order.MajorProperty;
                    _generalList.ShowForSelect(_targetCommand.TargetGenerals, selectGenerals, GeneralSelectMode.Single);
                    _updateHelp("<color=orange>请选择部队的元帅</color>");
                }
                else
                {
                    // Recursion: NextStep re-enters _showCommandStep for the following step.
                    NextStep();
                }
                break;
            case CommandStep.SelectOtherGeneral:
                _cityData.Hide();
                _generalDetails.Hide();
                _order.DisableButtons(false);
                // Generals of the target city are sorted by Loyal with OrderDesc off, using the
                // command's filter.
                _generalList.OrderProperty = "Loyal";
                _generalList.OrderDesc = false;
                _generalList.Filter = _targetCommand.NeedGeneralFilter;
                _generalList.ShowForSelect(_targetCommand.TargetCity.GetGenerals(), selectGenerals, GeneralSelectMode.Single);
                _updateHelp("请选择进行<color=green>" + _targetCommand.Order.Name + "</color>的武将");
                break;
            case CommandStep.SelectOtherCity:
            case CommandStep.SelectAttackableCity:
            case CommandStep.SelectOtherKingdomCity:
            case CommandStep.SelectOtherKingdomConnectedCity:
            case CommandStep.SelectSelfCity:
            case CommandStep.SelectSelfConnectedCity:
            case CommandStep.SelectSelfCityWithoutSelf:
                // All panels are hidden and the map takes over picking the city for the command.
                Hide();
                _cities.StartSelectForCommand(_targetCommand);
                _updateHelp("请选择一个执行<color=green>" + _targetCommand.Order.Name + "</color>的城市");
                break;
            case CommandStep.SelectGoldFood:
            case CommandStep.SelectGold:
            case CommandStep.SelectFood:
            case CommandStep.SelectTreasure:
            case CommandStep.SelectGoldFoodTreasure:
                _generalDetails.Hide();
                _generalList.Hide();
                _order.DisableButtons(false);
                _cityData.Show(_currentCity);
                _resourceSelect.ShowForResource(_targetCommand);
                _updateHelp("<color=orange>请选择命令需要的资源</color>");
                break;
            case CommandStep.SelectRecruiment:
                _generalDetails.Hide();
                _order.DisableButtons(false);
                _resourceSelect.ShowForRecruitment(_targetCommand);
                _updateHelp("<color=orange>请选择招募士兵的数量</color>");
                break;
            // The army-adjustment list is shown with every general. Any callback from it just
            // advances, as selectGenerals shows, since the adjustments are made inside the list
            // panel.
            case CommandStep.SelectSelfGeneralWithArmy:
                _cityData.Hide();
                _generalList.Filter = GeneralFilter.All;
                _generalList.OrderProperty = "Force";
                _generalList.ShowForArmyAdjustment(_currentCity, selectGenerals);
                _updateHelp("<color=orange>请调整各武将的士兵数</color>");
                break;
            case CommandStep.SelectHandleResult:
                // Performs the command at once. The result panel opens only when there is a
                // result; for the search order it opens only when the result is a GeneralResource.
                // Otherwise the flow advances.
                CommandLogic.Perform(_targetCommand);
                var resultSelect = _targetCommand.Result != null;
                if(_targetCommand.Order.Id == GameOrder.ORDER_SEARCH)
                    resultSelect = _targetCommand.Result is GeneralResource;

                if(resultSelect)
                {
                    Hide();
                    _result.ShowCommandConfirm(_targetCommand, _main.PlayMyTurn);
                }
                else
                    NextStep();
                break;
            case CommandStep.SelectKingdom:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _kingdomSelect.ShowForDiplomacy();
                _updateHelp("<color=orange>请选择同盟的势力</color>");
                break;
            case CommandStep.SelectAttorney:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _attorney.Show(_targetCommand.CurrentCity);
                _updateHelp("<color=orange>请确认委任的设置</color>");
                break;
            case CommandStep.SelectEquipment:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _equipmentSelect.Show(EquipmentGainMethod.City, _targetCommand.TargetEquipmentType, 
                    _targetCommand.CurrentCity, _targetCommand.CurrentGeneral);
                _updateHelp("<color=orange>请选择想要购买的装备</color>");
                break;
            case CommandStep.SelectStartBattle:
                _result.Hide();
                // Only a target city with a nonzero KingdomId opens the battle scene. For
                // KingdomId 0, the Battle held in Result is finalized here and the flow continues.
                if(_targetCommand.TargetCity.KingdomId != 0)
                    _main.ShowBattleScene();
                else
                {
                    var battle = _targetCommand.Result as Battle;
                    BattleLogic.FinalizeBattle(battle);
                    NextStep();
                }
                break;
            case CommandStep.Confirmation:
                // Prepare may reject the command with a GameException. In that case the index is
                // moved back one, so the command stays at the previous step with its panel still
                // showing, and the message appears in red.
                try
                {
                    CommandLogic.Prepare(_targetCommand);
                    Hide();
                    _result.ShowCommandConfirm(_targetCommand, _main.PlayMyTurn);
                }
                catch(Game.GameException e)
                {
                    _targetCommand.CurrentStepIndex--;
                    _updateHelp("<color=red>" + e.Message + "</color>");
                }
                break;
            case CommandStep.Processing:
                Hide();
                _result.ShowCommandProcessing(_targetCommand);
                break;
            case CommandStep.Result:
                // A GameException from Perform is not passed on; its message becomes the
                // ResultDescription, so the result panel still appears.
                try
                {
                    Hide();
                    CommandLogic.Perform(_targetCommand);
                    _main.UpdateHeader();
                }
                catch(Game.GameException e)
                {
                    _targetCommand.ResultDescription = GameUI.FormatDanger(e.Message);
                }
                _result.ShowCommandResult(_targetCommand);
                break;
            case CommandStep.Save:
                _result.Hide();
                CommandLogic.Perform(_targetCommand);
                // Creates the save-slot panel under this object; the chosen slot index comes back
                // through _saveGamePlay, which saves and advances.
                var save = AlleriaUnity.Instantiate<GameObject>("Title/palSave", transform);
                var select = save.GetComponent<SaveSelectController>();
                select.Show(SaveSelectController.Usage.Save, _saveGamePlay);
                break;
            case CommandStep.Exit:
                _result.Hide();
                _main.ShowTitleScene();
                break;
            default:
                Debug.LogError("Unknown step: " + step);
                break;
        }
    }

    /// <summary>
    /// Builds the command for the current city. If Init throws, the error is shown, NextStep is
    /// skipped and _targetCommand stays set.
    /// </summary>
    public void StartOrder(GameOrder order)
    {
        _targetCommand = new Command(_currentCity, order);
        try
        {
            CommandLogic.Init(_targetCommand);
            NextStep();
        }
        catch(Game.GameException e)
        {
            _updateHelp("<color=red>" + e.Message + "</color>");
        }
    }

    /// <summary>
    /// Each help message carries BackStep as its action, so the help line also steps back.
    /// </summary>
    void _updateHelp(string message)
    {
        _main.UpdateHelp(message, BackStep);
    }

    public void _saveGamePlay(int index)
    {
        GameData.SaveGamePlay(index);
        NextStep();
    }

    void selectEquipment(short id)
    {
        _targetCommand.TargetEquipment = GameData.GetEquipmentById(id);
        NextStep();
    }

    /// <summary>
    /// Callback from the general list. On the army-adjustment step it advances regardless of the
    /// picks. On other steps a null or empty pick is ignored. Single-pick steps store the first
    /// element, and SelectSelfGenerals stores the whole array.
    /// </summary>
    void selectGenerals(General[] generals)
    {
        if (CurrentStep == CommandStep.SelectSelfGeneralWithArmy)
        {
            NextStep();
        }
        else if(generals != null && generals.Length > 0)
        {
            switch(CurrentStep)
            {
                case CommandStep.SelectSelfGeneral:
                case CommandStep.SelectSelfLeaderForArmy:
                    TargetCommand.CurrentGeneral = generals[0];
                    break;
                case CommandStep.SelectOtherGeneral:
                    TargetCommand.TargetGeneral = generals[0];
                    break;
                case CommandStep.SelectSelfGenerals:
                    TargetCommand.TargetGenerals = generals;
                    break;
            }
            NextStep();
        }
    }
}
