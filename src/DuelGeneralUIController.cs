/*
 * Shows one duel general's portrait, force and stamina bar, plus a speech bubble. Talk fills the
 * {MYNAME} and {OPNAME} placeholders with the two generals' names and calls the given callback
 * when the message ends, which is how duel steps are chained. ShowHurt animates the stamina bar
 * from its current fill to the leader's Amount, then picks a reaction line based on how far it
 * fell.
 */
using System;
using Game;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class DuelGeneralUIController : MonoBehaviour
{
    public DuelSide Side;
    private Transform _talk;
    /// <summary>
    /// Only one pending callback is kept, and each new Talk replaces it.
    /// </summary>
    private Action _callback;

    private void Awake()
    {
        _talk = transform.FindChild("Talk");
    }

    void Start()
    {
        _talk.gameObject.SetActive(false);
        _loadGeneral();
    }

    public void Talk(string message, Action callback = null, float delay = 1.5f)
    {
        _talk.gameObject.SetActive(true);
        _callback = callback;
        var myArmy = DuelLogic.GetFightArmyBySide(Side);
        var opSide = DuelLogic.GetOpponentDuelSide(Side);
        var opArmy = DuelLogic.GetFightArmyBySide(opSide);
        message = message.Replace("{MYNAME}", GameUI.FormatSuccess(myArmy.BattleArmy.General.Name));
        message = message.Replace("{OPNAME}", GameUI.FormatWarning(opArmy.BattleArmy.General.Name));
        _talk.GetComponentInChildren<MessageController>().ShowMessage(message, _endTalk, delay, 0);
    }

    public void ShowHurt()
    {
        var myArmy = DuelLogic.GetFightArmyBySide(Side);
        float stamina = transform.Find("Stamina/Fill").GetComponent<Image>().fillAmount;
        float amount = myArmy.Leader.Amount / 100f;
        // Drop in stamina points, with Amount on a 0 to 100 scale and the bar on 0 to 1. For
        // example, a fill of 0.8 and an Amount of 50 gives 30, which is passed to _endShowHurt
        // when the tween completes.
        var damage = GameMath.Int(100 * stamina - myArmy.Leader.Amount);
        iTweenHelper.AttachiTweenCompleteEvent(gameObject, _endShowHurt, damage);
        iTweenHelper.ValueTo(gameObject, _showStamina, stamina, amount, 1.5f, 0, false, iTween.EaseType.easeInOutExpo);
    }

    private void _showStamina(float amount)
    {
        transform.Find("Stamina/Fill").GetComponent<Image>().fillAmount = amount;
    }

    private void _endShowHurt(object damage)
    {
        var myArmy = DuelLogic.GetFightArmyBySide(Side);
        if (myArmy.Leader.Status != FightUnitStatus.Dead)
        {
            // A drop of 0 draws a taunt and any value up to 10, negatives included, draws no line.
            // Values up to 30, up to 50 and above 50 draw rising praise of the opponent. A dead
            // leader says nothing.
            int value = int.Parse(damage.ToString());
            if (value == 0)
            {
                Talk("汝之微末武艺,早已被我看穿!");
            }
            else if (value <= 10)
            {
            }
            else if (value <= 30)
            {
                Talk("我看你{OPNAME}的武艺不凡,正是我之对手!");
            }
            else if (value <= 50)
            {
                Talk("{OPNAME}的武艺果然名不虚传!");
            }
            else
            {
                Talk("{OPNAME}武艺如此了得,今日我恐非其对手!");
            }
        }
    }

    private void _endTalk()
    {
        _talk.gameObject.SetActive(false);
        if (_callback != null)
        {
            // The callback runs after the bubble is hidden, so it can start another Talk.
            _callback();
        }
    }

    private void _loadGeneral()
    {
        var army = DuelLogic.GetFightArmyBySide(Side);
        // 脸
        transform.Find("Face").GetComponent<Image>().sprite = GameUI.GetGeneralImage(army.BattleArmy.General.Id);
        transform.Find("Face/Name").GetComponent<Text>().text = army.BattleArmy.General.Name;
        transform.Find("Force").GetComponent<Text>().text = "武" + army.BattleArmy.General.Force;
        _showStamina(army.Leader.Amount / 100f);
    }
}
