/*
 * Each frame refreshes the battle HUD with the date and the acting corps' action points, food and
 * gold, then docks the panel to one side based on the battle field's x position.
 */
using UnityEngine;
using Game.Data;
using Game.Logic;
using UnityEngine.UI;

public class BattleHUBController : MonoBehaviour {

    void LateUpdate() {
        BattleSide currentSide = BattleLogic.GetCurrentSide();
        BattleCorps currentCorps = BattleLogic.CurrentBattle.GetCorpsBySide(currentSide);

        transform.FindChild("txtDate").GetComponent<Text>().text = BattleLogic.CurrentBattle.Date + " 日";
        transform.FindChild("txtAction").GetComponent<Text>().text = "机 " + currentCorps.ActionPoint;
        transform.FindChild("txtFood").GetComponent<Text>().text = "米 " + currentCorps.Food;
        transform.FindChild("txtGold").GetComponent<Text>().text = "金 " + currentCorps.Gold;

        var x = BattleInstance.BattleField.localPosition.x;
        // When the field's x is below 400 the panel sits at -352, otherwise at 337; its y is kept.
        transform.localPosition = new Vector2(x < 400 ? -352 : 337, transform.localPosition.y);
    }
}
