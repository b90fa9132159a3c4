/*
 * Animates a UI graphic's colour while Show is true. Type chooses one of four moves toward a
 * target at EffectSpeed per second: alpha toward the original or toward 0, or RGB toward
 * TargetColor or back to the original. When the target is reached, Loop switches to the opposite
 * move, and otherwise Type becomes None. A positive LoopTime limits the whole effect. After that
 * many seconds, the original colour is restored and Show is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MaskableGraphic))]
public class UIGraphicEffect : MonoBehaviour {

    public enum UIEffectType {
        None = 0,
        FadeIn = 1,
        FadeOut = 2,
        FadeInColor = 3,
        FadeOutColor = 4
    }

    public float EffectSpeed = 1f;
    public bool Show = false;
    public float LoopTime = 0;
    public bool Loop = false;
    public Color TargetColor;
    /// <summary>
    /// Type is both the setting and the running state. A non-looping effect leaves it at None when
    /// done.
    /// </summary>
    public UIEffectType Type = UIEffectType.None;

    MaskableGraphic _graphic;
    Color _originalColor;
    float _loopTimer;

    void Awake() {
        _graphic = GetComponent<MaskableGraphic>();
        // Captured once. Every move returns to these values, so later changes to the graphic's
        // colour are overwritten.
        _originalColor = _graphic.color;
    }

    void OnEnable() {
        _loopTimer = 0f;
    }

    void Update() {
        if (!Show) {
            return;
        }

        if (Type == UIEffectType.FadeIn) {
            // For example, at EffectSpeed 1, a fade from alpha 0 to 1 takes one second.
            float alpha = Mathf.MoveTowards(_graphic.color.a, _originalColor.a, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color(_originalColor.r, _originalColor.g, _originalColor.b, alpha);
            if (alpha >= _originalColor.a) {
                Type = Loop ? UIEffectType.FadeOut : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeOut) {
            float alpha = Mathf.MoveTowards(_graphic.color.a, 0, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color(_originalColor.r, _originalColor.g, _originalColor.b, alpha);
            if (alpha <= 0) {
                Type = Loop ? UIEffectType.FadeIn : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeInColor) {
            float r = Mathf.MoveTowards(_graphic.color.r, TargetColor.r, EffectSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(_graphic.color.g, TargetColor.g, EffectSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(_graphic.color.b, TargetColor.b, EffectSpeed * Time.deltaTime);
            // Only RGB moves toward TargetColor. The alpha is held at the original value, so
            // TargetColor's alpha is ignored.
            _graphic.color = new Color(r, g, b, _originalColor.a);
            // The exact compare works because MoveTowards lands exactly on the target; the alpha
            // compared is the kept one.
            if (_graphic.color.Equals(new Color(TargetColor.r, TargetColor.g, TargetColor.b, _originalColor.a))) {
                Type = Loop ? UIEffectType.FadeOutColor : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeOutColor) {
            float r = Mathf.MoveTowards(_graphic.color.r, _originalColor.r, EffectSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(_graphic.color.g, _originalColor.g, EffectSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(_graphic.color.b, _originalColor.b, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color(r, g, b, _originalColor.a);
            // The alpha was just set to the original value, so this comparison turns on RGB alone.
            if (_graphic.color.Equals(_originalColor)) {
                Type = Loop ? UIEffectType.FadeInColor : UIEffectType.None;
            }
        }

        // 回复原始状态
        if (Type != UIEffectType.None && LoopTime > 0) {
            // The timer runs only while a move is active. Once Type is None, nothing else changes,
            // even though Show stays true.
            _loopTimer += Time.deltaTime;
            if (_loopTimer > LoopTime) {
                _graphic.color = _originalColor;
                Show = false;
            }
        }

    }

    /// <summary>
    /// The timer is reset, but Type is not. After a non-looping effect has finished with Type None,
    /// this does nothing until Type is set again.
    /// </summary>
    public void ShowEffect() {
        Show = true;
        _loopTimer = 0f;
    }
}
