/*
 * Lists the active kingdoms as buttons for a diplomacy choice and writes the chosen one into the
 * parent DominationController's command. ShowForDiplomacy rebuilds one button per kingdom in score
 * order, with its flag, city and general counts and alliance months. Clicking an enabled button
 * sets TargetCommand.TargetKingdom and advances with NextStep. Hide destroys the buttons and
 * animates the panel out.
 */
using System.Linq;
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 国家选择控制器
/// </summary>
public class KingdomSelectController : MonoBehaviour
{
    private DominationController _domination;
    /// <summary>
    /// 显示位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(0, 10);
    private GameObject[] _kingdomButtons;
    private Sprite[] _flags;
    const string KINGDOM_PREFIX = "kingdom";
    private void Awake()
    {
        // The parent DominationController holds the command being built and is told to advance
        // after a choice.
        _domination = GetComponentInParent<DominationController>();
    }
    /// <summary>
    /// 选择盟国界面,用于劝和
    /// </summary>
    public void ShowForDiplomacy()
    {
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
        // Old buttons are destroyed first so that opening the panel again doesn't stack rows.
        _destroyKingdomButtons();
        var gamePlay = GameData.GetGamePlay();
        // Flags are loaded per scenario and indexed by kingdom Id minus one, so Id 1 uses the
        // first sprite.
        _flags = AlleriaUnity.LoadAll<Sprite>(@"Scenario/KingdomFlags" + gamePlay.ScenarioId, true);
        //获取所有可用势力
        var kingdoms = GameData.GetAllActiveKingdomsByScore();
        var playerKingdom = gamePlay.PlayerKingdom;
        _kingdomButtons = new GameObject[kingdoms.Length];
        for (int i = 0; i < kingdoms.Length; i++)
        {
            var kingdom = kingdoms[i];
            // Rows are laid 32 units apart downward from y 150, so the fourth kingdom (index 3)
            // sits at y 54.
            var btnKingdom = AlleriaUnity.Instantiate<GameObject>("Main/btnKingdomSelect", transform, new Vector2(0, 150 - i * 32), true);
            btnKingdom.name = KINGDOM_PREFIX + kingdom.Id;
            btnKingdom.transform.FindChild("imgFlag").GetComponent<Image>().sprite = _flags[kingdom.Id - 1];
            btnKingdom.transform.FindChild("txtName").GetComponent<Text>().text = kingdom.Name;
            btnKingdom.transform.FindChild("txtCityNum").GetComponent<Text>().text = "x " + kingdom.GetCities().Length;
            btnKingdom.transform.FindChild("txtGeneralNum").GetComponent<Text>().text = "x " + kingdom.GetGenerals().Length;
            // Looks up the player's diplomacy entry toward this kingdom; null means there is none.
            var diplomacy = playerKingdom.Diplomacies.Where(d => d.TargetKingdomId == kingdom.Id).FirstOrDefault();
            btnKingdom.transform.FindChild("txtAlliance").GetComponent<Text>().text = "同盟 "
                + (diplomacy == null ? "--" : diplomacy.LeftMonths + "个月");
            //如果是自己,或者有同盟关系是不允许选择的
            btnKingdom.GetComponent<Button>().interactable = kingdom != playerKingdom && diplomacy == null;
            // Every button gets the handler, but disabled buttons (the player's own kingdom or one
            // with a diplomacy entry) can't fire it.
            btnKingdom.GetComponent<Button>().onClick.AddListener(_selectKingdom);
            _kingdomButtons[i] = btnKingdom;
        }
    }
    /// <summary>
    /// 选择了国家
    /// </summary>
    private void _selectKingdom()
    {
        var currSelect = EventSystem.current.currentSelectedGameObject;
        // The kingdom Id is parsed back from the button name built with KINGDOM_PREFIX.
        short kingdomId = short.Parse(currSelect.name.Substring(KINGDOM_PREFIX.Length));
        _domination.TargetCommand.TargetKingdom =  GameData.GetKingdomById(kingdomId);
        // NextStep is called without hiding this panel here.
        _domination.NextStep();
    }

    /// <summary>
    /// 隐藏界面
    /// </summary>
    public void Hide()
    {
        _destroyKingdomButtons();
        // Unlike GeneralSelectController.Hide, the panel leaves with a move-out animation.
        GameUI.MoveOut(gameObject, Vector2.up, true);
    }

    /// <summary>
    /// 删除势力按钮
    /// </summary>
    private void _destroyKingdomButtons()
    {
        if (_kingdomButtons != null)
        {
            foreach (var btn in _kingdomButtons)
            {
                // Destroys each row; the array is replaced on the next ShowForDiplomacy.
                DestroyObject(btn);
            }
        }
    }
}
