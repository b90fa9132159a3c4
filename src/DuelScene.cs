/*
 * Holds static references to the duel scene's generals, their UI and the DuelController, and
 * advances the duel turn by turn. Init finds these objects by name and must run first. StartDuel
 * and NextTurn update DuelLogic and then call _action, which either finalizes the duel or asks the
 * current side to act.
 */
using Game.AI;
using Game.Logic;
using UnityEngine;

public static class DuelScene
{
    public static Transform DuelUI;
    public static Transform LeftGeneral;
    public static Transform RightGeneral;
    public static DuelGeneralController LeftGeneralCtrl;
    public static DuelGeneralController RightGeneralCtrl;
    public static DuelController DuelCtrl;
    public static Transform UI_Skills;
    public static DuelGeneralUIController LeftGeneralUI;
    public static DuelGeneralUIController RightGeneralUI;

    public static void Init()
    {
        var trans = GameObject.Find("Generals").transform;
        LeftGeneral = trans.Find("LeftGeneral");
        LeftGeneralCtrl = LeftGeneral.GetComponent<DuelGeneralController>();
        RightGeneral = trans.Find("RightGeneral");
        RightGeneralCtrl = RightGeneral.GetComponent<DuelGeneralController>();

        DuelUI = GameObject.Find("UI/Duel").transform;
        DuelCtrl = DuelUI.GetComponent<DuelController>();
        UI_Skills = DuelUI.Find("Skills");
        LeftGeneralUI = DuelUI.Find("LeftGeneral").GetComponent<DuelGeneralUIController>();
        RightGeneralUI = DuelUI.Find("RightGeneral").GetComponent<DuelGeneralUIController>();
    }

    public static DuelGeneralController GetGeneralControllerBySide(DuelSide side)
    {
        // Any side other than Left maps to the right-hand objects.
        return side == DuelSide.Left ? LeftGeneralCtrl : RightGeneralCtrl;
    }

    public static DuelGeneralUIController GetGeneralUIControllerBySide(DuelSide side)
    {
        return side == DuelSide.Left ? LeftGeneralUI : RightGeneralUI;
    }

    public static void StartDuel()
    {
        DuelLogic.StartDuel();
        _action();
    }

    public static void NextTurn()
    {
        DuelLogic.NextTurn();
        _action();
    }

    static void _action()
    {
        // Checked before every action, so a loss found after any turn ends the duel here.
        if(DuelLogic.GetLoseSide())
        {
            DuelCtrl.FinalizeDuel();
            return;
        }
        // The left side is the player, who acts through the skills panel. The right side's command
        // comes from AIMethod and is passed to its controller as an int.
        if (DuelLogic.CurrentActionSide == DuelSide.Left)
        {
            // 玩家选择招式
            DuelScene.UI_Skills.gameObject.SetActive(true);
        }
        else
        {
            // 电脑自行判断
            var command = AIMethod.Duel_Command(DuelLogic.RightGeneral, DuelLogic.LeftGeneral);
            DuelScene.RightGeneralCtrl.PerformCommand((int)command);
        }
    }
}
