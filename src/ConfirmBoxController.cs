/*
 * Runs a modal yes/no box. Awake finds the Yes and No buttons and the Input child, wires the
 * clicks and hides the input. Show fills in the message and the optional image, stores both
 * callbacks and plays a scale-in and a sound. A click on either button destroys the box and then
 * runs the matching callback. While MustInput is set and the input is visible, Update keeps Yes
 * disabled until some text is entered. Set Image before calling Show, because Show reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/* 确认框 */
public class ConfirmBoxController : MonoBehaviour {

	Action _yesCallback;
	Action _noCallback;
	GameObject _input;
	Button _yesBtn;
	Button _noBtn;

	void Awake() {
		_yesBtn = transform.FindChild ("Yes").GetComponent<Button> ();
		_noBtn = transform.FindChild ("No").GetComponent<Button> ();
		_yesBtn.onClick.AddListener (_yes);
		_noBtn.onClick.AddListener (_no);

		_input = transform.FindChild ("Input").gameObject;
		// The input starts hidden, so InputText returns an empty string until NeedInput is set to
		// true.
		NeedInput = false;
	}

	void Update() {
		// This check is repeated every frame, so Yes turns on as soon as text appears and turns
		// off again if the text is cleared.
		if (MustInput && _input.activeSelf) {
			_yesBtn.interactable = !string.IsNullOrEmpty (InputText);
		} else {
			_yesBtn.interactable = true;
		}
	}

	/* -------------------------------------------------------*/

	/* 显示确认框 
	 * -参数 
	 * message，显示的消息
	 * yesCallback，选择是后的回调，如果为null，表示无回调
	 * noCallback，选择否后的回调，如果为null，表示无回调
	 */
	public void Show(string message, Action yesCallback, Action noCallback = null) {
		transform.FindChild ("Message").GetComponent<Text> ().text = message;
		if (Image != null) {
			transform.FindChild ("Image").GetComponent<Image> ().sprite = Image;
		}
		_yesCallback = yesCallback;
		_noCallback = noCallback;

		iTweenHelper.ScaleFrom (gameObject, Vector3.zero, 0.6f);
        GameUI.PlaySound(gameObject, "Common/ButtonEnter");
	}

	/* ---------------------------------------------------------*/
    
	/* 关闭确认框，点击“是”按钮后执行此方法 */
	void _yes() {
		// Unity defers DestroyObject to the end of the frame, so the callback below still runs.
		// The callback may open another box.
		DestroyObject (gameObject);
		if (_yesCallback != null) {
			_yesCallback ();
		}
	}

	/* ---------------------------------------------------------*/

	/* 关闭确认框，点击“否”按钮后执行此方法 */
	void _no() {
		DestroyObject (gameObject);
		if (_noCallback != null) {
			_noCallback ();
		}
	}

	/* 界面中InputField中的文本，如果InputField被禁用则返回“” */
	public string InputText {
		get {
			// The text is read from a Text component on the Input object itself.
			return _input.activeSelf ? _input.GetComponent<Text> ().text : string.Empty;
		}
	}

	/*是否需要输入框 */
	public bool NeedInput {
		set {
			_input.SetActive (value);
		}
	}

	/* InputField中的占位字符串 */
	public string Placeholder {
		set {
			transform.FindChild ("Input/Placeholder").GetComponent<Text> ().text = value;
		}
	}
    
	/* InputField中需要输入字符串 */
	public bool MustInput {
		get;
		set;
	}

	/* 显示的图片 */
	public Sprite Image {
		get;
		set;
	}
}
