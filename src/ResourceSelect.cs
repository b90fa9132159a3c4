/*
 * Sets up a resource picker. ShowResourceSelect gives the child SliderBar a range from 0 to max, a
 * start value and a step, and fills in the name and max labels. Plus and Minus move the slider by
 * one step.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceSelect : MonoBehaviour {

	SliderBar _sliderBar;

	void Awake() {
		_sliderBar = transform.FindChild ("sliderInt").GetComponent<SliderBar> ();
	}

	public void ShowResourceSelect(string name, int max, int step, int current = 0) {
		_sliderBar.MaxValue = max;
		_sliderBar.MinValue = 0;
		_sliderBar.CurrentValue = current;
		_sliderBar.Step = step;
		transform.FindChild ("txtName").GetComponent<Text> ().text = name;
		transform.FindChild ("txtMax").GetComponent<Text> ().text = max.ToString ();
	}

    public void Plus() {
        _sliderBar.StepUp();
    }

    public void Minus() {
        _sliderBar.StepDown();
    }
}
