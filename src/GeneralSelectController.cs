/*
 * Shows a paged list of generals and lets the player pick one or several of them, or, in
 * army-adjust mode, share a city's reserve troops among them. The result goes back through a
 * callback. ShowForSelect filters and sorts the input into _displayGenerals and resets the page
 * and the selection. _addGeneralButtons then builds one button per general for the current page,
 * and the prev/next buttons rebuild it. Clicks go to _selectGeneral, which either toggles an Id or
 * confirms at once. confirmSelect hides the panel and passes the chosen generals to the stored
 * callback. In army-adjust mode, sliders call _changeGeneralArmy, which moves soldiers between the
 * city's Redif pool and each general.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 武将选择控制器
/// </summary>
public class GeneralSelectController : MonoBehaviour
{
    /// <summary>武将的筛选方式</summary>
    public GeneralFilter Filter;
    /// <summary>
    /// Each button's name is this prefix plus the general's Id, and _selectGeneral strips the
    /// prefix to parse the Id back, so the two must agree.
    /// </summary>
    const string GENERAL_PREFIX = "general";

    private GeneralSelectMode _selectMode;
    private City _currentCity;
    /// <summary>
    /// Filtered and sorted copy of the generals passed to ShowForSelect; each page is a slice of
    /// it.
    /// </summary>
    private General[] _displayGenerals;
    /// <summary>
    /// Holds only the current page's buttons and is rebuilt on every page change.
    /// </summary>
    private GameObject[] _btnGenerals;
    private System.Action<General[]> _onSelect;
    /// <summary>
    /// Rows per page, and also the most generals that can be selected in Multiple mode.
    /// </summary>
    const int PAGE_SIZE = 10;
    /// <summary>
    /// Vertical spacing between rows: with a top y of 133, row index 3 sits at 133 - 3 × 30 = 43.
    /// </summary>
    const float ITEM_HEIGHT = 30f;
    private int _pageIndex = 0;
    private Transform _prev;
    private Transform _next;
    private Transform _confirm;
    private Transform _imgRedif;
    /// <summary>
    /// Selected general Ids, kept across page changes so that picks on other pages survive and are
    /// marked again when their page is shown.
    /// </summary>
    private List<short> _selectGeneralIds;
    /// <summary>
    /// 显示位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(0, 10);
    private Vector2 _topPoint = new Vector2(8.5f, 133f);

    /// <summary>
    /// 指定落单武将根据这个属性进行排序
    /// </summary>
    public string OrderProperty = "Loyal";
    /// <summary>
    /// 是否倒序
    /// </summary>
    public bool OrderDesc = false;

    /// <summary>
    /// Wires the page and confirm buttons and starts hidden; the panel appears only through
    /// ShowForSelect.
    /// </summary>
    private void Awake()
    {
        // Resets the filter on every Awake, so a value set in the inspector is replaced by All.
        Filter = GeneralFilter.All;
        _selectMode = GeneralSelectMode.Single;
        _prev = this.transform.FindChild("Prev");
        _next = this.transform.FindChild("Next");
        _confirm = this.transform.FindChild("Confirm");
        _prev.GetComponent<Button>().onClick.AddListener(prevPage);
        _next.GetComponent<Button>().onClick.AddListener(nextPage);
        _confirm.GetComponent<Button>().onClick.AddListener(confirmSelect);
        _imgRedif = transform.FindChild("imgRedif");
        gameObject.SetActive(false);
    }
    /// <summary>
    /// 选择武将
    /// </summary>
    /// <param name="generals">准备的武将集合</param>
    /// <param name="onSelect">确认后会调用该事件,参数是选择的武将</param>
    /// <param name="mode">武将选择方式</param>
    public void ShowForSelect(General[] generals, System.Action<General[]> onSelect, GeneralSelectMode mode = GeneralSelectMode.Single)
    {
        // With nothing to show, the panel stays closed and the callback gets an empty array at
        // once.
        if (generals == null || generals.Length == 0)
        {
            if (onSelect != null) onSelect(new General[0]);
        }
        else
        {
            GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
            this._selectMode = mode;
            _onSelect = onSelect;
            _selectGeneralIds = new List<short>();
            // Filtering runs before sorting, so only the generals that will be shown are sorted.
            _displayGenerals = GeneralLogic.FilterGenerals(generals, Filter);
            _orderGenerals();
            // Paging buttons appear only when there is more than one page, i.e. with 11 or more
            // generals.
            _prev.gameObject.SetActive(_displayGenerals.Length > PAGE_SIZE);
            _next.gameObject.SetActive(_displayGenerals.Length > PAGE_SIZE);
            _pageIndex = 0;
            // Single mode confirms on click, so only the other modes need a Confirm button.
            _confirm.gameObject.SetActive(_selectMode != GeneralSelectMode.Single);
            bool isArmyAdjust = _selectMode == GeneralSelectMode.ArmyAdjust;
            _imgRedif.gameObject.SetActive(isArmyAdjust);
            // The Redif display needs _currentCity, which only ShowForArmyAdjustment sets.
            if (isArmyAdjust) _updateRedif();
            _addGeneralButtons();
        }
    }
    /// <summary>
    /// 调整武将军队
    /// </summary>
    /// <param name="city">调整的城池</param>
    /// <param name="onSelect">设置完成回调</param>
    public void ShowForArmyAdjustment(City city, System.Action<General[]> onSelect)
    {
        _currentCity = city;
        // The city's own generals are shown in ArmyAdjust mode, where the city's Redif pool feeds
        // the sliders.
        ShowForSelect(_currentCity.GetGenerals(), onSelect, GeneralSelectMode.ArmyAdjust);
    }
    /// <summary>
    /// 隐藏界面
    /// </summary>
    public void Hide()
    {
        // Destroys the buttons and deactivates at once, with no move-out animation.
        _clearAllButtons();
        this.gameObject.SetActive(false);
    }
    #region Private Methods
    /// <summary>
    /// Rebuilds the current page by destroying the old buttons and laying out up to PAGE_SIZE rows
    /// from _topPoint downward. For 23 generals, page index 2 shows items 20 to 22.
    /// </summary>
    private void _addGeneralButtons()
    {
        _clearAllButtons();
        bool isArmyAdjust = _selectMode == GeneralSelectMode.ArmyAdjust;
        var pageGenerals = _displayGenerals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();
        _btnGenerals = new GameObject[pageGenerals.Length];
        for (int i = 0; i < pageGenerals.Length; i++)
        {
            var general = pageGenerals[i];
            var btnGeneral = AlleriaUnity.Instantiate<GameObject>("Main/btnGeneral", transform, new Vector2(_topPoint.x, _topPoint.y - ITEM_HEIGHT * i), true);
            btnGeneral.name = GENERAL_PREFIX + pageGenerals[i].Id;
            btnGeneral.transform.FindChild("Face").GetComponent<Image>().sprite = GameUI.GetGeneralImage(general.Id);
            btnGeneral.transform.FindChild("txtName").GetComponent<Text>().text = string.Format("<color=lime>{0}</color>", general.Name);
            btnGeneral.transform.FindChild("txtLevel").GetComponent<Text>().text = general.Level.ToString();
            btnGeneral.transform.FindChild("txtStamina").GetComponent<Text>().text = GameUI.FormatStamina(general.CurrentStamina, general.Stamina);
            btnGeneral.transform.FindChild("txtForce").GetComponent<Text>().text = GameUI.FormatProperty(general.Force);
            btnGeneral.transform.FindChild("txtIntelligence").GetComponent<Text>().text = GameUI.FormatProperty(general.Intelligence);
            btnGeneral.transform.FindChild("txtMorality").GetComponent<Text>().text = GameUI.FormatProperty(general.Morality);
            // A loyalty of exactly 100 is shown as "--".
            btnGeneral.transform.FindChild("txtLoyal").GetComponent<Text>().text = general.Loyal == 100 ? "--" : GameUI.FormatProperty(general.Loyal);
            btnGeneral.transform.FindChild("txtArmy").GetComponent<Text>().text = general.Army.ToString();
            btnGeneral.transform.FindChild("txtAramyType").GetComponent<Text>().text = general.ArmyType.GetDescription();
            btnGeneral.GetComponent<Button>().onClick.AddListener(_selectGeneral);
            if (_selectMode == GeneralSelectMode.Multiple)
            {
                // In Multiple mode, rows already in the selection are marked; the selection may
                // come from an earlier visit to this page.
                _markButtonSelected(btnGeneral, _selectGeneralIds.Contains(general.Id));
            }
            else
            {
                _markButtonSelected(btnGeneral, false);
            }
            btnGeneral.transform.FindChild("txtArmy").gameObject.SetActive(!isArmyAdjust);
            // In army-adjust mode rows can't be clicked; the slider replaces the army count and is
            // the only input.
            btnGeneral.GetComponent<Button>().interactable = !isArmyAdjust;
            btnGeneral.transform.FindChild("sliderInt").gameObject.SetActive(isArmyAdjust);
            if (isArmyAdjust)
            {
                var slider = btnGeneral.transform.FindChild("sliderInt").GetComponent<SliderBar>();
                // The slider moves in steps of 100 between 0 and 1000, starting at the general's
                // current army. Data carries the general so _changeGeneralArmy knows whom to
                // update.
                slider.Step = 100;
                slider.MaxValue = 1000;
                slider.CurrentValue = general.Army;
                slider.MinValue = 0;
                slider.ValueChange = _changeGeneralArmy;
                slider.Data = general;
            }
            _btnGenerals[i] = btnGeneral;
        }
        if (_selectMode == GeneralSelectMode.Multiple)
        {
            // In Multiple mode, Confirm needs at least one selected general.
            _confirm.GetComponent<Button>().interactable = _selectGeneralIds.Count > 0;
        }
        else
        {
            _confirm.GetComponent<Button>().interactable = true;
        }
        _prev.GetComponent<Button>().interactable = _pageIndex > 0;
        // Next stays enabled while a later page has items. With 23 generals on page index 2, 3 ×
        // 10 = 30 is not below 23, so Next is disabled.
        _next.GetComponent<Button>().interactable = (_pageIndex + 1) * PAGE_SIZE < _displayGenerals.Length;
    }

    private void prevPage()
    {
        _pageIndex--;
        _addGeneralButtons();
    }
    private void nextPage()
    {
        _pageIndex++;
        _addGeneralButtons();
    }

    private void confirmSelect()
    {
        // Generals are looked up in GameData by Id, in selection order, rather than taken from
        // _displayGenerals. In army-adjust mode nothing is selected, so the callback receives an
        // empty array.
        General[] generals = _selectGeneralIds.Select(g => GameData.GetGeneralById(g)).ToArray();
        // Hide runs before the callback, so a next step that shows this list again keeps it open.
        Hide();
        if (_onSelect != null)
        {
            _onSelect(generals);
        }
    }
    /// <summary>
    /// 清除所有武将按钮
    /// </summary>
    private void _clearAllButtons()
    {
        //如果武将按钮存在,则删除所有的按钮
        if (_btnGenerals != null)
        {
            // DestroyObject removes each button from the scene; the array itself is replaced on
            // the next rebuild.
            for (int i = 0; _btnGenerals != null && i < _btnGenerals.Length; i++)
            {
                DestroyObject(_btnGenerals[i]);
            }
        }
    }
    /// <summary>
    /// 选择武将
    /// </summary>
    private void _selectGeneral()
    {
        // The clicked button is the currently selected UI object, and its name carries the
        // general's Id.
        var currSelect = EventSystem.current.currentSelectedGameObject;
        short generalId = short.Parse(currSelect.name.Substring(GENERAL_PREFIX.Length));
        if (_selectMode == GeneralSelectMode.Multiple)
        {
            //如果是mutiplue模式，需要判断是否已经选择了，如果是则取消选择，不是则添加选择
            if (_selectGeneralIds.Contains(generalId))
            {
                // Clicking an already selected general deselects it.
                _selectGeneralIds.Remove(generalId);
            }
            else if (_selectGeneralIds.Count < PAGE_SIZE)
            {
                // New selections stop at PAGE_SIZE (10), so clicking an unselected general when 10
                // are chosen changes nothing.
                _selectGeneralIds.Add(generalId);
            }
            // The row is marked from the list after the change, so a refused add leaves it
            // unmarked.
            _markButtonSelected(currSelect, _selectGeneralIds.Contains(generalId));
            _confirm.GetComponent<Button>().interactable = _selectGeneralIds.Count > 0;
        }
        else if (_selectMode == GeneralSelectMode.Single)
        {
            //如果是single，直接确认
            _selectGeneralIds.Clear();
            // Single mode replaces any earlier pick with this one and confirms straight away,
            // which closes the panel.
            _selectGeneralIds.Add(generalId);
            confirmSelect();
        }
    }

    /// <summary>
    /// Shows or hides the row's selection image.
    /// </summary>
    private void _markButtonSelected(GameObject button, bool select)
    {
        button.transform.FindChild("imgSelected").gameObject.SetActive(select);
    }

    private void _updateRedif()
    {
        //更新预备队数量
        if (_currentCity != null)
        {
            // Shows how many reserve troops the city has left.
            _imgRedif.FindChild("txtRedif").GetComponent<Text>().text = _currentCity.Redif.ToString();
        }
    }

    /// <summary>
    /// 修改武将兵力时调用
    /// </summary>
    /// <param name="source">sinder</param>
    /// <param name="oldValue">原来的值</param>
    /// <param name="newValue">新的值</param>
    /// <returns>允许修改后的值</returns>
    private int _changeGeneralArmy(SliderBar source, int oldValue, int newValue)
    {
        // A positive change takes troops from Redif and a negative one returns them. For example,
        // with Redif 300 and the slider moving from 200 to 600, the change is 400; 300 - 400 < 0,
        // so the second branch sets the army to 200 + 300 = 500, empties Redif and returns 500.
        int changed = newValue - oldValue;
        // If the pool covers the whole change, the move is accepted as requested.
        if (_currentCity.Redif - changed >= 0)
        {
            _currentCity.Redif -= changed;
            (source.Data as General).Army = newValue;
            _updateRedif();
            return newValue;
        }
        else if (_currentCity.Redif > 0)
        {
            // Partial move: the general takes whatever is left in the pool, so the returned value
            // can fall between slider steps.
            int stepValue = oldValue + _currentCity.Redif;
            (source.Data as General).Army = stepValue;
            _currentCity.Redif = 0;
            _updateRedif();
            return stepValue;
        }
        else
        {
            // With the pool empty and the change not covered, the slider is refused and stays at
            // oldValue.
            return oldValue;
        }
    }

    /// <summary>
    /// 对武将进行排序
    /// </summary>
    private void _orderGenerals()
    {
        // Sorts _displayGenerals by the stat named in OrderProperty, ascending unless OrderDesc is
        // set; an unknown name leaves the filtered order unchanged.
        if (_displayGenerals == null) return;
        if (OrderProperty == "Force")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Force).ToArray() : _displayGenerals.OrderBy(g => g.Force).ToArray();
        }
        else if (OrderProperty == "Intelligence")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Intelligence).ToArray() : _displayGenerals.OrderBy(g => g.Intelligence).ToArray();
        }
        else if (OrderProperty == "Morality")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Morality).ToArray() : _displayGenerals.OrderBy(g => g.Morality).ToArray();
        }
        else if (OrderProperty == "Loyal")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Loyal).ToArray() : _displayGenerals.OrderBy(g => g.Loyal).ToArray();
        }
        else if (OrderProperty == "Level")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Level).ToArray() : _displayGenerals.OrderBy(g => g.Level).ToArray();
        }
        else if (OrderProperty == "Army")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Army).ToArray() : _displayGenerals.OrderBy(g => g.Army).ToArray();
        }
        else if (OrderProperty == "Score")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.Score).ToArray() : _displayGenerals.OrderBy(g => g.Score).ToArray();
        }
        else if (OrderProperty == "CurrentStamina")
        {
            _displayGenerals = OrderDesc ? _displayGenerals.OrderByDescending(g => g.CurrentStamina).ToArray() : _displayGenerals.OrderBy(g => g.CurrentStamina).ToArray();
        }
    }
    #endregion Private Methods
}
