/*
 * Drives the player's fight command panel: general portraits, unit counts, strategy status icons,
 * per-unit-type command buttons and the strategy menu. LateUpdate redraws counts and button states
 * every frame from FightLogic.CurrentFight, so it sees state the other scripts changed during
 * Update. UI buttons call SendCommand and SendStrategy with string arguments, and these pause and
 * resume the fight through FightScene.FightCtrl. _currentCommands records the last order given to
 * each unit type, and LateUpdate uses it to disable that order's button.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Logic;
using UnityEngine.UI;
using Game;
using System.Linq;
using Game.Core;

public class FightCommandController : MonoBehaviour {
	public Vector2 StrategyShowPosition = new Vector2(-295,201);

	Transform _strategy;

	Transform _generalLeft;

	Transform _generalRight;

	Dictionary<FightUnitType,FightCommand> _currentCommands;

	void Awake() {
		// All panels start hidden until Show is called after a formation is chosen.
		foreach (Transform child in transform) 
			child.gameObject.SetActive(false);

		_currentCommands = new Dictionary<FightUnitType, FightCommand>();
		// Every unit type starts on Wait, matching the initial button state.
		for(FightUnitType type = FightUnitType.General ; type <= FightUnitType.Knife ; type++ ) {
			_currentCommands[type] = FightCommand.Wait;
		}

		_strategy = transform.FindChild("Strategy");
		_generalLeft = transform.FindChild("GeneralLeft");
		_generalRight = transform.FindChild("GeneralRight");
	}

	void Start() {
		_generalLeft.Find("Talk").gameObject.SetActive(false);
		_generalRight.Find("Talk").gameObject.SetActive(false);
	}

	void LateUpdate() {
		FightArmy playerArmy = FightLogic.CurrentFight.PlayerArmy;
		Transform armyInfoLeft = transform.FindChild("ArmyInfoLeft");
		_refreshArmyInfo(playerArmy,armyInfoLeft);
		
		FightArmy aiArmy= FightLogic.CurrentFight.AIArmy;
		Transform armyInfoRight = transform.FindChild("ArmyInfoRight");
		_refreshArmyInfo(aiArmy,armyInfoRight);

		Transform armyControl = transform.FindChild("ArmyControl");
		for(FightUnitType type = FightUnitType.General ; type <= FightUnitType.Knife ; type++ ) {
			int amount =FightArmyLogic.GetUnitAmountByType(FightLogic.CurrentFight.PlayerArmy,type,false);
			for(FightCommand command = FightCommand.Wait ; command <= FightCommand.Charge ; command++ ) {
				// Child order must follow the enum values from 1: type 2, command 3 is child 1 of
				// child 1. A button is usable only if that type still has units and the order is
				// not already in effect.
				armyControl.GetChild((int)type - 1).GetChild((int)command - 1).GetComponent<Button>().interactable = ((amount > 0) && !(_currentCommands[type] == command));
			}
		}
		Button backButton = armyControl.FindChild("General/Back").GetComponent<Button>();
		// Narrows what the loop above just set: the back order also needs the fight to have
		// reached turn 6.
		backButton.interactable = backButton.interactable && FightLogic.CurrentFight.Turn >= 6;

		_strategy.FindChild("TotalPoint").GetComponent<Text>().text = "战术值 " + FightLogic.CurrentFight.PlayerArmy.StrategyPoint ;
		for(FightStrategy strategy = FightStrategy.Stop ; strategy <= FightStrategy.Raise ; strategy++ ) {
			// Each strategy button is enabled while the army has at least that strategy's point
			// cost.
			_strategy.FindChild("Skill" + (int)strategy).GetComponent<Button>().interactable = FightLogic.CurrentFight.PlayerArmy.StrategyPoint >= CoreMethod.Fight_GetStrategyCost(strategy);
		}
	}

	void _refreshArmyInfo(FightArmy army, Transform armyInfo) {
		for(FightUnitType type = FightUnitType.General ; type <= FightUnitType.Knife ; type++ ) {
			Transform unit = armyInfo.GetChild((int)type - 1);

			unit.FindChild("Amount").GetComponent<Text>().text = FightArmyLogic.GetUnitAmountByType(army,type,false).ToString();
			
			FightStrategyInfo[] strategies = army.Strategies.Where(s =>s.UnitType == type).ToArray();
			
			// At most two active strategies per unit type are shown, in Status1 and Status2, and
			// any beyond the second are not displayed.
			for(int j = 0 ; j < 2 ; j++ ) {
				Transform strategy = unit.FindChild("Status" + (j + 1));
				if(strategies.Length > j) {
					// The sprite and punch animation are applied only when the icon first appears,
					// so the pop plays once instead of every frame.
					if(!strategy.gameObject.activeSelf) {
						strategy.gameObject.SetActive(true);
						strategy.GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>( "Fight/Strategy"  + (int)strategies[j].Strategy);
						iTweenHelper.PunchScale(strategy.gameObject, Vector3.one * 0.9f,2f,0f,true);
					}
				}
				else {
					strategy.gameObject.SetActive(false);
					iTweenHelper.StopiTween(strategy.gameObject);
				}
			}
		}
	}

	public void Show() {
		foreach (Transform child in transform) 
			child.gameObject.SetActive(true);

		Fight fight = FightLogic.CurrentFight;
		FightArmy playerArmy = fight.PlayerArmy;
		_generalLeft.FindChild("General").GetComponent<Image>().sprite = GameUI.GetGeneralImage(playerArmy.BattleArmy.General.Id);
		_generalLeft.FindChild("Name").GetComponent<Text>().text = playerArmy.BattleArmy.General.Name;
		_generalLeft.FindChild("Force").GetComponent<Text>().text = "武 " + playerArmy.BattleArmy.General.Force;
		_generalLeft.FindChild("Intelligence").GetComponent<Text>().text = "智 " + playerArmy.BattleArmy.General.Intelligence;
		_generalLeft.FindChild("Loyal").GetComponent<Text>().text = "忠 " + playerArmy.BattleArmy.General.Loyal;

		FightArmy aiArmy = fight.AIArmy;
		_generalRight.FindChild("General").GetComponent<Image>().sprite = GameUI.GetGeneralImage(aiArmy.BattleArmy.General.Id);
		_generalRight.FindChild("Name").GetComponent<Text>().text = aiArmy.BattleArmy.General.Name;
		_generalRight.FindChild("Force").GetComponent<Text>().text = aiArmy.BattleArmy.General.Force + " 武";
		_generalRight.FindChild("Intelligence").GetComponent<Text>().text = aiArmy.BattleArmy.General.Intelligence + " 智";
		// An AI general with loyalty exactly 100 shows "--" instead of a number.
		_generalRight.FindChild("Loyal").GetComponent<Text>().text = ((aiArmy.BattleArmy.General.Loyal == 100) ? "--" :  aiArmy.BattleArmy.General.Loyal.ToString()) + " 忠";

		// The Raise strategy button appears only when the player's general has intelligence of at
		// least 93.
		_strategy.FindChild("Skill" + (int)FightStrategy.Raise).gameObject.SetActive((FightLogic.CurrentFight.PlayerArmy.BattleArmy.General.Intelligence >= 93));
	}

	public void SendCommand(string commandStr) {
		// Expects "unitType:command" as two integers, such as "2:3". A malformed string makes
		// int.Parse throw.
		string[] parts = commandStr.Split(':');
		FightUnitType unitType = (FightUnitType)int.Parse(parts[0]);
		FightCommand command = (FightCommand)int.Parse(parts[1]);

		// The fight is paused for every command, not only for strategies.
		FightScene.FightCtrl.Pause();
		// Strategy opens the strategy menu instead of becoming a unit order. The matching Resume
		// comes from SendStrategy.
		if(command == FightCommand.Strategy) {
			_strategy.gameObject.SetActive(true);
			_strategy.localPosition = StrategyShowPosition;
		}
		else {
			var units = FightLogic.CurrentFight.PlayerArmy.Units.Where(u => u.Type == unitType);
			foreach(var unit in units)
				unit.Command = command;
			// Recorded after the units are updated so LateUpdate greys out the now-current button.
			_currentCommands[unitType] = command;
		}
	}
	
	public void SendStrategy(string strategy) {
		HideStrategy();
		FightStrategy strategyMethod = (FightStrategy)int.Parse (strategy);
		// Resume exits the Pause state that SendCommand entered.
		FightArmyLogic.UseStrategy(FightLogic.CurrentFight.PlayerArmy,strategyMethod);	
		FightScene.FightCtrl.Resume();
	}

	public void HideStrategy() {
		_strategy.gameObject.SetActive(false);
	}

	public void Talk(FightSide side,string message, float delay = 0f) {
		// The delay lets a reply line, such as an opponent's answer, appear after the first
		// speaker.
		AlleriaUnity.Invoke(this,() => _talk(side,message),delay);
	}

	void _talk(FightSide side,string message) {
		// The player's general is always drawn on the left panel and the AI's on the right.
		Transform general = (FightLogic.CurrentFight.PlayerSide == side) ? _generalLeft : _generalRight;
		Transform talk = general.Find("Talk");
		talk.gameObject.SetActive(true);
		// Scale is reset before ScaleFrom so a bubble still shrunk from an earlier talk animates
		// from zero to full size again.
		talk.localScale = Vector3.one;
		iTweenHelper.ScaleFrom(talk.gameObject,Vector3.zero,0.4f);
		talk.GetComponentInChildren<MessageController>().ShowMessage(message,null,2f);
	}
}
