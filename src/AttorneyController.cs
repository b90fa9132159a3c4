/*
 * Lets the player assign the kingdom's command points among four city-development counters and set
 * three automatic-action toggles, all held on the shared attorney record of the current game. Show
 * loads the record into the widgets and restricts toggles by the city's buildings, then LateUpdate
 * copies the widgets back into the record every frame. The confirm button hands control to the
 * enclosing domination flow's next step. Show must run after Awake, since Awake resolves every
 * child widget.
 */
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class AttorneyController : MonoBehaviour
{
    /// <summary>
    /// Resolved from a parent in Awake; the confirm button advances this controller's steps.
    /// </summary>
    private DominationController _domination;
    private Game.Data.Attorney _attorney;
    private Text _totalCommand;
    private CounterController _farm;
    private CounterController _commercial;
    private CounterController _development;
    private CounterController _antiDisaster;
    private Toggle _autoCure;
    private Toggle _autoStudy;
    private Toggle _autoRecruit;
    /// <summary>
    /// Anchored position the panel slides to when shown.
    /// </summary>
    public Vector2 ShowPosition = new Vector2(0, 10);
	private void Awake()
    {
        var gamePlay = Game.GameData.GetGamePlay();
        _attorney = gamePlay.Attorney;

        _totalCommand = transform.Find("TotalCommand").GetComponent<Text>();
        _farm = transform.Find("Farm/Counter").GetComponent<CounterController>();
        _commercial = transform.Find("Commercial/Counter").GetComponent<CounterController>();
        _development = transform.Find("Development/Counter").GetComponent<CounterController>();
        _antiDisaster = transform.Find("AntiDisaster/Counter").GetComponent<CounterController>();
        _autoCure = transform.Find("AutoCure").GetComponent<Toggle>();
        _autoStudy = transform.Find("AutoStudy").GetComponent<Toggle>();
        _autoRecruit = transform.Find("AutoRecruit").GetComponent<Toggle>();
        transform.Find("Confirm").GetComponent<Button>().onClick.AddListener(_confirm);
        _domination = GetComponentInParent<DominationController>();
	}

    public void Show(Game.Data.City currentCity)
    {
        // Recomputes the total on every Show, so the figure follows the player kingdom's current
        // state rather than a stored value.
        _attorney.TotalCommand = KingdomLogic.GetCommandCount(Game.GameData.GetGamePlay().PlayerKingdom);

        _totalCommand.text = _attorney.TotalCommand.ToString();

        _farm.CurrentValue = _attorney.FarmCommand;
        _commercial.CurrentValue = _attorney.CommercialCommand;
        _development.CurrentValue = _attorney.DevelopmentCommand;
        _antiDisaster.CurrentValue = _attorney.AntiDisasterCommand;
        // All four counters share one check: an increment is allowed only while unassigned
        // commands remain, e.g. a LeftCommand of 0 blocks every plus button.
        _farm.OnAdd = _development.OnAdd = _commercial.OnAdd = _antiDisaster.OnAdd = () => { return _attorney.LeftCommand > 0; };

        var hasHospital = currentCity.HasMarket(Game.Data.CityMarket.Hospital);
        var hasSchool = currentCity.HasMarket(Game.Data.CityMarket.School);

        // Clears a saved auto-cure choice when this city has no hospital, e.g. true becomes false,
        // and the toggle is disabled below so it can't be re-enabled.
        _attorney.AutoCure &= hasHospital;
        _attorney.AutoStudy &= hasSchool;
        _autoCure.interactable = hasHospital;
        _autoStudy.interactable = hasSchool;
        _autoCure.isOn = _attorney.AutoCure;
        _autoStudy.isOn = _attorney.AutoStudy;
        _autoRecruit.isOn = _attorney.AutoRecruit;

        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
    }

    public void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.up, true);
    }

    /// <summary>
    /// Writes every widget back into the record each frame, so LeftCommand and the OnAdd checks
    /// always see the values currently on screen.
    /// </summary>
    private void LateUpdate()
    {
        _attorney.FarmCommand = _farm.CurrentValue;
        _attorney.CommercialCommand = _commercial.CurrentValue;
        _attorney.DevelopmentCommand = _development.CurrentValue;
        _attorney.AntiDisasterCommand = _antiDisaster.CurrentValue;
        _attorney.AutoCure = _autoCure.isOn;
        _attorney.AutoStudy = _autoStudy.isOn;
        _attorney.AutoRecruit = _autoRecruit.isOn;

        transform.Find("Search/Count").GetComponent<Text>().text = _attorney.LeftCommand.ToString();
    }

    private void _confirm()
    {
        _domination.NextStep();
    }
}
