/*
 * Runs the fight scene's state machine through FightLogic.CurrentFight.Status: formation choice,
 * Prepare, Fight, Pause, Duel and End. Button clicks on the field and the info panel call Pause
 * and Resume. Resume moves between states, and Update advances time, announces AI command changes,
 * and checks for an ended fight or a duel challenge. A duel hides this object and loads the Duel
 * scene, and BackToFight returns to Pause.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Logic;
using Game.AI;
using Game;
using Game.Core;
using Game.Data;
using UnityEngine.SceneManagement;

public class FightController : MonoBehaviour {
	bool _musicPlay;
	FightCommand _aiCurrentCommand;

	void Awake() {
		// Awake fills FightScene's static references before any Start runs, including this class's
		// own Start.
		FightScene.Init ();
	}

	void Start() {
		FightScene.HideFightInfo();
		
		Transform field = FightScene.FightField.Find("Background");
		field.GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>("Fight/fightback" + FightLogic.CurrentFight.Field.Id);
		FightScene.FightField.GetComponent<Button>().onClick.AddListener(Pause);
		FightScene.FightInfo.Find("Resume").GetComponent<Button>().onClick.AddListener(Resume);

		// The background is mirrored when the player defends, so the player's side matches the
		// left-hand panel.
		if(FightLogic.CurrentFight.PlayerSide == FightSide.Defender) {
			Vector3 localScale = field.localScale;
			localScale.x *= -1;
			field.localScale = localScale;
		}

		_aiCurrentCommand = FightCommand.None;
		_musicPlay = true;

		// A player defending a castle gets a fixed formation and the fight starts at once, while
		// otherwise the formation picker is shown first.
		if(FightLogic.CurrentFight.PlayerSide == FightSide.Defender && FightLogic.CurrentFight.Terrain == TerrainType.Castle) {
			SelectFormat((int)FightFormat.ChangedYan);
		}
		else {
			FightScene.FightFormat.localPosition = Vector2.zero;
			FightScene.FightFormat.gameObject.SetActive(true);
		}
	}

	void Update() {
		GameUI.ToggleAudio(gameObject,_musicPlay);
		if(FightLogic.CurrentFight.Status == FightStatus.Fight) {
			FightLogic.CurrentFight.Time += Time.deltaTime;
			FightCommand aiCommand = AIMethod.Fight_AICommand();

			// A line is spoken only when the AI command changes, not each frame. Starting from
			// None makes the first real command announce itself.
			if(_aiCurrentCommand != aiCommand) {
				showAICommandChange(aiCommand);
				_aiCurrentCommand = aiCommand;
			}

			string endMessage;
			if(FightLogic.TestEndFight(out endMessage)) {
				FightLogic.CurrentFight.Status = FightStatus.End;
				FightScene.ShowFightInfo(endMessage);
			}
			else {
				bool defenderChallenge = FightArmyLogic.HasStrategy(FightLogic.CurrentFight.Defender,FightStrategy.Challenge);
				bool attackerChallenge = FightArmyLogic.HasStrategy(FightLogic.CurrentFight.Attacker,FightStrategy.Challenge);
				// A Challenge strategy on either army halts the fight. The duel itself starts only
				// when the player presses Resume on the info panel.
				if(defenderChallenge || attackerChallenge) {
					FightLogic.CurrentFight.Status = FightStatus.Duel;
					GameUI.PlaySound(gameObject,"Duel/Enter");
					FightScene.ShowFightInfo("武将单挑");
				}
			}
		}
	}

	public void SelectFormat(int format) {
		FightScene.FightFormat.gameObject.SetActive(false);
		FightLogic.CurrentFight.PlayerArmy.Format = (FightFormat)format;
		// The AI picks its formation only after the player's choice is stored.
		FightLogic.CurrentFight.AIArmy.Format = AIMethod.Fight_AI_SelectFormat();
		FightScene.CommandCtrl.Show();
		_startFight();
	}

	public void Pause() {
		if(FightLogic.CurrentFight.Status == FightStatus.Fight) {
			FightLogic.CurrentFight.Status = FightStatus.Pause;
			FightScene.ShowFightInfo("战斗暂停");
		}
	}

	public  void Resume() {
		// End and Duel are checked separately from the Pause and Prepare branch below.
		if(FightLogic.CurrentFight.Status == FightStatus.End) {
			_endFight();
		}
		if(FightLogic.CurrentFight.Status == FightStatus.Duel) {
			startDuel();
		}
		else if(FightLogic.CurrentFight.Status == FightStatus.Pause) {
			FightScene.HideFightInfo();
			FightScene.CommandCtrl.HideStrategy();
			FightLogic.CurrentFight.Status = FightStatus.Fight;
		}
		else if(FightLogic.CurrentFight.Status == FightStatus.Prepare) {
			FightScene.HideFightInfo();
			FightLogic.CurrentFight.Status = FightStatus.Fight;
			// Prepare is the first Resume after _startFight, and it begins the first turn.
			FightLogic.StartTurn();
		}
	}

	/// <summary>
	/// Attacker units are generated and drawn before defender units. Status ends as Prepare, and
	/// Resume moves it to Fight.
	/// </summary>
	void _startFight() {
		FightArmyLogic.GenerateUnits(FightLogic.CurrentFight.Attacker);
		foreach (FightUnit unit in FightLogic.CurrentFight.Attacker.Units) {
			GameObject obj = AlleriaUnity.Instantiate<GameObject>("Fight/FightUnit",FightScene.FightField);
			FightUnitController ctrl = obj.GetComponent<FightUnitController>();
			ctrl.Show(unit);
		}
		
		FightArmyLogic.GenerateUnits(FightLogic.CurrentFight.Defender);
		foreach (FightUnit unit in FightLogic.CurrentFight.Defender.Units) {
			GameObject obj = AlleriaUnity.Instantiate<GameObject>("Fight/FightUnit",FightScene.FightField);
			FightUnitController ctrl = obj.GetComponent<FightUnitController>();
			ctrl.Show(unit);
		}

		AIMethod.Fight_AIPrepare();

		FightScene.Talk(FightSide.Attacker,"各位将士,准备战斗!");

		FightLogic.CurrentFight.Status = FightStatus.Prepare;
		FightScene.ShowFightInfo ("准备战斗");
	}

	void _endFight() {
		FightLogic.FinalizeFight();
		SceneHelper.Unload("Fight");
		// BattleInstance.EndFight runs only if the loaded Battle scene has a root named
		// BattleRoot.
		foreach (var obj in SceneManager.GetSceneByName("Battle").GetRootGameObjects()) {
			if(obj.name == "BattleRoot") {
				BattleInstance.EndFight();
			}
		}
	}

	void startDuel() {
		DuelLogic.MakeDuel(FightLogic.CurrentFight.PlayerArmy,FightLogic.CurrentFight.AIArmy);
		_musicPlay = false;
		// Music is stopped and this object is hidden until BackToFight re-enables both.
		gameObject.SetActive(false);
		SceneHelper.ToScene("Duel",false);
	}

	void showAICommandChange(FightCommand newAICommand) {
		FightSide side = FightLogic.CurrentFight.AiSide;
		// Commands with no case below keep this default line.
		string message = "全军扎住阵脚，静观其变！";
		switch (newAICommand) {
		case FightCommand.Defence:
			message = "主将陷入包围，全军回援！";	
			break;
		case FightCommand.Flee:
			message = "今日恐非你对手，走为上！";	
			break;
		case FightCommand.Forward:
			message = "我军已占优势，全军出击！";	
			break;
		}

		FightScene.Talk(side,message);
	}

	public void BackToFight() {
		_musicPlay = true;
		gameObject.SetActive(true);
		SceneHelper.Unload("Duel");
		// Returns to Pause so the player must press Resume before the fight continues.
		FightLogic.CurrentFight.Status = FightStatus.Pause;
		FightScene.ShowFightInfo("单挑结束");
	}

	void ShowSetting() {
		GameUI.ShowSetting();
	}
}
