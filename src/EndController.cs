/*
 * Scrolls the end text up until its bottom edge reaches the viewport, then after three seconds
 * fades back to the Title scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Logic;

public class EndController : MonoBehaviour {
	Transform _scrollView;
	float _scrollSpeed = 14f;
	RectTransform _text;
	Vector2 _bottomPosition;
	bool showing;

	void Awake() {
		_scrollView = transform.FindChild("ScrollView");
		_text = _scrollView.GetComponent<ScrollRect>().content;
		// Target y is half the content height minus the viewport height: content 1000 tall in a
		// 400 viewport gives 100.
		_bottomPosition = new Vector2(_text.localPosition.x,_text.sizeDelta.y / 2 - _scrollView.GetComponent<RectTransform>().sizeDelta.y);
		showing = true;	
	}

	void Start() {
		GetComponent<AudioSource>().PlayDelayed(1f);	
	}

	void Update() {
		if(!showing)
			return;
		if(_text.localPosition.y >= _bottomPosition.y) {
			showing = false;
			// Invoked by name, so Restart must keep this exact name.
			Invoke("Restart",3f);
		}
		else
			_text.localPosition = Vector2.MoveTowards(_text.localPosition,_bottomPosition, Time.deltaTime * _scrollSpeed);
	}

	public void Restart() {
		GameUI.FadeOut("Title");
	}
}
