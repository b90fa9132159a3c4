using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 动画辅助类: moves, scales, fades and values tweened over frames by a small component on the
/// target object (stepped in Update by Time.deltaTime). The completion handler attached before a
/// tween is called with its argument when that tween ends. A new tween of the same kind on the
/// object replaces the running one; a looping tween starts over until it is stopped.
/// </summary>
public static class iTweenHelper {
    public static void AttachiTweenCompleteEvent(GameObject go, Action<object> onComplete, object arg) {
        var tweener = _getTweener(go);
        tweener.Complete = onComplete;
        tweener.CompleteArg = arg;
    }

    public static void LocalMoveTo(GameObject go, Vector3 position, float time, float delay, bool loop, iTween.EaseType ease) {
        var transform = go.transform;
        var from = Vector3.zero;
        _start(go, "move", time, delay, loop, ease, () => from = transform.localPosition,
            p => transform.localPosition = from + (position - from) * p);
    }

    public static void ScaleTo(GameObject go, Vector3 scale, float time, float delay, bool loop, iTween.EaseType ease) {
        var transform = go.transform;
        var from = Vector3.zero;
        _start(go, "scale", time, delay, loop, ease, () => from = transform.localScale,
            p => transform.localScale = from + (scale - from) * p);
    }

    /// <summary>
    /// Sets the scale to the given one at once and tweens it back to the current one.
    /// </summary>
    public static void ScaleFrom(GameObject go, Vector3 scale, float time) {
        var transform = go.transform;
        var to = transform.localScale;
        transform.localScale = scale;
        _start(go, "scale", time, 0f, false, iTween.EaseType.linear, null,
            p => transform.localScale = scale + (to - scale) * p);
    }

    public static void UIFadeOut(GameObject go, float time, float delay, bool loop) {
        _fade(go, time, delay, loop, false);
    }

    public static void UIFadeIn(GameObject go, float time, float delay, bool loop) {
        _fade(go, time, delay, loop, true);
    }

    /// <summary>
    /// The alpha of every active Graphic under the object goes from its own value to 0 (out) or
    /// from 0 to its own value (in).
    /// </summary>
    static void _fade(GameObject go, float time, float delay, bool loop, bool fadeIn) {
        Graphic[] graphics = null;
        float[] alphas = null;
        _start(go, "fade", time, delay, loop, iTween.EaseType.linear,
            () => {
                graphics = go.GetComponentsInChildren<Graphic>();
                alphas = graphics.Select(g => g.color.a).ToArray();
            },
            p => {
                for (int i = 0; i < graphics.Length; i++) {
                    if (graphics[i] != null) {
                        var c = graphics[i].color;
                        graphics[i].color = new Color(c.r, c.g, c.b, alphas[i] * (fadeIn ? p : 1f - p));
                    }
                }
            });
    }

    /// <summary>
    /// Calls onUpdate every frame with the value going from from to to.
    /// </summary>
    public static void ValueTo(GameObject go, Action<float> onUpdate, float from, float to, float time, float delay, bool loop, iTween.EaseType ease) {
        _start(go, "value", time, delay, loop, ease, null, p => onUpdate(from + (to - from) * p));
    }

    /// <summary>
    /// Adds amount to the scale in a swing that dies down to the scale it had.
    /// </summary>
    public static void PunchScale(GameObject go, Vector3 amount, float time, float delay, bool loop) {
        var transform = go.transform;
        var from = Vector3.zero;
        _start(go, "punchscale", time, delay, loop, iTween.EaseType.linear, () => from = transform.localScale,
            p => transform.localScale = from + amount * (float)(Math.Sin(p * Math.PI * 4) * (1 - p)));
    }

    /// <summary>
    /// Stops the object's tweens where they are, without completing them.
    /// </summary>
    public static void StopiTween(GameObject go) {
        _getTweener(go).Tweens.Clear();
    }

    static Tweener _getTweener(GameObject go) {
        var tweener = go.GetComponent<Tweener>();
        if (tweener == null) {
            tweener = go.AddComponent<Tweener>();
        }
        return tweener;
    }

    static void _start(GameObject go, string kind, float time, float delay, bool loop, iTween.EaseType ease, Action begin, Action<float> step) {
        var tweener = _getTweener(go);
        tweener.Tweens.RemoveAll(t => t.Kind == kind);
        tweener.Tweens.Add(new Tween {
            Kind = kind, Time = time, Delay = delay, Loop = loop, Ease = ease, Begin = begin, Step = step,
            Complete = tweener.Complete, CompleteArg = tweener.CompleteArg
        });
        tweener.Complete = null;
        tweener.CompleteArg = null;
    }

    static float _ease(iTween.EaseType ease, float p) {
        switch (ease) {
            case iTween.EaseType.easeInCubic:
                return p * p * p;
            case iTween.EaseType.easeOutCubic:
                p -= 1;
                return p * p * p + 1;
            case iTween.EaseType.easeInOutBack:
                const float s = 1.70158f * 1.525f;
                p *= 2;
                if (p < 1) {
                    return 0.5f * (p * p * ((s + 1) * p - s));
                }
                p -= 2;
                return 0.5f * (p * p * ((s + 1) * p + s) + 2);
            case iTween.EaseType.easeInOutExpo:
                if (p <= 0 || p >= 1) {
                    return p <= 0 ? 0 : 1;
                }
                return p < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * p - 10) : 0.5f * (2 - (float)Math.Pow(2, -20 * p + 10));
            default:
                return p;
        }
    }

    class Tween {
        public string Kind;
        public float Time;
        public float Delay;
        public bool Loop;
        public iTween.EaseType Ease;
        public Action Begin;
        public Action<float> Step;
        public Action<object> Complete;
        public object CompleteArg;
        public bool Begun;
        public float Elapsed;
    }

    class Tweener : MonoBehaviour {
        public Action<object> Complete;
        public object CompleteArg;
        public readonly List<Tween> Tweens = new List<Tween>();

        void Update() {
            foreach (var tween in Tweens.ToArray()) {
                if (!Tweens.Contains(tween)) {
                    continue;
                }
                if (tween.Delay > 0) {
                    tween.Delay -= UnityEngine.Time.deltaTime;
                    continue;
                }
                if (!tween.Begun) {
                    tween.Begun = true;
                    if (tween.Begin != null) {
                        tween.Begin();
                    }
                }
                tween.Elapsed += UnityEngine.Time.deltaTime;
                float p = tween.Elapsed + 0.0001f >= tween.Time ? 1f : tween.Elapsed / tween.Time;
                tween.Step(_ease(tween.Ease, p));
                if (p >= 1f) {
                    if (tween.Loop) {
                        tween.Elapsed = 0;
                        continue;
                    }
                    Tweens.Remove(tween);
                    if (tween.Complete != null) {
                        tween.Complete(tween.CompleteArg);
                    }
                }
            }
        }
    }
}
