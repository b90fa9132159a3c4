using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits game settings. OnEnable loads the saved settings into the toggles. FixedUpdate copies
/// every toggle back into Game.GameInstance at each physics step. OnDisable saves them, so closing
/// the panel persists any changes.
/// </summary>
public class SettingController : MonoBehaviour {

	Toggle[] _fightSpeedToggles;
	Toggle _music;
	Toggle _mapLine;
	Toggle _arrowNeedGold;
    Toggle _generalNeverDie;
    Toggle _specialGeneral;

	void Awake() {
		// The fight-speed setting is the index of the chosen toggle in this child order.
		_fightSpeedToggles = transform.FindChild ("Options/FightSpeed").GetComponentsInChildren<Toggle> ();
		_music = transform.FindChild ("Options/Music").GetComponent<Toggle> ();
		_mapLine = transform.FindChild ("Options/MapLine").GetComponent<Toggle> ();
		_arrowNeedGold = transform.FindChild ("Options/ArrowNeedGold").GetComponent<Toggle> ();
        _generalNeverDie = transform.FindChild("Options/GeneralNeverDie").GetComponent<Toggle>();
        _specialGeneral = transform.FindChild("Options/SpecialGeneral").GetComponent<Toggle>();
	}

	void OnEnable () {
		Game.GameInstance.LoadSetting ();
		_music.isOn = Game.GameInstance.Music;
		_mapLine.isOn = Game.GameInstance.MapLine;
		_arrowNeedGold.isOn = Game.GameInstance.ArrowNeedGold;
		// FightSpeed must be a valid index into the toggles found in Awake.
		_fightSpeedToggles [Game.GameInstance.FightSpeed].isOn = true;
		_generalNeverDie.isOn = Game.GameInstance.GeneralNeverDie;
        _specialGeneral.isOn = Game.GameInstance.SpecialGeneral;
	}

	void OnDisable() {
		Game.GameInstance.SaveSetting ();
	}

	void FixedUpdate () {
		Game.GameInstance.Music = _music.isOn;
		Game.GameInstance.MapLine = _mapLine.isOn;
		Game.GameInstance.ArrowNeedGold = _arrowNeedGold.isOn;
		// If more than one toggle is on, the last one wins. If none is on, FightSpeed keeps its
		// old value.
		for (int i = 0; i < _fightSpeedToggles.Length; i++) {
			if (_fightSpeedToggles [i].isOn) {
				Game.GameInstance.FightSpeed = i;
			}
		}
		Game.GameInstance.GeneralNeverDie = _generalNeverDie.isOn;
        Game.GameInstance.SpecialGeneral = _specialGeneral.isOn;
	}

	public void Close() {
		// Deactivating first fires OnDisable, which saves the settings before the object is
		// destroyed.
		gameObject.SetActive (false);
		DestroyObject (gameObject);
	}

	public void Restart(){
		// Closing first also saves the settings before the fade to "Title".
		Close ();
		GameUI.FadeOut ("Title");
	}
	
	public void LoadGame(){
		GameUI.ShowGameLoad ();
	}

}
