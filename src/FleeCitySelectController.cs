/*
 * Lets the player pick a retreat city after a city is taken and reports the choice through a
 * callback. Show rebuilds one button for each eligible city and slides the panel in. A click
 * parses the city id back from the button name, hides the panel and passes the City to the
 * callback.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class FleeCitySelectController : MonoBehaviour
{
    public Vector2 DisplayPositioin;
    private GameObject[] _btnFleeCities;
    private Action<City> _callback;
    const string FLEE_CITY_NAME = "btnFleeCity";

    #region 显示和隐藏
    private void Awake()
    {
        // The panel starts moved out until Show brings it in.
        Hide();
    }

    public void Show(BattleArmy army, Action<City> callback)
    {
        _callback = callback;
        // Buttons from an earlier Show are destroyed before new ones are made.
        for (int i = 0; _btnFleeCities != null && i < _btnFleeCities.Length; i++)
        {
            DestroyObject(_btnFleeCities[i]);
        }
        var battle = BattleLogic.CurrentBattle;
        var from = army.General.GetCity();
        // Candidates are cities connected to the battle's target city that are unowned (KingdomId
        // 0) or belong to the kingdom of the army's general's city.
        var cities = battle.TargetCity.GetConnectedCities().Where(c => c.KingdomId == 0 || c.KingdomId == from.KingdomId).ToArray();
        if (cities.Length == 0)
        {
            // With no candidate the callback gets null at once and the panel is never shown.
            _callback(null);
            return;
        }
        _btnFleeCities = new GameObject[cities.Length];
        for (int i = 0; i < cities.Length; i++)
        {
            var city = cities[i];
            // Buttons are spaced 100 apart starting at x = -238, so the third one (i = 2) sits at
            // -38.
            var btnFleeCity = AlleriaUnity.Instantiate<GameObject>("Battle/" + FLEE_CITY_NAME, transform, new Vector3(-238 + 100 * i, -3), true);
            // The city id in the name is what _selectFleeCity reads back as a short.
            btnFleeCity.name = FLEE_CITY_NAME + city.Id;
            // Cities of the army's own kingdom are shown in lime and unowned ones in plain text.
            btnFleeCity.transform.FindChild("txtCityName").GetComponent<Text>().text = city.KingdomId == from.KingdomId ? "<color=lime>" + city.Name + "</color>" : city.Name;
            btnFleeCity.GetComponent<Button>().onClick.AddListener(_selectFleeCity);
            _btnFleeCities[i] = btnFleeCity;
        }
        GameUI.MoveIn(gameObject, DisplayPositioin, Vector2.up);
    }

    internal void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.down);
    }
    #endregion

    /// <summary>
    /// 选择攻破城市后的退却点
    /// </summary>
    private void _selectFleeCity()
    {
        var btnFleeCity = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        short cityId = short.Parse(btnFleeCity.name.Substring(FLEE_CITY_NAME.Length));
        Hide();
        _callback(GameData.GetCityById(cityId));
    }
}
