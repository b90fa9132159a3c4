/*
 * Drives one city button on the map: each frame it shows the owning kingdom's flag, animates it
 * only for the player's kingdom and shows a glow while the city can be picked for a command. Flags
 * come from a per-scenario sprite sheet loaded once in Awake, and a debug label shows raw city
 * figures when debug mode is on. City must be assigned before the first Update runs.
 */
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class CityController : MonoBehaviour
{
    /// <summary>
    /// Set by the map controller during command target picking; turns on the glow.
    /// </summary>
    public bool IsSelectable;
    public City City { get; set; }

    private Image _imgFlag;
    private Transform _imgMask;
    private Transform _glow;
    private Sprite[] _flags;
    private Sprite[] _randomFlags;
    private Sprite _empty;
    /// <summary>
    /// Frames per flag animation; the kingdom sheet holds this many rows of flags.
    /// </summary>
    private const int _flagAnimationNum = 4;
    /// <summary>
    /// Number of kingdoms in the sheet, e.g. 48 sprites give 12 kingdoms.
    /// </summary>
    private int _flagKingdomNum;
    private float _flagAnimation = 0;
    private float _flagAnimationSpeed = 8f;

    public void Awake()
    {
        IsSelectable = false;
        _imgFlag = transform.FindChild("imgFlag").GetComponent<Image>();
        _imgMask = transform.FindChild("imgMask");
        _glow = transform.FindChild("Glow");
        _flags = AlleriaUnity.LoadAll<Sprite>("Scenario/KingdomFlags" + GameData.GetGamePlay().ScenarioId, true);
        _randomFlags = AlleriaUnity.LoadAll<Sprite>("Scenario/RandomFlags", true);
        _empty = AlleriaUnity.Load<Sprite>("Common/Empty");
        _flagKingdomNum = _flags.Length / _flagAnimationNum;

    }

    void Update()
    {
        var kingdom = City.GetKingdom();
        if (kingdom != null)
        {
            // Kingdoms not run by AI are treated as the player's, getting the animated flag and
            // the mask.
            var isPlayerKingdom = !kingdom.IsAI();

            _flagAnimation += _flagAnimationSpeed * Time.deltaTime;
            // Wraps the frame counter; at 8 frames per second a full cycle of 4 frames takes half
            // a second.
            if (_flagAnimation > _flagAnimationNum)
                _flagAnimation = 0;

            var index = (int)_flagAnimation % _flagAnimationNum;

            if (kingdom.IsRandom)
            {
                _imgFlag.sprite = _randomFlags[index];
            }
            else
            {
                // The sheet is laid out frame by frame: frame 2 of kingdom 3 with 12 kingdoms is
                // sprite 3 - 1 + 2 * 12 = 26. AI kingdoms always show frame 0.
                _imgFlag.sprite = isPlayerKingdom ? _flags[kingdom.Id - 1 + index * _flagKingdomNum] : _flags[kingdom.Id - 1];
            }
            _imgMask.gameObject.SetActive(isPlayerKingdom);
        }
        else
        {
            _imgFlag.sprite = _empty;
            _imgMask.gameObject.SetActive(false);
        }

        _glow.gameObject.SetActive(IsSelectable);
    }

    public void LateUpdate()
    {
        transform.FindChild("txtScore").gameObject.SetActive(GameInstance.DebugMode);
        if (GameInstance.DebugMode)
        {
            // Shows force score, gold and food in three colours for debugging.
            transform.FindChild("txtScore").GetComponent<Text>().text = string.Format("<color=red>{0}</color>/<color=orange>{1}</color>:<color=lime>{2}</color>", City.ForceScore, City.Gold, City.Food);
        }
    }
}
