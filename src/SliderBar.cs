/*
 * An integer slider. The Unity Slider works in units of Step, so its position is CurrentValue /
 * Step. ChangeValue turns the position back into a value by rounding up, multiplying by Step and
 * capping at MaxValue. ValueChange can override the result, and txtCurrent shows it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SliderBar : MonoBehaviour {
    public object Data;
    public Func<SliderBar, int, int, int> ValueChange;
    Slider _slider;
    Text _txtCurrent;
    int _currentValue;
    public int CurrentValue {
        get {
            return _currentValue;
        }
        set {
            _currentValue = value;
            // Setting the slider raises onValueChanged after Start, which re-enters ChangeValue.
            // For example, with Step 5, Max 23 and value 20, StepUp sets 23, the slider moves to
            // 4.6, and ChangeValue gives ceil(4.6)*5 = 25, capped to 23.
            _slider.value = (float)_currentValue / Step;
        }
    }
    public int MaxValue = 100;
    public int MinValue = 0;
    public int Step = 1;
    // Use this for initialization  
    public void Awake() {
        _slider = transform.GetComponent<Slider>();
        _txtCurrent = transform.FindChild("txtCurrent").GetComponent<Text>();
    }

    void Start() {
        // The range is read only here, so MaxValue, MinValue or Step changed after Start do not
        // resize the slider.
        _slider.maxValue = (float)MaxValue / Step;
        _slider.minValue = (float)MinValue / Step;
        _txtCurrent.text = _currentValue.ToString();
        _slider.onValueChanged.AddListener(ChangeValue);
    }

    public void ChangeValue(float scrollValue) {
        int oldValue = CurrentValue;
        int newValue = (int)Math.Min(Math.Ceiling(scrollValue) * Step, MaxValue);
        if (ValueChange != null) {
            // ValueChange receives the old and proposed values and returns the value to keep.
            CurrentValue = ValueChange(this, oldValue, newValue);
        } else {
            CurrentValue = newValue;
        }
        _txtCurrent.text = CurrentValue.ToString();
    }

    // 增加一步减一步
    public void StepUp() {
        CurrentValue = Mathf.Clamp(CurrentValue + Step, MinValue, MaxValue);
    }

    public void StepDown() {
        CurrentValue = Mathf.Clamp(CurrentValue - Step, MinValue, MaxValue);
    }
}
