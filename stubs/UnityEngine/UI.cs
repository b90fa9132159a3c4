// Stand-in for the Unity engine's UI, events and event system, not Unity itself: only the members
// that the game's code uses. Nothing is drawn; the components hold their values, and events call
// their listeners (what a listener throws is logged, and the other listeners still run).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) Engine.Guard(() => call());
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in _listeners.ToArray()) Engine.Guard(() => call(arg0));
        }
    }
}

namespace UnityEngine.EventSystems
{
    // The host sets current and the selected object before it fires a click.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        GameObject _selected;

        public GameObject currentSelectedGameObject { get { return _selected; } }
        public void SetSelectedGameObject(GameObject selected) { _selected = selected; }
    }
}

namespace UnityEngine.Networking
{
    // Imported by the game's code, nothing used from it.
    internal static class NetworkingNamespace { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp(value, 0f, 1f); } }

        // The size of the sprite, where it has one.
        public void SetNativeSize()
        {
            if (sprite != null) ((RectTransform)transform).sizeDelta = new Vector2(sprite.width, sprite.height);
        }
    }

    public class RawImage : MaskableGraphic { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool _isOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        // A change fires onValueChanged.
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        float _minValue, _maxValue = 1f, _value;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue { get { return _minValue; } set { _minValue = value; Set(_value); } }
        public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value); } }
        public float value { get { return _value; } set { Set(value); } }

        // Clamped to minValue..maxValue; a change fires onValueChanged.
        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);
            if (clamped == _value) return;
            _value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        RectTransform _content;

        // A scene would set it; otherwise it is Viewport/Content, made if missing.
        public RectTransform content
        {
            get
            {
                if (_content == null) _content = (RectTransform)transform.Find("Viewport/Content");
                return _content;
            }
            set { _content = value; }
        }
    }
}
