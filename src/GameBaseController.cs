/*
 * Keeps global audio matched to the game's music setting, adds whole seconds of play time to the
 * current gameplay record while RecordGamePlay is set, and maps F5, F6 and Escape to screen modes.
 * Awake applies the starting music state, and Update then reacts only to changes.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Game;
using Game.Core;
using Game.Data;

public class GameBaseController : MonoBehaviour
{
	public bool RecordGamePlay = false;
	AudioSource MainAudio = null;
	float _timer = 0.0f;
	string _currentSceneName;
	bool _musicOn = true;

	void Awake()
	{
		if (MainAudio == null) MainAudio = GetComponent<AudioSource>();
		_currentSceneName = SceneManager.GetActiveScene().name;
		GameUI.ToggleGlobalAudio(Game.GameInstance.Music);
	}

	void Update()
	{
		if (Game.GameInstance.Music != _musicOn) {
			GameUI.ToggleGlobalAudio (Game.GameInstance.Music);
			_musicOn = Game.GameInstance.Music;
		}

		GamePlay play = GameData.GetGamePlay();
		if (play != null && RecordGamePlay) {
			_timer += Time.deltaTime;
			// Only whole seconds are counted and the leftover fraction carries over, so 1.3
			// seconds adds one and keeps 0.3.
			if (_timer >= 1) {
				play.PlayTime++;
				_timer -= 1;
			}
		}

		if (Input.GetKeyDown (KeyCode.F5)) {
			GameUI.SetScreenResolution (ScreenMode.FullScreen);
		}
		if (Input.GetKeyDown (KeyCode.F6)) {
			GameUI.SetScreenResolution (ScreenMode.Min);
		}
		if (Input.GetKeyDown (KeyCode.Escape)) {
			GameUI.SetScreenResolution (ScreenMode.Normal);
		}

		// In the Windows editor, F5 also toggles DebugMode, on top of the full-screen switch
		// above.
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown (KeyCode.F5)) {
			Game.GameInstance.DebugMode = !Game.GameInstance.DebugMode;
			GameUI.PlaySound (gameObject, "Common/Ding");
		}
	}

	public void ToggleAudio(bool play)
	{
		if (MainAudio != null) {
			if (play)
				MainAudio.UnPause ();
			else
				MainAudio.Pause ();
		}
	}
}
