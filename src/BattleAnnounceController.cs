/*
 * Plays a short announcement of the current battle stage each time the object is enabled. It plays
 * the attached audio, sets the text for the stage, and hides the object again once more than one
 * second has passed.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Logic;


public class BattleAnnounceController : MonoBehaviour {
    private float StayTime = 1f;
    private float stayTimeCount = 0f;
    public void OnEnable() {
        _showAnnounce();
    }

    void Update() {
        stayTimeCount += Time.deltaTime;
        if (stayTimeCount > StayTime) {
            gameObject.SetActive(false);
        }
    }

    private void _showAnnounce() {
        this.GetComponent<AudioSource>().Play();
        if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.Deployment) {
            this.GetComponentInChildren<Text>().text = "开始部署阶段";
        }
        else if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.AttackTurn) {
            this.GetComponentInChildren<Text>().text = "<color='red'>攻击势力战略</color>";
        }
        else if (BattleLogic.CurrentBattle.CurrentStage == BattleStage.DefenceTurn) {
            this.GetComponentInChildren<Text>().text = "<color='blue'>防守势力战略</color>";
        }
        // Resetting here restarts the one-second countdown on every enable, so a re-enabled object
        // does not hide on its first frame.
        stayTimeCount = 0;
    }
    



}
