/*
 * Fills a side panel with one city's figures and slides it in or out. Show stores the city, writes
 * every label once from the city's current data and starts the move-in animation, so the panel
 * does not refresh while it stays open. Ruler, leader and troop totals are looked up through the
 * city at display time, and empty values fall back to blank text or an empty sprite.
 */
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class CityDataController : MonoBehaviour
{
    private Game.Data.City _displayCity;

    private Text _txtCityName;
    private Text _txtKing;
    private Text _txtLeader;
    private Text _txtCommerce;
    private Text _txtFarm;
    private Text _txtAntiDisaster;
    private Text _txtRule;
    private Text _txtPopulation;
    private Text _txtGenerals;
    private Text _txtArmy;
    private Text _txtGold;
    private Text _txtFood;
    private Image _imgLeaderFace;
    /// <summary>
    /// Anchored position the panel slides to when shown.
    /// </summary>
    public Vector2 ShowPosition = new Vector2(-250, 58);

    private void Awake()
    {
        _txtCityName = transform.FindChild("txtCityName").GetComponent<Text>();
        _txtKing = transform.FindChild("txtKing").GetComponent<Text>();
        _txtLeader = transform.FindChild("txtLeader").GetComponent<Text>();
        _txtCommerce = transform.FindChild("txtCommence").GetComponent<Text>();
        _txtFarm = transform.FindChild("txtFarm").GetComponent<Text>();
        _txtAntiDisaster = transform.FindChild("txtAntiDisaster").GetComponent<Text>();
        _txtRule = transform.FindChild("txtRule").GetComponent<Text>();
        _txtPopulation = transform.FindChild("txtPopulation").GetComponent<Text>();
        _txtGenerals = transform.FindChild("txtGenerals").GetComponent<Text>();
        _txtArmy = transform.FindChild("txtArmy").GetComponent<Text>();
        _txtGold = transform.FindChild("txtGold").GetComponent<Text>();
        _txtFood = transform.FindChild("txtFood").GetComponent<Text>();
        _imgLeaderFace = transform.FindChild("imgLeaderFace").GetComponent<Image>();
    }

	private void Start()
    {
	    
	}
	
	private void Update()
    {
	    
	}
    
    public void Show(Game.Data.City city)
    {
        // Kept so the labels are written from this city; nothing updates them until Show is called
        // again.
        _displayCity = city;

        _displayCityData();

        GameUI.MoveIn(gameObject, ShowPosition, Vector2.right);
    }

    public void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.left, true);
    }

    private void _displayCityData()
    {
        var kingdom = _displayCity.GetKingdom();
        var generals = _displayCity.GetGenerals();        
        var leader = _displayCity.GetLeader();

        // Troops are not stored on the city; they are summed over its generals, e.g. 300 + 500
        // gives 800.
        int armyCount = 0;
        foreach (var general in generals) armyCount += general.Army;
        //City name
        _txtCityName.text = _displayCity.Name;
        //Data
        _txtKing.text = kingdom != null ? kingdom.GetKing().Name : "";
        _txtLeader.text = leader != null ? leader.Name : "";
        _txtCommerce.text = _displayCity.Commerce.ToString();
        _txtFarm.text = _displayCity.Farm.ToString();
        _txtAntiDisaster.text = formatCityProperty(_displayCity.AntiDisaster);
        _txtRule.text = formatCityProperty(_displayCity.Rule);
        _txtPopulation.text = _displayCity.Population.ToString();
        _txtGenerals.text = generals.Length.ToString();
        _txtArmy.text = armyCount.ToString();
        _txtGold.text = _displayCity.Gold.ToString();
        _txtFood.text = _displayCity.Food.ToString();
        // With no leader the portrait is replaced by the shared empty sprite.
        _imgLeaderFace.sprite = leader != null ? GameUI.GetGeneralImage(leader.Id) : AlleriaUnity.Load<Sprite>("Common/Empty");
    }

    /// <summary>
    /// Colours a 0-100 style rating by band: 80 and up lime, 50-79 white, 30-49 orange, below 30
    /// red; 45 gives orange.
    /// </summary>
    private string formatCityProperty(int property)
    {
        string color = "white";
        if (property >= 80)
        {
            color = "lime";
        }
        else if (property < 30)
        {
            color = "red";
        }
        else if (property < 50)
        {
            color = "orange";
        }
        return "<color=" + color + ">" + property + "</color>";
    }
}
