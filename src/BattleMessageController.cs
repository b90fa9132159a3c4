/*
 * Fills the battle message panel with a general's portrait, two stat lines and a message. Awake
 * caches the child widgets by name. ShowGeneralMessage fills the portrait and stat lines from an
 * army's general, then passes the text to ShowOnlyMessage, which forwards it to the
 * MessageController.
 */
using Game.Data;
using Game.Logic.Message;
using Game.Logic.UI;
using Game.Logic;
using Game.Logic.Path;
using Game.Core;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 显示战场消息管理
/// </summary>
public class BattleMessageController : MonoBehaviour
{
    /// <summary>
    /// 我方武将图像
    /// </summary>
    private Image _imgGeneral;
    /// <summary>
    /// 我方武将信息
    /// </summary>
    private Text _txtGeneralInfo;
    /// <summary>
    /// 我方武将信息2
    /// </summary>
    private Text _txtGeneralInfo2;
    /// <summary>
    /// 我方武将消息
    /// </summary>
    private MessageController _messageController;

    /// <summary>
    /// Child names are fixed, and the widgets are cached here before any show call uses them.
    /// </summary>
    private void Awake()
    {
        _imgGeneral = transform.FindChild("imgGeneral").GetComponent<Image>();
        _txtGeneralInfo = transform.FindChild("txtGeneralInfo").GetComponent<Text>();
        _txtGeneralInfo2 = transform.FindChild("txtGeneralInfo2").GetComponent<Text>();
        _messageController = transform.FindChild("txtMessage").GetComponent<MessageController>();
    }

    /// <summary>
    /// 显示部队武将信息
    /// </summary>
    /// <param name="army"></param>
    internal void ShowGeneralMessage(BattleArmy army, string message = "")
    {
        // A null or empty message is replaced by the default prompt to pick an army.
        if (string.IsNullOrEmpty(message))
        {
            message = "大人,请选择需要下令的部队";
        }

        var general = army.General;
        _imgGeneral.sprite = GameUI.GetGeneralImage(general.Id);
        // A loyalty of 100 or more is shown as "--" instead of a number.
        _txtGeneralInfo.text = string.Format("<color=orange>{0}</color> 体{1} 武{2} 智{3} 德{4} 忠{5}", general.Name, GameUI.FormatStamina(general.CurrentStamina, general.Stamina), GameUI.FormatProperty(general.Force), GameUI.FormatProperty(general.Intelligence), GameUI.FormatProperty(general.Morality), (general.Loyal >= 100) ? "--" : GameUI.FormatProperty(general.Loyal));
        // The level is padded to two digits (7 becomes "07"), and experience is shown as
        // Experience / 100.
        _txtGeneralInfo2.text = string.Format("LV{0} {1} {2} 经验 {3} <color=red>{4}</color> <color=green>{5}</color>",
            general.Level.ToString().PadLeft(2, '0'), general.ArmyType.GetDescription(), general.Army,
            general.Experience / 100, general.GetWeapon().Name, general.GetArmor().Name);
        ShowOnlyMessage(message);
    }

    /// <summary>
    /// Changes only the message line, and the portrait and stat lines keep whatever they last
    /// showed.
    /// </summary>
    internal void ShowOnlyMessage(string message = "", System.Action callback = null, float time = 0)
    {
        _messageController.ShowMessage(message, callback, time);
    }
}
