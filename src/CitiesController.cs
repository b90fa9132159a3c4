/*
 * Builds the large strategic map from the game's city list: one line object per connected pair and
 * one clickable button per city. A click either opens the city normally or, while a command is
 * picking a target, is filtered against per-step rules that decide which buttons are selectable.
 * The selecting flag and the current command are shared by Select, StartSelectForCommand and
 * StopSelectForCommand, so a selection must be started before Select treats clicks as targets. Spy
 * orders take a separate path that shows city info instead of filling the command's target.
 */
using System.Collections.Generic;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System;

public class CitiesController : MonoBehaviour
{
    /// <summary>
    /// One button per city, in the same order as the game's city array.
    /// </summary>
    private GameObject[] _cityButtons;
    private GameObject[] _cityLines;
    private GamePlay _gamePlay;
    private DominationController _domination;
    private Main _main;
    /// <summary>
    /// True between StartSelectForCommand and StopSelectForCommand; switches Select from normal
    /// browsing to target picking.
    /// </summary>
    private bool _selectingForCommand;
    private Command _currentCommand;

    public void Awake()
    {
        _gamePlay = GameData.GetGamePlay();
        _selectingForCommand = false;
        // Looked up among the parent's children, so it is found as a sibling of this map.
        _domination = transform.parent.GetComponentInChildren<DominationController>();
        _main = transform.GetComponentInParent<Main>();
    }

    void Start()
    {
        _addAllCities();
    }

    void Update()
    {
        // Re-applied every frame so the global map-line setting takes effect at once.
        _toggleCityLines(GameInstance.MapLine);
    }

    /// <summary>
    /// Leaves spy view: ends target selection and gives control back to the player's turn.
    /// </summary>
    private void _exitScout()
    {
        StopSelectForCommand();
        _main.PlayMyTurn();
    }

    /// <summary>
    /// Restarts target picking for the current spy command and hides the domination panel so the
    /// map can be clicked again.
    /// </summary>
    private void _showScout()
    {
        StartSelectForCommand(_currentCommand);
        _domination.Hide();
    }

    private void _backOrder()
    {
        StopSelectForCommand();
        _domination.BackStep();
    }

    private void _addAllCities()
    {
        var cities = GameData.GetAllCities();
        List<GameObject> lines = new List<GameObject>();
        for (var i = 0; i < cities.Length; i++)
        {
            //add lines for current city
            var pos = new Vector3(cities[i].LargeMapPosition.X, cities[i].LargeMapPosition.Y);
            // Only neighbours with a larger id get a line, so each connection is drawn once;
            // cities 3 and 7 get a line from city 3 but not from city 7.
            var connectedCities = cities[i].ConnectedCityIds.Where(id => id > cities[i].Id).Select(id => GameData.GetCityById(id));
            foreach (var tgtCity in connectedCities)
            {
                var tgtPos = new Vector3(tgtCity.LargeMapPosition.X, tgtCity.LargeMapPosition.Y);
                var line = AlleriaUnity.Instantiate<GameObject>("Main/objMapLine", transform);
                line.GetComponent<UILineRenderer>().MakeSingleLine(pos, tgtPos);
                lines.Add(line);
            }        
        }
        _cityLines = lines.ToArray();

        _cityButtons = new GameObject[cities.Length];
        for (var i = 0; i < cities.Length; i++)
        {
            // Buttons are created after the lines, so they are drawn on top of them.
            var instance = AlleriaUnity.Instantiate<GameObject>("Main/btnCity", transform, new Vector2(cities[i].LargeMapPosition.X, cities[i].LargeMapPosition.Y), true);
            instance.transform.FindChild("txtName").GetComponent<Text>().text = cities[i].Name;
            instance.GetComponent<Button>().onClick.AddListener(Select);
            instance.GetComponent<CityController>().City = cities[i];
            _cityButtons[i] = instance;
        }
    }

    public void Select()
    {
        // The clicked button is read from the event system, since the shared listener gets no
        // argument.
        var selectedButton = EventSystem.current.currentSelectedGameObject;
        var city = selectedButton.GetComponent<CityController>().City;

        if (_selectingForCommand)
        {
            if (selectedButton.GetComponent<CityController>().IsSelectable)
            {
                StopSelectForCommand();
                // Spy orders don't set a target; they show the chosen city's info, with a help
                // prompt that restarts picking through _showScout.
                if (_currentCommand.Order.Id == GameOrder.ORDER_SPY)
                {
                    _main.UpdateHelp("<color=lime>点击此处重新选择城市</color>", _showScout);
                    _domination.ShowInfo(city);
                }
                else
                {
                    _currentCommand.TargetCity = city;
                    _domination.NextStep();
                }
            }
            else
            {
                _main.UpdateHelp("该命令不能选择<color=red>" + city.Name + "</color>");
            }
        }
        else
        {
            _main.SelectCity(city);
        }
    }

    //for domination step
    public void StartSelectForCommand(Command command)
    {
        _selectingForCommand = true;
        _currentCommand = command;

        var connectedCities = command.CurrentCity.GetConnectedCities();
        foreach (var cityButton in _cityButtons)
        {
            var cc = cityButton.GetComponent<CityController>();
            var city = cc.City;
            if (_currentCommand.CurrentStep == CommandStep.SelectSelfCity)
            {
                cc.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city);
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectSelfCityWithoutSelf)
            {
                cc.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city) && _currentCommand.CurrentCity != city;
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectSelfConnectedCity)
            {
                cc.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city) && connectedCities.Contains(city);
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectOtherCity)
            {
                cc.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city);
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectAttackableCity)
            {
                // Attackable means: not owned, adjacent to the command's city, not an ally's city
                // and not already attacked this month.
                cc.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city) && connectedCities.Contains(city) && !_gamePlay.PlayerKingdom.IsAlliance(city.GetKingdom()) && !_gamePlay.CurrentMonthAttackCityIDs.Contains(city.Id);
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectOtherKingdomCity)
            {
                // A KingdomId of 0 marks a city held by no kingdom, so unowned cities are
                // excluded.
                cc.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city) && city.KingdomId != 0;
            }
            else if (_currentCommand.CurrentStep == CommandStep.SelectOtherKingdomConnectedCity)
            {
                cc.IsSelectable = city.KingdomId != 0 && city.KingdomId != _gamePlay.PlayerKingdom.Id && connectedCities.Contains(city);
            }

            cityButton.GetComponent<Button>().interactable = cc.IsSelectable;
        }

        if (command.Order.Id == GameOrder.ORDER_SPY)
        {
            // For spying, the help text becomes an exit prompt that ends the scout view through
            // _exitScout.
            _main.UpdateHelp("<color=orange>点击这里退出侦查界面</color>", _exitScout);
        }
    }

    /// <summary>
    /// Clears every selection glow but re-enables every button, so normal city browsing works
    /// again.
    /// </summary>
    public void StopSelectForCommand()
    {
        _selectingForCommand = false;
        foreach (var cityButton in _cityButtons)
        {
            var cc = cityButton.GetComponent<CityController>();
            cc.IsSelectable = false;
            cityButton.GetComponent<Button>().interactable = true;
        }
    }

    private void _toggleCityLines(bool show)
    {
        foreach (var line in _cityLines)
        {
            line.SetActive(show);
        }
    }
}
