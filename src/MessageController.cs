/*
 * Types a message out one character at a time at ShowSpeed characters per second. A *, # or $
 * marker colours the character after it. When the text is complete, the callback runs after _time
 * seconds and can hide the parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/* 设置显示在Canvas上的文本内容，使其逐步显示，执行完毕或者在执行过程中可以执行回调 */
[RequireComponent(typeof(Text))]
public class MessageController : MonoBehaviour {
    
	public float ShowSpeed = 20.0f;
    public bool Showing {
        get;
        private set;
    }

	string _message;
	float _showLength;
	Text _text;
	Action _callback;
	float _time;
	bool _hideParent;

	void Awake() {
		_text = GetComponent<Text> ();
		Showing = false;
	}

	void Update() {
		if (Showing) {
			int oldLength = (int)_showLength;
			_showLength += ShowSpeed * Time.deltaTime;
			int currentLength = (int)_showLength;
			// Allows at most one new character per frame. For example, at speed 20 a 0.1 s frame
			// would add 2; it is cut back to 1.
			if (currentLength - oldLength > 1) {
				currentLength = oldLength + 1;
				_showLength = currentLength;
			}
            // 文本已经显示完毕
            if (currentLength > _message.Length) {
                Showing = false;
                // Showing is cleared first so this Invoke is scheduled only once.
                Invoke("_invokeCallback", _time);
            } else if (currentLength > oldLength) {
				string newChar = _message[currentLength - 1].ToString();
				// The marker itself is never shown. The next character is written wrapped in a
				// colour tag, and _showLength++ skips past it. For "a*b", the second step adds
				// "<color=lime>b</color>", and the next step finishes the message. A marker at the
				// very end adds nothing.
				if (newChar == "*" || newChar == "$" || newChar == "#") {
					string color = "white";
					if (newChar == "*") {
						color = "lime";
					}
					if (newChar == "#") {
						color = "orange";
					}
					if (newChar == "$") {
						color = "red";
					}
					newChar = currentLength < _message.Length ? "<color=" + color + ">" + _message [currentLength] + "</color>" : "";
					_showLength++;
				}
                _text.text += newChar;
			}
		}
	}

	void _invokeCallback() {
		if (_callback != null) {
			_callback ();
		}
		if (_hideParent) {
			// The parent is hidden only after the callback has run.
			transform.parent.gameObject.SetActive (false);
		}
	}

	/* -------------------------------------------------------------------------*/

	/* 显示消息，可设置回调函数[使用Invoke系统]
	 * -参数
	 * message，显示的消息
	 * callback，回调函数
	 * time，用于Invoke中的time
	 * delay，显示文件之前延迟的时间
	 * hideParent, 消息显示完成后隐藏父物体
	 */
	public void ShowMessage(string message, Action callback = null, float time = 0, float delay = 0, bool hideParent = false) {
		// Drops a pending callback and start from the previous message so restarting does not fire
		// them.
		CancelInvoke ("_invokeCallback");
		CancelInvoke ("_startShow");
		_text.text = "";
		_message = message;
		_showLength = 0;
		_callback = callback;  
		_time = time;
		_hideParent = hideParent;
		// With no delay, Showing keeps its current value. A message that is already typing
		// therefore carries on with the new text at once.
		if (delay > 0) Showing = false;
		Invoke ("_startShow", delay);
	}

	void _startShow() {
		Showing = true;
	}

}
