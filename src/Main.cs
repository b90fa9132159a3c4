/*
 * Drives the strategy map as a chain of callbacks: a turn starts a month, plays its events one
 * message at a time, then walks the kingdoms in score order, letting AI kingdoms act through event
 * messages and giving the player control until their commands run out. Progress (status, kingdom
 * index, command count, year, month) lives in the shared game play object, while the event list
 * and its index are fields reused by the month and kingdom loops. Each message's callback runs the
 * next step, so nothing advances until it is dismissed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game;
using Game.AI;
using Game.Data;
using Game.Logic;
using Game.Core;

public class Main : MonoBehaviour
{
	/*--------------------------------------
	* main data
	 * ------------------------------------*/
	public City SelectedCity;

	private GamePlay _gamePlay;
	/// <summary>
	/// Active kingdoms sorted by score and refreshed each StartTurn; CurrentKingdomIndex indexes
	/// into this array, so its order is the order in which kingdoms act.
	/// </summary>
	private Kingdom[] _kingdoms;
	/// <summary>
	/// Events being shown by _performMonthEvents or _performKingdomEvents, with _currentEventIndex
	/// pointing at the next one; both are reset before each new sequence.
	/// </summary>
	private GameEvent[] _events;
	private int _currentEventIndex;
	
	//components
	private Transform _imgHeader;
	private Transform _imgHelp;
	private Transform _palDomination;
	private Transform _palResult;
	private Transform _palBack;
	private DominationController _domination;
	private ResultController _result;
	
	public bool MusicPlay { get; set; }
	
	/*--------------------------------------
	 * main method
	 * ------------------------------------*/

	public void Awake()
	{
		GameData.StartDemoGamePlay(3, 1);

		GameUI.InitGameUI();

		_gamePlay = GameData.GetGamePlay();
		MusicPlay = true;

		_imgHeader = transform.FindChild("imgHeader");
		_imgHelp = transform.FindChild("imgHelp");
		_palDomination = transform.FindChild("palDomination");
		_palResult = transform.FindChild("palResult");
		_palBack = transform.FindChild("palBack");
		_domination = transform.GetComponentInChildren<DominationController>();
		_result = transform.GetComponentInChildren<ResultController>();
	}

	private void Start()
	{
		_palDomination.gameObject.SetActive(false);
		_palResult.gameObject.SetActive(false);

		// StartTurn is invoked by name after half a second, so renaming that method breaks this
		// call without a compile error.
		Invoke("StartTurn", 0.5f);

		GameUI.FadeIn();
	}

	private void Update()
	{
		//toggle music
		GameUI.ToggleAudio(gameObject, MusicPlay);

		//toggle debug
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.F1))
		{
			GameInstance.DebugMode = !GameInstance.DebugMode;	
		}
	}


	//--------------------- turn -------------------------
	/// <summary>
	 /// 分为以下几步
	 /// 1.我方战斗
	 /// 2.我方战局 
	 /// 3.敌方决策 -> 敌方战斗->我方
	/// </summary>
	public void StartTurn()
	{
		//update header
		UpdateHeader();
		// Re-read every turn so kingdoms that are no longer active drop out; a single remaining
		// kingdom means it has won.
		_kingdoms = GameData.GetAllActiveKingdomsByScore();

		//win
		if (_kingdoms.Length == 1)
		{
			_win(_kingdoms[0]);
		}
		//lose
		else if (_gamePlay.PlayerKingdom.Status != KingdomStatus.Running)
		{
			_lose();
		}
		else
		{
			_toggleSeasonMap();

			//1
			if (_gamePlay.Status == GamePlayStatus.LoadingGame)
			{
				// A freshly loaded game is checked and adapted once, then goes straight to the
				// player's commands without replaying the month's events.
				GamePlayLogic.CheckAndAdapt(_gamePlay);
				_gamePlay.Status = GamePlayStatus.Running;
				PlayMyTurn();
			}
			else if (_gamePlay.Status == GamePlayStatus.BattleToMain)
			{
				// Returning from a battle: as attacker the player resumes their command phase, as
				// defender the battle result becomes a one-event list played by
				// _performKingdomEvents, which then moves on to the next kingdom.
				_gamePlay.Status = GamePlayStatus.Running;
				Action callBack = null;
				if (BattleLogic.CurrentBattle.PlayerSide == BattleSide.Attack)
				{
					callBack = PlayMyTurn;
				}
				else if (BattleLogic.CurrentBattle.PlayerSide == BattleSide.Defence)
				{
					_events = new[] {GameEventLogic.GetBattleResultEvent(BattleLogic.CurrentBattle)};
					_currentEventIndex = 0;
					callBack = _performKingdomEvents;
				}
				//target extinct
				if (BattleLogic.CurrentBattle.TargetKingdom.Status == KingdomStatus.Extinct)
				{
					var killEvent = new GameEvent(GameEventType.Extinct, "势力灭亡")
					{
						Description =
							string.Format("{0}退出历史舞台,永远消逝在历史的长河中!", GameUI.FormatDanger(BattleLogic.CurrentBattle.TargetKingdom.Name))
					};
					// If the battle wiped out the target kingdom, its extinction message comes
					// first and the chosen callback runs when it is dismissed.
					_result.ShowMonthEventMessage(killEvent, callBack);
				}
				else
				{
					callBack();
				}

			}
			//turn
			else
			{
				//monthly events
				_gamePlay.CurrentKingdomIndex = 0;
				// A new month resets the kingdom index, fetches the month's events and, in month
				// 1, shows a year-opening message before the events play.
				_currentEventIndex = 0;
				_events = GamePlayLogic.StartMonth(_gamePlay);
				UpdateHelp("<color=lime>月度事件开始</color>");

				if (_gamePlay.Month == 1)
				{
					var strongestKingdom = _kingdoms.OrderByDescending(k => k.Score).First().Name;
					// Last of a descending order is the lowest score: with scores 90, 60 and 30
					// the strongest is the 90 kingdom and the weakest the 30 one.
					var weakestKingdom = _kingdoms.OrderByDescending(k => k.Score).Last().Name;
					_result.ShowMessage(
						string.Format("公元{0}年开始了,各地群雄并起,当前国内最大势力是:{2} 最弱势力是:{3}", 
						GameUI.FormatWarning(_gamePlay.Year), 
						GameUI.FormatWarning(_gamePlay.Month), GameUI.FormatSuccess(strongestKingdom), GameUI.FormatDanger(weakestKingdom)),
						_performMonthEvents);
				}
				else
				{
					_performMonthEvents();
				}
			}
		}

	}
	
	//monthly events
	private void _performMonthEvents()
	{
		// Each event is performed before its message appears, and the message's close callback
		// re-enters this method, so events play one at a time; once the list is exhausted the
		// kingdom turns begin.
		if (_currentEventIndex >= _events.Length)
		{
			PlayTurn();
		}
		else
		{
			var current = _events[_currentEventIndex];
			//execute event
			GameEventLogic.Perform(current);
			_currentEventIndex += 1;
			_result.ShowMonthEventMessage(current, _performMonthEvents);
		}
	}
	//player
	public void PlayTurn()
	{
		//month end
		if (_gamePlay.CurrentKingdomIndex >= _kingdoms.Length)
		{
			// Past the last kingdom the month ends and StartTurn begins the next one.
			GamePlayLogic.NextMonth(_gamePlay);
			StartTurn();
		}
		//my turn
		else if (_kingdoms[_gamePlay.CurrentKingdomIndex] == _gamePlay.PlayerKingdom)
		{
			// At the player's slot the command count is refilled and the loop stops, waiting for a
			// city selection.
			_gamePlay.CommandCount = KingdomLogic.GetCommandCount(_gamePlay.PlayerKingdom);
			StartMyTurn();
		}
		else
		{
			//kingdom turn
			var kingdom = _kingdoms[_gamePlay.CurrentKingdomIndex];
			if (kingdom.Status == KingdomStatus.Running)
			{
				UpdateHelp("<color=lime>" + kingdom.Name + "</color> 战略中...");
				_result.ShowKingdomMessage(kingdom);
				_gamePlay.CommandCount = KingdomLogic.GetCommandCount(kingdom);
				_events = AIMethod.Kingdom_Domination(kingdom, _gamePlay);
				_currentEventIndex = 0;
				_performKingdomEvents();
			}
			else
			{
				// Kingdoms that are not running are skipped by advancing the index and recursing.
				_gamePlay.CurrentKingdomIndex += 1;
				PlayTurn();
			}
		}
	}

	private void _performKingdomEvents()
	{
		if (_currentEventIndex >= _events.Length)
		{
			// After a kingdom's last event the next kingdom plays after 0.6 seconds, again invoked
			// by name.
			_gamePlay.CurrentKingdomIndex += 1;
			Invoke("PlayTurn", 0.6f);
		}
		else
		{
			var current = _events[_currentEventIndex];
			_currentEventIndex += 1;

			//attack player
			if (current.Type == GameEventType.AttackPlayerCity)
			{
				var battle = current.Result as Battle;
				// An attack on a player city sets up the defence battle and, once its message
				// closes, fades out to the battle scene instead of continuing this loop.
				BattleLogic.StartMyDefenceBattle(battle);
				_result.ShowKingdomEventMessage(current, ShowBattleScene);
			}
			else
			{
				_result.ShowKingdomEventMessage(current, _performKingdomEvents);
			}
		}
	}
	
	//----------------------- my turn ----------------------
	/// <summary>
	 /// 有command 的前提下，判断是否为可选中的势力城市，
	 /// 如果是，则显示command，隐藏 help
	 /// 否则 选择 command
	 /// 最终 选择 sub order command , 或者点击 order 进行执行
	/// </summary>
	public void StartMyTurn()
	{
		_result.Hide();
		SelectCity();
	}

	//wait to play
	public void PlayMyTurn()
	{
		//my turn over 
		if (_gamePlay.CommandCount <= 0)
		{
			// With no commands left the player's turn ends: panels close, the game is autosaved
			// and the next kingdom plays.
			_result.Hide();
			_domination.Hide();
			GameData.AutoSaveGamePlay();
			_gamePlay.CurrentKingdomIndex += 1;
			PlayTurn();
		}
		//play command
		else if (SelectedCity != null)
		{
			// With a city still selected its order panel reopens for the next command; with no
			// selection nothing happens until SelectCity is called.
			_result.Hide();
			SelectCity(SelectedCity);
		}
	}

	//select
	public void SelectCity(City city = null)
	{
		SelectedCity = city;
		// Orders are offered only for cities the player owns; any other selection, or none, hides
		// the panel and prompts for a city.
		if (SelectedCity != null && _gamePlay.PlayerKingdom.HasCity(SelectedCity))
		{
			_domination.ShowOrder(SelectedCity);
		}
		else
		{
			_domination.Hide();
			UpdateHelp("<color=lime>请选择您管辖的城市</color>");
		}
		UpdateHeader();
	}

	//--------------------- ui update -------------------
	public void UpdateHelp(string msg = null, Action click = null)
	{
		// Text priority is an explicit message, then the selected city's ownership status, then
		// the remaining command count.
		var content = "您还有<color=lime>" + _gamePlay.CommandCount + "</color>个命令书,请选择城市";
		if (!string.IsNullOrEmpty(msg))
		{
			content = msg;
		}
		//update domination
		else if (SelectedCity != null)
		{
			if (_gamePlay.PlayerKingdom.HasCity(SelectedCity))
			{
				content = string.Format("<color=green>{0}</color> 等待您下达命令!", SelectedCity.Name);
			}
			else
			{
				content = string.Format("<color=brown>{0}</color> 不是您的城市!", SelectedCity.Name);
			}
		}
		_imgHelp.GetChild(0).GetComponent<Text>().text = content;

		var btn = _imgHelp.GetComponent<Button>();
		// Listeners are cleared on every call so a click runs only the latest action, or nothing
		// when click is null.
		btn.onClick.RemoveAllListeners();
		if (click != null)
		{
			btn.onClick.AddListener(click.Invoke);
		}
	}
	

	public void UpdateHeader()
	{
		_imgHeader.FindChild("txtYear").GetComponent<Text>().text = _gamePlay.Year.ToString();
		_imgHeader.FindChild("txtMonth").GetComponent<Text>().text = _gamePlay.Month.ToString();
		_imgHeader.FindChild("txtScenarioName").GetComponent<Text>().text = _gamePlay.ScenarioName;

		if (SelectedCity != null)
		{
			_imgHeader.FindChild("txtCityName").GetComponent<Text>().text = SelectedCity.Name;
			var kingdom = SelectedCity.GetKingdom();
			_imgHeader.FindChild("txtKingName").GetComponent<Text>().text = kingdom != null ? kingdom.Name : "";
		}
		else
		{
			_imgHeader.FindChild("txtCityName").GetComponent<Text>().text = "";
			_imgHeader.FindChild("txtKingName").GetComponent<Text>().text = "";
		}
		_imgHeader.FindChild("txtCommandNum").GetComponent<Text>().text =
			_gamePlay.CommandCount >= 0 ? _gamePlay.CommandCount.ToString() : "";
	}
	
	
	//----------------------- scene management ---------------------
	public void ShowTitleScene()
	{
		GameUI.FadeOut("Title");
	}

	public void ShowBattleScene()
	{
		GameUI.FadeOut("Battle");
	}

	public void ShowSetting()
	{
		GameUI.ShowSetting();
	}
	//------------------------ private part ---------------------

	/// <summary>
	 /// 季节变换
	/// </summary>
	private void _toggleSeasonMap()
	{
		// The background sprite path ends in the season's numeric value, so value 2 loads
		// Main/WorldMap2.
		_palBack.GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>("Main/WorldMap" + (int)GamePlayLogic.GetSeason(_gamePlay));
	}
	
	//win
	private void _win(Kingdom winner)
	{
		var winEvent = new GameEvent(GameEventType.Win, "全国统一")
		{
			Description =
				string.Format("{0}于{1}年{2}月,扫荡群雄,统一华夏,当前统治度 {3} !", 
				GameUI.FormatSuccess(winner.Name), _gamePlay.Year, _gamePlay.Month, GameUI.FormatWarning(CoreMethod.Kingdom_GetDominationRate(winner)))
		};
		// The win message leads to the End scene, while the loss message below returns to the
		// Title scene.
		_result.ShowMonthEventMessage(winEvent, _ending);
	}

	private void _lose()
	{
		var loseEvent = new GameEvent(GameEventType.Lose, "势力灭亡")
		{
			Description =
				string.Format("{0}于{1}年{2}月被其他势力灭亡,退出历史舞台!", GameUI.FormatDanger(_gamePlay.PlayerKingdom.Name), _gamePlay.Year, _gamePlay.Month)
		};

		_result.ShowMonthEventMessage(loseEvent, ShowTitleScene);
	}

	//ending
	private void _ending()
	{
		GameUI.FadeOut("End");
	}
}
