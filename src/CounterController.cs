/*
 * Shows an integer on this object's Text with Add and Sub buttons. Each click asks the optional
 * OnAdd or OnSub guard and changes the value by one only when the guard is null or returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using System;

/* 计数器类控制器，加、减、显示 */
public class CounterController : MonoBehaviour {

	int _value;
	public int Min = 0;
	public int Max = 100;
	public Func<bool> OnAdd { get; set; }
	public Func<bool> OnSub { get; set; }
	public int CurrentValue {
		get {
			return _value;
		}
		set {
			// Changing Min or Max later does not re-apply the bounds to the stored value. They
			// take effect on the next assignment.
			_value = GameMath.Clamp (value, Min, Max);
		}
	}

	void Start () {
		transform.FindChild("Add").GetComponent<Button>().onClick.AddListener(_add);
		transform.FindChild("Sub").GetComponent<Button>().onClick.AddListener(_sub);
	}
	
	/* --------------------------------------------------------- */
	void Update () {
		GetComponent<Text> ().text = CurrentValue.ToString ();
	}

	/* --------------------------------------------------------- */
	/* 加 */
	void _add() {
		if (OnAdd == null || OnAdd()) {
			CurrentValue++;
		}
	}

	/* --------------------------------------------------------- */
	/* 减 */
	void _sub() {
		if (OnSub == null || OnSub()) {
			CurrentValue--;
		}
	}

}
