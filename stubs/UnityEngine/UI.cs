// Stand-in for the Unity engine: UnityEvents, the event system and the uGUI components the scripts use.
// Values are stored; Toggle.isOn raises onValueChanged when it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> _listeners = new List<Delegate>();
        public void RemoveAllListeners() => _listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => _listeners.Add(call);
        /// <summary>Calls the listeners in the order they were added (the player uses this for clicks).</summary>
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        GameObject _selected;

        /// <summary>If none is set (or it was destroyed), a default "EventSystem" object is created.</summary>
        public static EventSystem current
        {
            get
            {
                // This makes a new EventSystem on demand, unlike Unity, where EventSystem.current
                // stays null until an EventSystem component is enabled in the scene.
                if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return _current;
            }
            set => _current = value;
        }

        /// <summary>Always false: there is no pointer over UI in the stand-in.</summary>
        public bool IsPointerOverGameObject() => false;
        public GameObject currentSelectedGameObject => _selected;
        public void SetSelectedGameObject(GameObject selected) => _selected = selected;
    }

    public class BaseEventData
    {
        /// <summary>As in Unity; the player constructs event data to invoke trigger callbacks.</summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerMoveHandler { void OnPointerMove(PointerEventData eventData); }

    public enum EventTriggerType { PointerClick = 4, Drag = 5, BeginDrag = 13 }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> _triggers = new List<Entry>();
        public List<Entry> triggers => _triggers;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    public abstract class Graphic : UIBehaviour
    {
        Color _color = Color.white;
        public virtual Color color { get => _color; set => _color = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        Sprite _sprite;
        public Sprite sprite { get => _sprite; set => _sprite = value; }
    }

    public class Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        /// <summary>20 pixels per line of text.</summary>
        public float preferredHeight => 20f * (_text.Count(ch => ch == '\n') + 1);
    }

    public class Selectable : UIBehaviour
    {
        bool _interactable = true;
        ColorBlock _colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1, fadeDuration = 0.1f
        };

        public bool interactable { get => _interactable; set => _interactable = value; }
        public ColorBlock colors { get => _colors; set => _colors = value; }
        /// <summary>The Image on the same GameObject (Unity's target graphic).</summary>
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => _onClick;
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool _isOn;
        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        float _value;
        /// <summary>
        /// The stub stores any value and raises no event, unlike Unity's Slider, which clamps value
        /// between minValue and maxValue and invokes onValueChanged when it changes.
        /// </summary>
        public float value { get => _value; set => _value = value; }
    }

    public class Scrollbar : Selectable
    {
        float _value;
        /// <summary>
        /// The stub stores any value and raises no event, unlike Unity's Scrollbar, which clamps
        /// value to 0..1 and invokes onValueChanged when it changes.
        /// </summary>
        public float value { get => _value; set => _value = value; }
    }

    public class InputField : Selectable
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        /// <summary>True while this field's GameObject is the event system's selected object.</summary>
        public bool isFocused => EventSystem.current.currentSelectedGameObject == gameObject;
        public void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        public void ActivateInputField() => Select();
    }

    public class ScrollRect : UIBehaviour { }

    public class VerticalLayoutGroup : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }

        /// <summary>
        /// This stub defaults to ScaleWithScreenSize, while Unity's CanvasScaler starts at
        /// ConstantPixelSize, a mode this stub's enum leaves out.
        /// </summary>
        ScaleMode _uiScaleMode = ScaleMode.ScaleWithScreenSize;
        public ScaleMode uiScaleMode { get => _uiScaleMode; set => _uiScaleMode = value; }
    }
}
