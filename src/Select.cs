/*
 * Builds the kingdom selection screen. Start places a marker for each city on the small map, then
 * a KingdomController button for each kingdom plus a final null entry standing for a random
 * kingdom, and selects the first entry. Choosing an entry flags its button and fills in the king's
 * stats, city and general counts, difficulty, and the kingdom's highlighted cities, or
 * placeholders for the random entry. StartGame starts play with the choice and fades to Main.
 */
using System.Collections.Generic;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Select : MonoBehaviour
{
    /// <summary>
    /// Indexed by kingdom Difficulty minus one. Index 4 is used for the random entry, so at least
    /// five sprites are needed.
    /// </summary>
    public Sprite[] Difficulty;

    GamePlay _gamePlay;
    City[] _cities;
    GameObject[] _cityImages;
    const string CITY_PREFIX = "SmallCity";
	Kingdom _selectedKingdom;
	Sprite _randomHead;
	GameObject[] _kingdomButtons;

	public Kingdom SelectedKingdom { 
		get {
			return _selectedKingdom;
		}
		set{ 
			_selectedKingdom = value;
		}
	}
    // Use this for initialization
    void Start()
    {
        _cities = GameData.GetAllCities();
        _gamePlay = GameData.GetGamePlay();
		_randomHead = AlleriaUnity.Load<Sprite> ("Select/RandomHead");
        _showAllCities();
		_loadAllKingdomButtons ();

        transform.FindChild("txtStartYear").GetComponent<Text>().text = _gamePlay.Year + "年";
        transform.FindChild("txtScenarioName").GetComponent<Text>().text = _gamePlay.ScenarioName+"剧本";

        GameUI.ToggleAudio(gameObject, true);
        GameUI.FadeIn();
    }

	private void _loadAllKingdomButtons()
	{
		List<Kingdom> kingdoms = new List<Kingdom> (GameData.GetAllKingdoms ());
		// Sized for every kingdom plus the null entry added on the next line.
		_kingdomButtons = new GameObject[kingdoms.Count+1];
		kingdoms.Add(null);
		for (int i = 0; i < kingdoms.Count; i++) {
			// Buttons form a column at x=-240, 30 units apart from y=160.
			GameObject btn = AlleriaUnity.Instantiate<GameObject> ("Select/btnKingdomSelect", transform, new Vector3 (-240, 160 - i * 30), true);
			KingdomController kc = btn.transform.GetComponent<KingdomController> ();
			kc.Kingdom = kingdoms [i];
			kc.OnSelected = _selectKingdom;
			_kingdomButtons [i] = btn;
		}
		// The first kingdom starts selected. With no kingdoms, this is the null random entry.
		_selectKingdom (kingdoms [0]);
	}

	private void _selectKingdom(Kingdom kingdom)
	{
		SelectedKingdom = kingdom;
		foreach (GameObject btn in _kingdomButtons) {
			KingdomController kc = btn.transform.GetComponent<KingdomController> ();
			// Compares by reference. When the random entry is chosen, only the null button
			// matches.
			kc.Selected = kc.Kingdom == SelectedKingdom;
		}
		_fillSelectedKingdom ();
	}

    /// <summary>
    /// 地图显示所有城市
    /// </summary>
    private void _showAllCities()
    {
        _cityImages = new GameObject[_cities.Length];
        for (int i = 0; i < _cities.Length; i++)
        {
            City city = _cities[i];
            Vector2 position = new Vector2(city.SmallMapPosition.X, city.SmallMapPosition.Y);
            GameObject cityImage = AlleriaUnity.Instantiate<GameObject>("Select/imgCity", transform, position, true);
            // The city Id is kept in the name so _fillSelectedKingdom can map each marker back to
            // its city.
            cityImage.name = CITY_PREFIX + city.Id;
            cityImage.transform.Find("txtName").GetComponent<Text>().text = city.Name;
            _cityImages[i] = cityImage;
        }
    }

	/// <summary>
	/// 屏幕中显示选择的势力
	/// </summary>
	private void _fillSelectedKingdom()
	{
		
		if (SelectedKingdom != null)
		{
			General king = SelectedKingdom.GetKing();
			transform.FindChild("imgKingHead/Image").GetComponent<Image>().sprite = GameUI.GetGeneralImage(king.Id);
			transform.FindChild("txtKingName").GetComponent<Text>().text = king.Name;
			transform.FindChild("txtKingForce").GetComponent<Text>().text = king.Force.ToString();
			transform.FindChild("txtKingIntelligence").GetComponent<Text>().text = king.Intelligence.ToString();
			transform.FindChild("txtKingMorality").GetComponent<Text>().text = king.Morality.ToString();
			transform.FindChild("txtCityNum").GetComponent<Text>().text = _selectedKingdom.GetCities().Length.ToString();
			transform.FindChild("txtGeneralNum").GetComponent<Text>().text = _selectedKingdom.GetGenerals().Length.ToString();

			// Difficulty 1 maps to sprite 0, so values run from 1 to the array length.
			transform.FindChild("imgDifficulty").GetComponent<Image>().sprite = Difficulty[_selectedKingdom.Difficulty-1];
			foreach (GameObject cityImage in _cityImages)
			{
				// A marker named "SmallCity12" gives Id 12, which is looked up to test ownership.
				short cityId = short.Parse(cityImage.name.Substring(CITY_PREFIX.Length));
				City city = GameData.GetCityById(cityId);
				cityImage.transform.FindChild("imgSelect").gameObject.SetActive(_selectedKingdom.HasCity(city));
			}
		}
		else
		{
			transform.FindChild("imgKingHead/Image").GetComponent<Image>().sprite = _randomHead;
			transform.FindChild("txtKingName").GetComponent<Text>().text = "随机武将";
			transform.FindChild("txtKingForce").GetComponent<Text>().text ="?";
			transform.FindChild("txtKingIntelligence").GetComponent<Text>().text = "?";
			transform.FindChild("txtKingMorality").GetComponent<Text>().text = "?";
			// The random entry always shows 1 city and 3 generals.
			transform.FindChild("txtCityNum").GetComponent<Text>().text = "1";
			transform.FindChild("txtGeneralNum").GetComponent<Text>().text = "3";

			transform.FindChild("imgDifficulty").GetComponent<Image>().sprite = Difficulty[4];
			foreach (GameObject cityImage in _cityImages)
			{
				cityImage.transform.FindChild("imgSelect").gameObject.SetActive (false);
			}
		}
	}


    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // Runs only while no player kingdom is set, so a second press after the game has started
        // does nothing.
        if (_gamePlay.PlayerKingdom == null)
        {
			GamePlayLogic.StartGame(_gamePlay, SelectedKingdom);
            GameUI.FadeOut("Main");
        }
    }


    public void BackToTitle()
    {
        GameUI.FadeOut("Title");
    }
}
