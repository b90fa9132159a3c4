/*
 * Shows the equipment a general can obtain as a two-column grid of buttons and reports the clicked
 * item's id through SelectEquipment. Each button's name carries the id after a fixed prefix, and
 * the shared click handler reads it back from the currently selected object, so naming and parsing
 * must stay in step. Hide destroys the buttons and slides the panel out.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.EventSystems;
using System;

public class EquipmentSelectController : MonoBehaviour
{
    public System.Action<short> SelectEquipment;

    GameObject[] _equipmentButtons;
    public Vector2 ShowPosition = new Vector2(0, 10);
    const string EQUIPMENT_PREFIX = "equipment";

    public void Show(EquipmentGainMethod gain, EquipmentType type, City city, General general)
    {
        // Calling Show while the panel is active does nothing, which keeps buttons from being
        // duplicated; Hide must run first.
        if (gameObject.activeSelf)
            return;

        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);

        var equipments = EquipmentLogic.GetAvailableEquipments(gain, type, city, general);
        _equipmentButtons = new GameObject[equipments.Length];
        for (int i = 0; i < equipments.Length; i++)
        {
            var equipment = equipments[i];

            var equipmentButton = AlleriaUnity.Instantiate<GameObject>("Main/btnEquipmentSelect", transform,
                new Vector2(i % 2 == 0 ? -140 : 140, 120 - i / 2 * 64), true);
            equipmentButton.name = EQUIPMENT_PREFIX + equipment.Id;
            equipmentButton.transform.FindChild("imgEquipment").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(equipment.Id);
            equipmentButton.transform.FindChild("txtProperty").GetComponent<Text>().text = _formatEquipmentProperty(equipment, general);
            equipmentButton.transform.FindChild("txtPrice").GetComponent<Text>().text = string.Format("价格: {0}", equipment.PlayerPrice);
            equipmentButton.GetComponent<Button>().onClick.AddListener(_selectEquipment);
            // Items the general already wears as weapon or armor are listed but cannot be clicked.
            equipmentButton.GetComponent<Button>().interactable = 
                general.GetWeapon() != equipment && general.GetArmor() != equipment;

            _equipmentButtons[i] = equipmentButton;
        }
    }

    private string _formatEquipmentProperty(Equipment equipment, General general)
    {
        var description = "";
        Equipment generalEquipment;
        if (equipment.Type == EquipmentType.Armor)
        {
            description = string.Format("<color=lime>防御: {0}</color>", equipment.Property);
            generalEquipment = general.GetArmor();
        }
        else
        {
            description = string.Format("<color=fuchsia>攻击: {0}</color>", equipment.Property);
            generalEquipment = general.GetWeapon();

        }

        // Otherwise the suffix is the difference in Property from the worn item of the same slot.
        // New 30 against worn 25 gives "(+5)" in lime; a difference of zero or less is shown in
        // red.
        if (generalEquipment == equipment)
            description += "<color=orange>(装备)</color>";
        else
        {
            var compare = equipment.Property - generalEquipment.Property;
            description += compare > 0 ? "<color=lime>(+" + compare + ")</color>" : "<color=red>(" + compare + ")</color>";
        }

        return description;
    }


    private void _selectEquipment()
    {
        var selected= EventSystem.current.currentSelectedGameObject;
        // For example, a button named "equipment12" yields id 12.
        short id = short.Parse(selected.name.Substring(EQUIPMENT_PREFIX.Length));
        if(SelectEquipment != null)
        {
            SelectEquipment(id);
        }
    }

    public void Hide()
    {
        // The array is null until the first Show.
        if(_equipmentButtons != null)
        {
            foreach (var button in _equipmentButtons)
            {
                Destroy(button);
            }
        }
        GameUI.MoveOut(gameObject, Vector2.up, true);
    }
}
