/*
 * Shows the strategy buttons the current general can use. On a click it records the choice, then
 * either confirms an Ambush at once or opens target-range selection. Each child button's name
 * holds its strategy as NAME_PREFIX followed by the enum's integer value, and both Show and
 * _useStrategy parse it back.
 */
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 使用战术时, 显示所有可用战术
/// 不可用战术置灰
/// </summary>
public class BattleStrategyController : MonoBehaviour
{
    public Vector2 DisplayPostion;    // 显示时的位置

    /// <summary>
    /// Button names are this prefix plus the BattleStrategy value as an integer, so "Strategy3"
    /// parses to (BattleStrategy)3. A child named any other way makes int.Parse throw.
    /// </summary>
    private const string NAME_PREFIX = "Strategy";

    private void Awake()
    {
        // The panel starts hidden until Show moves it in.
        gameObject.SetActive(false);
        foreach (Transform trans in transform)
        {
            trans.GetComponent<Button>().onClick.AddListener(_useStrategy);
        }
    }

    public void Show()
    {
        GameUI.MoveIn(gameObject, DisplayPostion, Vector2.down);
        BattleArmy army = BattleLogic.GetCurrentBattleArmy();
        BattleStrategy[] strategies = CoreMethod.Battle_GetStrategiesByGeneral(army.General);
        foreach (Transform trans in transform)
        {
            BattleStrategy strategy = (BattleStrategy)int.Parse(trans.name.Substring(NAME_PREFIX.Length));
            // Strategies the general lacks are deactivated, so their buttons are hidden rather
            // than shown.
            trans.gameObject.SetActive(strategies.Contains(strategy));
        }
    }

    public void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.up);
    }

    /// <summary>
    /// 点击后 根据作用范围设定作用目标
    /// </summary>
    private void _useStrategy()
    {
        gameObject.SetActive(false);
        // All buttons share this one listener, so the clicked button is read from the event
        // system's current selection.
        GameObject itemBtn = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        BattleStrategy strategy = (BattleStrategy)int.Parse(itemBtn.name.Substring(NAME_PREFIX.Length));
        BattleStrategyLogic.CurrentStrategy = strategy;
        if (strategy == BattleStrategy.Ambush)
        {
            // 使用埋伏后 直接结束指令
            BattleArmy army = BattleLogic.GetCurrentBattleArmy();
            // Ambush acts on the army itself, so it is checked with the same army as both user and
            // target.
            if (BattleStrategyLogic.CheckStrategyUsable(army, army, strategy))
            {
                BattleInstance.ShowCommandConfirm(army);
            }
            else
            {
                BattleInstance.ShowOnlyMessage(GameUI.FormatWarning("无法在当前地形释放或兵力不足."));
            }
        }
        else
        {
            // 选取战术目标
            BattleInstance.ShowStrategyRangeSelection();
        }
    }
}
