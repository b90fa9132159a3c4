/*
 * Static UI helpers shared across scenes: screen sizing, coloured and marker-prefixed text, prefab
 * dialogs, tween show and hide animations, and sound. ScreenScale and FullScreen are shared state:
 * InitGameUI sets them at start-up, Title's key handlers change them, and ScreenWidth,
 * ScreenHeight and SetScreenResolution read them. Dialogs appear only under an object tagged Root,
 * and FadeOut passes the scene change to SceneHelper once the fade completes.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Logic;
using Game.Data;

/// <summary>
/// 游戏通用UI类
/// </summary>
public static class GameUI {
	public static bool FullScreen = false;

    public const int STANDARD_SCREEN_WIDTH = 800;
    public const int STANDARD_SCREEN_HEIGHT = 480;
    /// <summary>
    /// At this scale the window is 800×1.33 = 1064 wide and 480×1.33 = 638.4 high, which
    /// SetScreenResolution truncates to 638.
    /// </summary>
    public const float BEST_SCREEN_SCALE = 1.33f;

	public static float ScreenScale = BEST_SCREEN_SCALE;

    public static float ScreenWidth { 
        get {
            return STANDARD_SCREEN_WIDTH * ScreenScale;
        }
    }

    public static float ScreenHeight {
        get {
            return STANDARD_SCREEN_HEIGHT * ScreenScale;
        }
    }

    public static void InitGameUI() {
        // In the Windows editor the scale comes from the current window width (1600 pixels gives
        // 2.0) and the resolution is left alone; elsewhere, mobile goes full screen and the
        // resolution is set from ScreenScale.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            ScreenScale = Screen.width / (float)STANDARD_SCREEN_WIDTH;
        }
        else
        {
            FullScreen = Application.isMobilePlatform;

            SetScreenResolution();
        }
    }

    public static void SetScreenResolution() {
		Screen.SetResolution((int)ScreenWidth, (int)ScreenHeight, FullScreen);
	}


    #region Text Format

    public const string FORMAT_NORMAL = "";
    public const string FORMAT_SUCCESS = "*";
    public const string FORMAT_DANGER = "$";
    public const string FORMAT_WARNING = "#";

    /// <summary>
    /// Current is shown in red while it is below max, so 40 of 100 gives
    /// "&lt;color=red&gt;40&lt;/color&gt;/100"; at or above max it is plain.
    /// </summary>
    public static string FormatStamina(int current, int max) { 
        return (current < max ? "<color=red>" + current + "</color>" : "" + current) + "/" + max;
    }

    public static string FormatProperty(int prop) { 
        string text = "" + prop;
        // Bands are: under 30 red, 30–59 orange, 60–79 light blue, and 80 or more lime. So 59 is
        // orange and 60 is light blue.
        if (prop < 30) {
            text = "<color=red>" + prop + "</color>";
        } else if (prop < 60) {
            text = "<color=orange>" + prop + "</color>";
        } else if (prop < 80) {
            text = "<color=lightblue>" + prop + "</color>";
        } else { 
            text = "<color=lime>" + prop + "</color>";
        }
        return text;
    }

    public static string FormatPropertyForMessage(int prop)
    {
        var propFormat = FORMAT_NORMAL;
        // The checks run in order so that lower thresholds override: 25 is first marked as a
        // warning, then as danger. Values from 60 to 79 keep the normal marker.
        if (prop >= 80)
        {
            propFormat = FORMAT_SUCCESS;
        }

        if (prop < 60)
        {
            propFormat = FORMAT_WARNING;
        }

        if (prop < 30)
        {
            propFormat = FORMAT_DANGER;
        }

        return Format(propFormat, prop); 
    }

    /// <summary>
    /// These are extension methods on object, so any value can use them: a score of 5 passed to
    /// FormatSuccess becomes "*5".
    /// </summary>
    public static string FormatSuccess(this object content)
    {
        return Format(FORMAT_SUCCESS, content);
    }

    public static string FormatWarning(this object content)
    {
        return Format(FORMAT_WARNING, content);
    }

    public static string FormatDanger(this object content)
    {
        return Format(FORMAT_DANGER, content);
    }

    /// <summary>
    /// Prefixes every character with the marker, so ("#", 42) gives "#4#2". Content must not be
    /// null, because its ToString is called.
    /// </summary>
    internal static string Format(string formatStr, object content) {
        string fmtText = "";
        string text = content.ToString();
        for (int i = 0; i < text.Length; i++) { 
            var c = text[i];
            fmtText += formatStr;
            fmtText += c;
        }
        return fmtText;
    }
    #endregion

    public static Transform GetCurrentRootUI() {
        var root = GameObject.FindGameObjectWithTag("Root");
        return root == null ? null : root.transform;
    }
	#region Ui Method
    /// <summary>
    /// With no object tagged Root, the box is not created and neither callback runs.
    /// </summary>
    public static void ShowConfirmBox(string message, System.Action yes, System.Action no = null, Sprite image = null) {
        var root = GetCurrentRootUI();
        if (root != null)
        {
			var confirmBox = AlleriaUnity.Instantiate<GameObject>("Common/ConfirmBox", root);
			confirmBox.GetComponent<ConfirmBoxController>().Image = image;
			confirmBox.GetComponent<ConfirmBoxController>().Show(message, yes, no);
        }
    }

	public static void ShowGameLoad() {
        var root = GetCurrentRootUI();
        if (root != null)
        {

            GameObject palSave = AlleriaUnity.Instantiate<GameObject>("Title/palSave", root);
            SaveSelectController controller = palSave.GetComponent<SaveSelectController>();
            controller.Show(SaveSelectController.Usage.Load);
        }
	}

	public static void ShowSetting() { 
        var root = GetCurrentRootUI();
        if (root != null)
        {
            AlleriaUnity.Instantiate<GameObject>("Common/Setting", root);
        }
	}
    #endregion

    #region Ui Animation

    /// <summary>
    /// Does nothing on an inactive object. The target is one screen width or height away in the
    /// given direction; with disableAfter, the complete event deactivates the object after the 0.5
    /// s slide.
    /// </summary>
    public static void MoveOut(GameObject go, Vector2 direction, bool disableAfter = true) {
        if (!go.activeSelf)
            return;

		Vector2 destPosition = _getMoveDestination(go.transform.localPosition, direction);
        if (disableAfter)
        {
			iTweenHelper.AttachiTweenCompleteEvent(go, _disableGameObject, go);
        }
        iTweenHelper.LocalMoveTo(go, destPosition, 0.5f, 0f, false, iTween.EaseType.easeInCubic);
    }

    public static void MoveIn(GameObject go, Vector2 destination, Vector2 direction)
    {
        if (go.activeSelf)
            return;

		// Starts one screen away on the side opposite the direction, then slides in over 0.5 s.
		// For example, direction left starts it one screen width to the right of destination.
		go.transform.localPosition = _getMoveDestination(destination, -direction);
        go.SetActive(true);
        iTweenHelper.LocalMoveTo(go, destination, 0.5f, 0f, false, iTween.EaseType.easeOutCubic);
    }

    static Vector2 _getMoveDestination(Vector2 currentPosition, Vector2 direction) { 
        var destination = currentPosition;
		// Only exact unit axis vectors move the position; any other direction returns it
		// unchanged.
		if (direction == Vector2.up || direction == Vector2.down)
        {
			destination += direction * Screen.height;
        }
		if (direction == Vector2.left || direction == Vector2.right)
        {
			destination += direction * Screen.width;
        }
        return destination;
    }

    static void _disableGameObject(object obj) { 
        ((GameObject)obj).SetActive(false);
    }

    public static void ScaleOut(GameObject go, bool disableAfter = true) {
        if (disableAfter)
        {
            iTweenHelper.AttachiTweenCompleteEvent(go, _disableGameObject, go);
        }
		iTweenHelper.ScaleTo(go, Vector2.zero, 0.6f, 0f, false, iTween.EaseType.easeOutCubic);
	}

	/// <summary>
	/// The current local scale is taken as the final size, so it must already be full size; the
	/// object starts at half that size and grows back over 0.3 s.
	/// </summary>
	public static void ScaleIn(GameObject go) {
		var endScale = go.transform.localScale;

		go.SetActive(true);
		go.transform.localScale = endScale * 0.5f;
        iTweenHelper.ScaleTo(go, endScale, 0.3f, 0f, false, iTween.EaseType.easeInOutBack);
	}

    public static void FadeOut(string sceneName) {
        // Fades the last Canvas found; if there is none, nothing fades and no scene loads. A
        // non-empty sceneName is loaded through SceneHelper.ToScene when the 1 s fade completes.
        var canvas = UnityEngine.Object.FindObjectsOfType<Canvas>().LastOrDefault();
        if (canvas != null)
        {
            var go = canvas.gameObject;
            if (!string.IsNullOrEmpty(sceneName))
            { 
                iTweenHelper.AttachiTweenCompleteEvent(go, _loadNewScene, sceneName);
            }
            iTweenHelper.UIFadeOut(go, 1f, 0, false);
        }
    }

    public static void FadeIn() {
		var canvas = UnityEngine.Object.FindObjectsOfType<Canvas>().LastOrDefault();
		if (canvas != null)
		{
			iTweenHelper.UIFadeIn(canvas.gameObject, 1f, 0, false);
		}
	}

    static void _loadNewScene(object name) {
        SceneHelper.ToScene(name.ToString());
    }
    #endregion

    public static void PlaySound(GameObject go, string soundName) {
		// A missing clip plays nothing. Otherwise the object's AudioSource is reused or added, and
		// PlayOneShot lets sounds overlap.
		var sound = AlleriaUnity.Load<AudioClip>(soundName);
		if (sound != null)
		{
			AudioSource audio = go.GetComponent<AudioSource>();
			if (audio == null)
			{
				audio = go.AddComponent<AudioSource>();
			}
			audio.PlayOneShot(sound);
		}
    }

	public static void ToggleAudio(GameObject gameObject, bool on = true) {
        // The Music setting overrides on, and the source is started or stopped only when its state
        // differs, so Title can call this every frame.
        on = on && GameInstance.Music;

		AudioSource audio = gameObject.GetComponent<AudioSource>();
		if (audio != null)
		{
			if (!on && audio.isPlaying)
			{
				audio.Stop();
			}
			else if (on && !audio.isPlaying)
			{
				audio.Play();
			}
		}
	}

	public static void PlayEffect(GameObject go, string effectName) {
		AlleriaUnity.Instantiate<GameObject>(effectName, go.transform);
    }

    public static Sprite GetEquipmentImage(short id) {
        // Ids map to resource names: id 12 loads "Equipment/image12".
        return AlleriaUnity.Load<Sprite>("Equipment/image" + id);
    }

    public static Sprite GetGeneralImage(short id) {
        return AlleriaUnity.Load<Sprite>("Face/general" + id);
    }
}
