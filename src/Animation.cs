using UnityEngine;
using UnityEngine.UI;

public class Animation : MonoBehaviour {

	public Sprite[] frames;
	public float FramesPerSecond = 10.0f;
	int _index = 0;
	bool _animating = false;

	// Use this for initialization
	public void Awake() {
		_index = 0;
		_animating = false;
	}

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (_animating && frames != null) {
			// The frame comes from global time, not from Show. At 10 fps and Time.time 2.35, 23 %
			// 4 frames gives frame 3.
			int index = (int)(Time.time * FramesPerSecond) % frames.Length;
			// The sprite is reassigned only when the frame index changes, not every Update.
			if (_index != index) {
				_index = index;
				transform.GetComponent<Image> ().sprite = frames [_index];
			}
		}
	}

	public void OnDisable() {
		_animating = false;
	}

	public void Show() {
		gameObject.SetActive (true);
		// No frame yet, so the next Update sets the sprite whatever frame it falls on.
		_index = -1;
		_animating = true;
	}

	public void Hide() {
		_animating = false;
		gameObject.SetActive (false);
	}
}
