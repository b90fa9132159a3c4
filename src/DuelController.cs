/*
 * Runs the opening and closing of a duel scene. Start widens the camera to a 180 field of view and
 * Update eases it back; once it is close, the left general's greeting starts the duel through
 * DuelScene.StartDuel. FinalizeDuel is reached from DuelScene when a side has lost. It stores the
 * winner and loser, then chains talk callbacks through checkWeapon, checkArmor and over. over ends
 * the duel, unloads this scene and hands control back to the fight.
 */
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;

public class DuelController : MonoBehaviour
{
    public GameObject DuelCamera;
    private bool _showingDuel;
    private Camera _camera;
    private float _normalFieldOfView;
    void Awake()
    {
        // DuelScene's static references must be set before other components use them, so Init runs
        // here in Awake.
        DuelScene.Init();
        _camera = DuelCamera.GetComponent<Camera>();
    }

    void Start()
    {
        DuelScene.UI_Skills.gameObject.SetActive(false);
        _normalFieldOfView = _camera.fieldOfView;
        // Sets the wide starting view for the zoom. The normal value is saved first so Update can
        // ease back to it.
        _camera.fieldOfView = 180;
        _showingDuel = true;
    }

    void Update()
    {
        if (_showingDuel)
        {
            // Each frame moves the view by the fraction Time.deltaTime of the remaining gap, about
            // 1/60 at 60 fps. The zoom slows as it nears the target, and only the 0.5 threshold
            // below ends it.
            _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _normalFieldOfView, Time.deltaTime);
            if (Mathf.Abs(_camera.fieldOfView - _normalFieldOfView) < 0.5f)
            {
                // Cleared first so the greeting and StartDuel run only once.
                _showingDuel = false;
                DuelScene.LeftGeneralUI.Talk("{MYNAME}在此,汝胆敢独斗,实勇气可嘉!", DuelScene.StartDuel);
            }
        }
    }

    /// <summary>
    /// Set by FinalizeDuel and read by the equipment callbacks and over, so FinalizeDuel must run
    /// before any of them.
    /// </summary>
    DuelSide winSide;
    DuelSide loseSide;
    FightArmy winner;
    FightArmy loser;
    public void FinalizeDuel()
    {
        loseSide = DuelLogic.LoseSide;
        loser = DuelLogic.GetFightArmyBySide(loseSide);

        winSide = DuelLogic.GetOpponentDuelSide(loseSide);
        winner = DuelLogic.GetFightArmyBySide(winSide);

        var loseGeneralCtrl = DuelScene.GetGeneralControllerBySide(loseSide);
        var loseGeneralUI = DuelScene.GetGeneralUIControllerBySide(loseSide);
        var winGeneralUI = DuelScene.GetGeneralUIControllerBySide(winSide);

        // The loser leader's status picks the closing line. Death and capture go on to the
        // equipment checks, while flight and leaving go straight to over. Any other status starts
        // no talk and calls nothing further.
        switch (loser.Leader.Status)
        {
            case FightUnitStatus.Dead:
                loseGeneralCtrl.Die();
                winGeneralUI.Talk("如此武艺,如插标卖首尔!", checkWeapon, 3f);
                break;
            case FightUnitStatus.Capture:
                loseGeneralUI.Talk("事已至此,我愿归降,追随将军共保明主!", checkWeapon, 3f);
                break;
            case FightUnitStatus.Flee:
                winGeneralUI.Talk("无胆鼠辈,今日且暂寄你项上人头!", over, 3f);
                break;
            case FightUnitStatus.Leave:
                loseGeneralUI.Talk("来日方长,不如双方暂时罢兵,改日再战!", over, 3f);
                break;
        }
    }

    private void checkWeapon()
    {
        var battleArmy = loser.BattleArmy;
        var loseGeneral = battleArmy.General;
        var weapon = loseGeneral.GetWeapon();
        var winGeneral = winner.BattleArmy.General;
        // An item is offered only when the losing corps is AI-controlled and the weapon is
        // special. Otherwise the armor check follows directly.
        if (battleArmy.Corps.IsAI && weapon.IsSpecial())
        {
            string desc = string.Format("从<color=red>{0}</color>身上发现神兵利器<color=orange>{1}</color>,是否装备给<color=lime>{2}</color>? (当前兵器<color=lime>{3}</color>) ",
                loseGeneral.Name,
                weapon.Name,
                winGeneral.Name,
                winGeneral.GetWeapon().Name);
            // Accepting runs getWeapon and declining runs checkArmor, so both paths reach the
            // armor step.
            GameUI.ShowConfirmBox(desc, getWeapon, checkArmor, GameUI.GetEquipmentImage(weapon.Id));
        }
        else
        {
            checkArmor();
        }
    }

    void getWeapon()
    {
        var loseGeneral = loser.BattleArmy.General;
        var winGeneral = winner.BattleArmy.General;
        GeneralLogic.GiveEquipment(loseGeneral, winGeneral);
        checkArmor();
    }

    void checkArmor()
    {
        var battleArmy = loser.BattleArmy;
        var loseGeneral = battleArmy.General;
        var armor = loser.BattleArmy.General.GetArmor();
        var winGeneral = winner.BattleArmy.General;
        if (battleArmy.Corps.IsAI && armor.IsSpecial())
        {
            string desc = string.Format("从<color=red>{0}</color>身上发现绝世防具<color=orange>{1}</color>,是否装备给<color=lime>{2}</color>? (当前防具<color=lime>{3}</color>) ",
                loseGeneral.Name,
                armor.Name,
                winGeneral.Name,
                winGeneral.GetArmor().Name);
            // Accepting runs getArmor and declining runs over, so both paths end the duel.
            GameUI.ShowConfirmBox(desc, getArmor, over, GameUI.GetEquipmentImage(armor.Id));
        }
        else
        {
            over();
        }
    }

    private void getArmor()
    {
        var loseGeneral = loser.BattleArmy.General;
        var winGeneral = winner.BattleArmy.General;
        // Passes true here, unlike the weapon transfer in getWeapon.
        GeneralLogic.GiveEquipment(loseGeneral, winGeneral, true);
        over();
    }

    private void over()
    {
        DuelLogic.EndDuel();
        SceneHelper.Unload("Duel");
        // Searches the root objects of the loaded Fight scene for FightRoot, reactivates its Fight
        // child and tells it to resume.
        foreach (var o in UnityEngine.SceneManagement.SceneManager.GetSceneByName("Fight").GetRootGameObjects())
        {
            if (o.name == "FightRoot")
            {
                var fightTrans = o.transform.FindChild("Fight");
                fightTrans.gameObject.SetActive(true);
                fightTrans.GetComponent<FightController>().BackToFight();
            }
        }
    }
}
