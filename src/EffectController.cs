/*
 * Counts time from Start. Once it passes LiveTime, it destroys the object unless KeepLive is set,
 * then runs CallBack once.
 */
using UnityEngine;
using System;

public class EffectController : MonoBehaviour {
	
	public float LiveTime;
	public bool KeepLive;
	public Action CallBack { get; set; }

	float _timer;

	void Start () {
		_timer = 0;
	}

	void Update () {
		if (_timer < 0) {
			return; 
		}
		_timer += Time.deltaTime;
		if (_timer > LiveTime) {
			// -1 stops all further counting, so the callback fires a single time.
			_timer = -1;
			if (!KeepLive) {
				Destory ();
			}
			if (CallBack != null) {
				CallBack ();
			}
		}
	}

	public void Destory() {
		DestroyObject (gameObject);
	}
}
