/*
 * Holds static references to the fight scene's transforms and controllers for other scripts to
 * use, and turns strategy events into spoken lines. Init must run first, and FightController.Awake
 * calls it. ShowFightInfo and HideFightInfo keep the info panel and the clickable field exclusive
 * of each other.
 */
using UnityEngine;
using Game.Logic;
using UnityEngine.UI;
using Game.AI;
using Game.Core;

public static class FightScene {
	public static Transform Fight;
	public static Transform FightField;
	public static Transform FightCommand;
	public static Transform FightInfo;
	public static Transform FightFormat;
	public static FightController FightCtrl;
	public static FightCommandController CommandCtrl;

	public static void Init() {
		// Requires a root object named FightRoot, or Find returns null and the next line throws.
		Transform root = GameObject.Find("FightRoot").transform;
		Fight = root.Find("Fight");
		FightField = Fight.Find("FightField");
		FightCommand = Fight.Find("FightCommand");
		FightInfo = Fight.Find("FightInfo");
		FightFormat = root.Find("FightFormat");
		FightCtrl = Fight.GetComponent<FightController>();
		CommandCtrl = FightCommand.GetComponent<FightCommandController>();
		// Each scene load subscribes again, so the handler from an earlier load is dropped first.
		FightArmyLogic.OnUseStrategy -= FightArmyLogic_OnUseStrategy;
		FightArmyLogic.OnUseStrategy += FightArmyLogic_OnUseStrategy;
	}

	static void FightArmyLogic_OnUseStrategy (FightArmy army, FightStrategy strategy, bool success)
	{
		FightArmy opponentArmy = army.OpponentArmy;
		switch(strategy) {
		case FightStrategy.Bomb:
			Talk(army.Side, "神仙难躲一溜烟！");
			break;
		case FightStrategy.Challenge:
			Talk(army.Side, "来将可敢与我单挑？");
			// For Challenge and Stop, the opponent replies one second later, with a line chosen by
			// whether the strategy succeeded.
			Talk(opponentArmy.Side,success ? "你这是自寻死路！" : "匹夫之勇，毫无意义",1f);
			break;
		case FightStrategy.FireArrow:
			Talk(army.Side, "火箭启动！");
			break;
		case FightStrategy.LongBow:
			Talk(army.Side, "强弩启动！");
			break;
		case FightStrategy.Raise:
			Talk(army.Side, "全军奋勇向前！");
			break;
		case FightStrategy.Stop:
			Talk(army.Side, "来将休走！");
			Talk(opponentArmy.Side,success ? "我无法动弹！" : "雕虫小技岂能阻我！",1f);		
			break;
		}
	}

	public static void ShowFightInfo(string message) {
		// Disabling the field button stops a field click from calling Pause while the panel is
		// shown.
		FightField.GetComponent<Button>().interactable = false;
		FightInfo.FindChild("Title").GetComponent<Text>().text = message;
		FightInfo.gameObject.SetActive(true);
	}

	public static void HideFightInfo() {
		FightField.GetComponent<Button>().interactable = true;
		FightInfo.gameObject.SetActive(false);
	}

	public static void Talk(FightSide side, string message, float delay = 0f) {
		CommandCtrl.Talk(side,message,delay);
	}
}
