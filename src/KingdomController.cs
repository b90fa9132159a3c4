/*
 * Drives one kingdom entry in a selection list. Start fills in its name and city count, or a fixed
 * label with "X 1" when Kingdom is null. Each frame, Update tints the texts red or white and picks
 * a flag sprite, cycling through the frames only while Selected. SelectKingdom restarts the
 * animation and passes Kingdom to OnSelected.
 */
using System;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class KingdomController : MonoBehaviour
{
    public Game.Data.Kingdom Kingdom;
    Sprite[] _flags;
    Sprite[] _randomFlags;
    Text[] _textNames;
    public bool Selected;
    Image _imgFlag;
    float _flagAnimation;
    float _flagAnimationSpeed = 8;
    int _flagAnimationNum = 4;
    int _flagKingdomNum;

    public Action<Game.Data.Kingdom> OnSelected;

    // Use this for initialization
    void Start()
    {
        _flags = AlleriaUnity.LoadAll<Sprite>("Scenario/KingdomFlags" + Game.GameData.GetGamePlay().ScenarioId, true);
        _randomFlags = AlleriaUnity.LoadAll<Sprite>("Scenario/RandomFlags", true);
        // The flag sheet stores _flagAnimationNum frames for every kingdom, frame by frame. With
        // 40 sprites and 4 frames, each frame block holds 10 kingdoms.
        _flagKingdomNum = _flags.Length / _flagAnimationNum;
        _textNames = GetComponentsInChildren<Text>();
        _imgFlag = transform.FindChild("imgFlag").GetComponent<Image>();
        if (Kingdom != null)
		{
			transform.FindChild("txtName").GetComponent<Text>().text = Kingdom.Name;
			transform.FindChild("txtCityNum").GetComponent<Text>().text = "X " + Kingdom.GetCities().Length;
		}
		else
		{
			transform.FindChild("txtName").GetComponent<Text>().text = "随机势力";
			transform.FindChild("txtCityNum").GetComponent<Text>().text = "X 1";
		}
    }

    // Update is called once per frame
    void Update()
    {
        foreach (Text name in _textNames)
        {
            name.color = Selected ? Color.red : Color.white;
        }
        // Frame f of kingdom Id k sits at index k-1 + f*_flagKingdomNum, so Id 3 at frame 2 with
        // 10 kingdoms reads sprite 22. Entries that are not selected show frame 0.
        if(Kingdom != null)
			_imgFlag.sprite = Selected ? _flags[Kingdom.Id - 1 + (int)_flagAnimation*_flagKingdomNum] : _flags[Kingdom.Id - 1];
		else
			_imgFlag.sprite = Selected ? _randomFlags[(int)_flagAnimation] : _randomFlags[0];
        // Advances 8 frames per second and wraps with modulo, keeping the value in [0,4) so the
        // truncated index stays in range.
        _flagAnimation = (_flagAnimation + _flagAnimationSpeed * Time.deltaTime) % _flagAnimationNum;
    }

    public void SelectKingdom()
    {
        _flagAnimation = 0;
        if (OnSelected != null)
            OnSelected(Kingdom);
    }
}
