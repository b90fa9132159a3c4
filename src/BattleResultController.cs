/*
 * Fills and shows the end-of-battle summary panel, then returns to the main scene on Close. Show
 * places the panel, scales it in and fills the Attacker and Defender sections with bindResult from
 * BattleLogic.CurrentBattle. The Close button, wired in Awake, sets the play status before fading
 * to Main.
 */
using System.Linq;
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultController : MonoBehaviour
{
    #region 各种结果
    private void Awake()
    {
        transform.FindChild("Close").GetComponent<Button>().onClick.AddListener(_backToMain);
    }

    public void Show()
    {
        transform.localPosition = new Vector2(0, 44);
        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);

        var attacker = transform.FindChild("Attacker");
        bindResult(attacker, BattleLogic.CurrentBattle.AttackCorps);

        var defender = transform.FindChild("Defender");
        bindResult(defender, BattleLogic.CurrentBattle.DefendCorps);
    }

    private void bindResult(Transform trans, BattleCorps corps)
    {
        trans.FindChild("Name").GetComponent<Text>().text = corps.Leader.General.GetKingdom().Name;
        // Compares the battle's WinSide with this corps' side to choose the victory or defeat
        // label.
        trans.FindChild("Result/Text").GetComponent<Text>().text = BattleLogic.CurrentBattle.WinSide == corps.Side ? "胜利" : "失败";
        // Losses are summed over every army of the corps. The two lines below count the armies
        // whose status is Dead or Captured.
        trans.FindChild("LoseArmy/Text").GetComponent<Text>().text = corps.AllArmies.Sum(a => a.LoseArmy).ToString();
        trans.FindChild("DieGeneral/Text").GetComponent<Text>().text = corps.AllArmies.Count(a => a.Status == ArmyStatus.Dead).ToString();
        trans.FindChild("CaptureGeneral/Text").GetComponent<Text>().text = corps.AllArmies.Count(a => a.Status == ArmyStatus.Captured).ToString();
    }

    private void _backToMain()
    {
        GameData.GetGamePlay().Status = GamePlayStatus.BattleToMain;
        GameUI.FadeOut("Main");
    }
    #endregion
}
