/*
 * Draws one battle army on the field and updates it from its BattleArmy every frame. Start loads
 * sprites for both sides from the general's army type. Update then repositions the object, picks
 * the sprite for the corps side, rewrites the name and army text, and tints the selection frame.
 * Once the army is no longer active, the object hides itself.
 */
using UnityEngine;
using Game.Logic;
using UnityEngine.UI;


public class BattleArmyController : MonoBehaviour {
    public BattleArmy Army { get; set; }
 
    private Sprite _defenceSprite;
    private Sprite _attackSprite;

    private Image _image;
  
    void Start() {
        _initInfo();
    }

    void Update() {
        if (Army != null) {
            if (Army.Status == ArmyStatus.Active) {
                _refreshStatus();
                _refreshinfo();
            }
            else {
                gameObject.SetActive(false);
            }
        }
    }

    void _initInfo() {
        // Army must be assigned before Start runs, because it is read here without a null check.
        _defenceSprite = AlleriaUnity.Load<Sprite>("Battle/defencearmy" + (int)Army.General.ArmyType);
        _attackSprite = AlleriaUnity.Load<Sprite>("Battle/attackarmy" + (int)Army.General.ArmyType);
        _image = this.GetComponent<Image>();
    }

    void _refreshinfo() {
        _image.sprite = Army.Corps.Side == BattleSide.Defence ? _defenceSprite : _attackSprite;

        transform.FindChild("txtName").GetComponent<Text>().color = Army.IsLeader ? new Color(0.92f,0.73f,0f) : Color.white;
        transform.localPosition = BattleFieldLogic.GetBattleFieldPosition(Army.Location);
        // The army count is shown divided by 100.
        transform.FindChild("txtArmy").GetComponent<Text>().text = (Army.General.Army / 100).ToString();
        transform.FindChild("txtName").GetComponent<Text>().fontSize = Army.General.Name.Length<=2? 15 : 13;
        transform.FindChild("txtName").GetComponent<Text>().text = Army.General.Name;
    }

    void _refreshStatus() {   
        Transform transformSelect = transform.FindChild("imgSelect");
        transformSelect.gameObject.SetActive(Army.Selected || Army.Marked);
        if (Army.Selected) transformSelect.GetComponent<RawImage>().color = Color.green;
        // Marked is checked after Selected, so an army that is both shows red.
        if (Army.Marked) transformSelect.GetComponent<RawImage>().color = Color.red;
    }
}
