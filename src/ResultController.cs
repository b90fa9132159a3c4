/*
 * Shows a message panel with a speaker face and, for some calls, an event or result image with a
 * sound, then moves the game on through a stored _nextAction. Each public Show method sets
 * _needClick, _showingResult and _nextAction, calls _show to reset the panel, and starts the text
 * on MessageController. The flow ends in _endMessage, reached either by a timer as long as the
 * sound or, when a click is needed, through _waitMessage followed by a left click in Update. For
 * commands, _nextAction is _nextStep, which hides the panel and hands control back.
 */
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class ResultController : MonoBehaviour
{
	Transform _imgMessage;
	Transform _imgResult;
	Transform _imgClick;
	Transform _btnOK;
	Transform _btnCancel;

	Main _main;
	AudioClip _sound;

	/// <summary>
	/// When true, _startShowMessage gives the text _waitMessage as its completion callback, so the
	/// player must click to go on.
	/// </summary>
	bool _needClick;
	Command _currentCommand;
	/// <summary>
	/// _endMessage acts only when this is not End, and _waitMessage acts only while it is Showing,
	/// so a late timer or a second click cannot run _nextAction twice.
	/// </summary>
	ResultStatus _showingResult;
	DominationController _domination;
	MessageController _message;
	Action _nextAction;

	// Use this for initialization
	public void Awake () {
		_imgMessage = transform.FindChild("imgMessage");
		_message = _imgMessage.GetComponentInChildren<MessageController>();
		_imgResult = transform.FindChild("imgResult");
		_imgClick = transform.FindChild("imgClick");
		_btnOK =transform.FindChild("btnOK");
		_btnCancel = transform.FindChild("btnCancel");
        
		_main = transform.GetComponentInParent<Main>();
		// OK always runs _nextStep. The command views also store _nextStep as _nextAction for
		// their timed or clicked ending.
		_btnOK.GetComponent<Button>().onClick.AddListener (_nextStep);
		_domination = transform.parent.GetComponentInChildren<DominationController>();
	}

	void Start () {}
	void Update () 
	{
		// A click counts only after _waitMessage has set WaitClick and the message text has
		// finished showing.
		if (Input.GetMouseButtonDown (0) && _needClick && _showingResult == ResultStatus.WaitClick && !_message.Showing)
		{
			_endMessage();
		}
	}

	public void Hide()
	{
		gameObject.SetActiveWithChildren (false);
	}
		
	public void ShowMessage(string message, Action nextAction)
	{
		_needClick = true;
		_showingResult = ResultStatus.Showing;
		_nextAction = nextAction;

		_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = AlleriaUnity.Load<Sprite> ("Face/people" + GameMath.Rand (0, 9));
		_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = "各地民众";
		_show ();
		_startShowMessage (message);
	}

	/// <summary>
	/// _needClick starts false, so the text runs without a callback. After the sound's length,
	/// _waitMessage turns on click waiting. A General result speaks as itself, except for the
	/// MysticalGeneral type.
	/// </summary>
	public void ShowMonthEventMessage(GameEvent eve, Action nextAction){
		_needClick = false;
		_nextAction = nextAction;
		_showingResult = ResultStatus.Showing;
		_show ();
		// Music is muted while the event sound plays. _waitMessage or _endMessage turns it back
		// on.
		_main.MusicPlay = false;
		if (eve.Result is General && eve.Type != GameEventType.MysticalGeneral) {
			General g = eve.Result as General;
			_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = GameUI.GetGeneralImage (g.Id);
			_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = g.Name;
		} else {
			_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = AlleriaUnity.Load<Sprite> ("Face/people" + GameMath.Rand (0, 9));
			_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = "各地民众";
		}
		_startShowMessage (eve.Description);
			
		GameUI.ScaleIn (_imgResult.gameObject);
		// The image and sound paths are keyed by the numeric event type.
		Sprite image = AlleriaUnity.Load<Sprite>("Main/Event/image" + (int)eve.Type);
		_imgResult.GetComponent<Image> ().sprite = image;
		_sound = AlleriaUnity.Load<AudioClip>("Main/Event/sound" + (int)eve.Type);
		// Stop cuts off any clip still playing from an earlier showing before the new one starts.
		_imgResult.GetComponent<AudioSource> ().Stop ();	
		_imgResult.GetComponent<AudioSource> ().PlayOneShot (_sound);
		_main.UpdateHelp ("<color=lime>"+eve.Name+"</color>");
		Invoke ("_waitMessage", _sound.length);
	}

	/// <summary>
	/// No click is needed here: _endMessage runs once the sound has played, so the next action
	/// fires by itself. For the three attack types, Result is read as a Battle and the attacking
	/// leader speaks.
	/// </summary>
	public void ShowKingdomEventMessage(GameEvent eve, Action nextAction){
		_needClick = false;
		_nextAction = nextAction;
		_showingResult = ResultStatus.Showing;
		_show ();
		_main.MusicPlay = false;
		General general = null;
		if (eve.Type == GameEventType.AttackOtherCity || eve.Type == GameEventType.AttackSuccess ||eve.Type == GameEventType.AttackFail) {
			Battle battle = eve.Result as Battle;
			general = battle.AttackCorps.Leader.General;
		} 

		if (general != null) {
			_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = GameUI.GetGeneralImage (general.Id);
			_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = general.Name;
		} else {
			_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = AlleriaUnity.Load<Sprite> ("Face/people" + GameMath.Rand (0, 9));
			_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = "各地民众";
		}

		GameUI.ScaleIn (_imgResult.gameObject);
		Sprite image = AlleriaUnity.Load<Sprite>("Main/Event/image" + (int)eve.Type);
		_imgResult.GetComponent<Image> ().sprite = image;
		_sound = AlleriaUnity.Load<AudioClip>("Main/Event/sound" + (int)eve.Type);
		_imgResult.GetComponent<AudioSource> ().Stop ();	
		_imgResult.GetComponent<AudioSource> ().PlayOneShot (_sound);
		_main.UpdateHelp ("<color=lime>"+eve.Name+"</color>");
		_startShowMessage (eve.Description);
		// Invoke finds the method by its name string, so renaming _endMessage would leave this
		// timer calling nothing.
		Invoke ("_endMessage", _sound.length);
	}

	/// <summary>
	/// _nextAction is null and no click is awaited, so the king's strategy notice stays up until
	/// another call replaces it.
	/// </summary>
	public void ShowKingdomMessage(Kingdom kingdom)
	{
		_needClick = false;
		_showingResult = ResultStatus.Showing;
		_nextAction = null;

		General king = kingdom.GetKing ();
		_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = GameUI.GetGeneralImage (king.Id);
		_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = king.Name;
		_show ();
		_startShowMessage (GameUI.FormatSuccess (kingdom.Name) + "战略中!");
	}

	/// <summary>
	/// Cancel's listeners are cleared first so only the latest cancel handler runs. OK runs
	/// _nextStep through the listener added in Awake.
	/// </summary>
	public void ShowCommandConfirm(Command command, UnityAction cancel)
	{
		_needClick = false;
		_currentCommand = command;
		_nextAction = _nextStep;
		_showingResult = ResultStatus.Showing;

		General general = command.CurrentGeneral;
		_btnCancel.GetComponent<Button>().onClick.RemoveAllListeners();
        _btnCancel.GetComponent<Button>().onClick.AddListener(cancel);
		_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = GameUI.GetGeneralImage (general.Id);
		_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = general.Name;
        _startShowMessage (command.Description);
        _main.UpdateHelp("<color=orange>请确认命令是否执行?</color>");
		_show ();

		// These must come after _show, which hides both buttons.
		_btnOK.gameObject.SetActive (true);
		_btnCancel.gameObject.SetActive (true);
	}

	/// <summary>
	/// LoadAny is given both the order's own path and its parent order's path for the image and the
	/// sound. The view ends after the sound's length through _endMessage, which then runs
	/// _nextStep.
	/// </summary>
	public void ShowCommandProcessing(Command command)
	{
		_needClick = false;
		_currentCommand = command;
		_nextAction = _nextStep;
		_showingResult = ResultStatus.Showing;

		_show ();
		_main.MusicPlay = false;
		GameUI.ScaleIn (_imgResult.gameObject);
		Sprite image = AlleriaUnity.LoadAny<Sprite>("Main/Result/image" + _currentCommand.Order.Id, "Main/Result/image" + _currentCommand.Order.ParentID);
		_imgResult.GetComponent<Image> ().sprite = image;
		_sound = AlleriaUnity.LoadAny<AudioClip> ("Main/Result/sound" + _currentCommand.Order.Id, "Main/Result/sound" + _currentCommand.Order.ParentID);
		_imgResult.GetComponent<AudioSource> ().PlayOneShot (_sound);
        _main.UpdateHelp("<color=lime>" + _currentCommand.Order.Name + "</color> 任务执行中...");

		Invoke ("_endMessage", _sound.length);
	}

	/// <summary>
	/// Waits for the result text to finish and then for a click before _nextStep runs.
	/// </summary>
	public void ShowCommandResult(Command command)
	{
		_needClick = true;
		_currentCommand = command;
		_showingResult = ResultStatus.Showing;
		_nextAction = _nextStep;

		_imgMessage.FindChild ("imgGeneralFace").GetComponent<Image> ().sprite = GameUI.GetGeneralImage (_currentCommand.CurrentGeneral.Id);
		_imgMessage.FindChild ("txtGeneralName").GetComponent<Text> ().text = _currentCommand.CurrentGeneral.Name;
		_show ();
		_startShowMessage (command.ResultDescription);
	}

	#region 控制方法
	/// <summary>
	/// Resets the panel to message only, with the buttons, result image and click prompt hidden.
	/// Callers switch on what they need after this.
	/// </summary>
	void _show()
	{
		gameObject.SetActive (true);
		_btnOK.gameObject.SetActive (false);
		_btnCancel.gameObject.SetActive (false);

		_imgResult.gameObject.SetActive (false);
		_imgMessage.gameObject.SetActive (true);
		_imgClick.gameObject.SetActive (false);
	}

	void _endMessage()
	{
		if (_showingResult != ResultStatus.End) {
			_showingResult = ResultStatus.End;
			_main.MusicPlay = true;
			if (_nextAction != null)
				_nextAction ();
		}
	}

	/// <summary>
	/// Shows the click prompt and switches the state so that Update's click check can end the
	/// message.
	/// </summary>
	void _waitMessage()
	{	
		if (_showingResult == ResultStatus.Showing) {
			_needClick = true;
			_showingResult = ResultStatus.WaitClick;
			_main.MusicPlay = true;
			_imgClick.gameObject.SetActive (true);
			_imgClick.GetComponent<Animation>().Show ();
		}
	}

	/// <summary>
	/// A Completed command hands control back to Main for the player's turn. Otherwise the header
	/// is refreshed and DominationController takes its next step.
	/// </summary>
	void _nextStep()
	{
		Hide ();
		if (_currentCommand.Completed) {
			_main.PlayMyTurn ();
		} else {
			_main.UpdateHeader ();
			_domination.NextStep ();
		}
	}

	/// <summary>
	/// With a click needed, the end of the text leads to _waitMessage. Otherwise a timer or a later
	/// call ends the showing.
	/// </summary>
	void _startShowMessage(string message)
	{		
		if (_needClick)
			_message.ShowMessage(message, _waitMessage);
		else
			_message.ShowMessage(message, null);
    }
    #endregion

    /// <summary>
    /// End is the default value, so a fresh controller counts as having no message in progress.
    /// </summary>
    enum ResultStatus
	{
		End, Showing, WaitClick
	}
}
