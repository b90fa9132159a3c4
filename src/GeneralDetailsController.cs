/*
 * Lists a city's generals with their stats in pages of up to five rows, and shows the city's Redif
 * and Treasure. Show loads the generals and resets to the first page. PageUp and PageDown move the
 * page index and rebuild the rows, and each rebuild destroys the previous page's rows first.
 * Paging buttons are shown only when there is more than one page.
 */
using Game;
using Game.Data;
using Game.Logic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GeneralDetailsController : MonoBehaviour
{
    static readonly Vector2 TOP_POSITION = new Vector2(-37,105);
    const int PAGE_SIZE = 5;
    const int HEIGHT = 48;

    General[] _generals;
    GameObject[] _btnGenerals;
    Transform _btnPageup;
    Transform _btnPagedown;

    int _pageCount;
    int _pageIndex;

    public Vector2 ShowPosition = new Vector2(100, 65);

    // Use this for initialization
    void Awake()
    {
        _btnPageup = transform.FindChild("btnPageup");
        _btnPagedown = transform.FindChild("btnPagedown");
    }

    public void Show(City city)
    {
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);

        _generals = city.GetGenerals();
        // Ceiling division. 12 generals give 3 pages and 10 give 2. 0 gives 0 pages, with both
        // paging buttons hidden.
        _pageCount = (_generals.Length % PAGE_SIZE == 0) ? _generals.Length / PAGE_SIZE : _generals.Length / PAGE_SIZE + 1;
        _pageIndex = 0;
        _btnPageup.gameObject.SetActive(_pageCount > 1);
        _btnPagedown.gameObject.SetActive(_pageCount > 1);
        _addGeneralButtons();

        transform.FindChild("txtRedif").GetComponent<Text>().text = city.Redif.ToString();
        transform.FindChild("txtTreasure").GetComponent<Text>().text = city.Treasure.ToString();
    }

    public void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.up, true);
    }

    void _addGeneralButtons()
    {
        _clearAllButtons();

        // Page index 1 of 12 generals takes items 5 to 9. The last page can be shorter than
        // PAGE_SIZE.
        var generals = _generals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();
        _btnGenerals = new GameObject[generals.Length];
        for (int i = 0; i < generals.Length; i++)
        {

            // Each row is placed HEIGHT (48) units below the previous one, starting at
            // TOP_POSITION.
            var row = AlleriaUnity.Instantiate<GameObject>("Main/objGeneralDetail", transform,
                new Vector2(TOP_POSITION.x, TOP_POSITION.y - HEIGHT * i), true);

            var general = generals[i];

            row.transform.FindChild("imgFace").GetComponent<Image>().sprite = GameUI.GetGeneralImage(general.Id);
            row.transform.FindChild("txtName").GetComponent<Text>().text = "<color=orange>" + general.Name + "</color>";
            row.transform.FindChild("txtStamina").GetComponent<Text>().text = "<color=lightblue>体</color> " + GameUI.FormatStamina(general.CurrentStamina, general.Stamina);
            row.transform.FindChild("txtForce").GetComponent<Text>().text = "<color=lightblue>武</color> " + GameUI.FormatProperty(general.Force);
            row.transform.FindChild("txtIntelligence").GetComponent<Text>().text = "<color=lightblue>智</color> " + GameUI.FormatProperty(general.Intelligence);
            row.transform.FindChild("txtMorality").GetComponent<Text>().text = "<color=lightblue>德</color> " + GameUI.FormatProperty(general.Morality);
            // A loyalty of exactly 100 is shown as "--" instead of a number.
            row.transform.FindChild("txtLoyal").GetComponent<Text>().text = "<color=lightblue>忠</color> " + (general.Loyal == 100 ? "--" : GameUI.FormatProperty(general.Loyal));
            row.transform.FindChild("txtArmy").GetComponent<Text>().text = "<color=lightblue>" + general.ArmyType.GetDescription() + "</color> " + general.Army;
            row.transform.FindChild("txtLevel").GetComponent<Text>().text = "<color=lightblue>Lv</color> " + general.Level;
            // Experience is shown after integer division by 100; for example, 250 displays as 2.
            row.transform.FindChild("txtExperience").GetComponent<Text>().text = "<color=lightblue>Exp</color> " + general.Experience / 100;
            row.transform.FindChild("Weapon").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(general.GetWeapon().Id);
            row.transform.FindChild("Armor").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(general.GetArmor().Id);

            // Rows for generals without a comment hide the whole comment bubble.
            if(!string.IsNullOrEmpty(general.Comment))
                row.transform.FindChild("Comment/Text").GetComponent<Text>().text = general.Comment;
            else
                row.transform.FindChild("Comment").gameObject.SetActive(false);

            // In debug mode each row also reveals the general's ForceScore.
            if (GameInstance.DebugMode)
            {
                row.transform.FindChild("txtScore").gameObject.SetActive(true);
                row.transform.FindChild("txtScore").GetComponent<Text>().text = general.ForceScore.ToString();
            }

            _btnGenerals[i] = row;
        }

        // Paging buttons are enabled only when a neighbouring page exists. PageUp and PageDown
        // change the index without checks and rely on these flags.
        _btnPageup.GetComponent<Button>().interactable = _pageIndex > 0;
        _btnPagedown.GetComponent<Button>().interactable = _pageIndex < _pageCount - 1;
    }

    void _clearAllButtons()
    {
        // The null check covers the first call, before any rows exist.
        for (int i = 0; _btnGenerals != null && i < _btnGenerals.Length; i++)
        {
            Destroy(_btnGenerals[i]);
        }
    }

    public void PageUp()
    {
        _pageIndex--;
        _addGeneralButtons();
    }

    public void PageDown()
    {
        _pageIndex++;
        _addGeneralButtons();
    }

    void _clickGeneral()
    {
        var button = EventSystem.current.currentSelectedGameObject;
    }
}
