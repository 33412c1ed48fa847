// Stand-in for UnityEngine.UI's controls: fields and events only; nothing is drawn. A click or an edit is the host's
// or a test's call of the event's Invoke, or a set of value.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        /// <summary>
        /// These events only hold their subscribers and are never raised in this stub; Unity calls
        /// them when the graphic's layout, material or vertices are marked dirty.
        /// </summary>
        private event UnityAction DirtyLayout;
        private event UnityAction DirtyMaterial;
        private event UnityAction DirtyVertices;

        public virtual Color color { get; set; } = new Color(1, 1, 1);
        public virtual Material material { get; set; }

        /// <summary>A graphic requires a RectTransform in Unity; a plain Transform is replaced on first ask.</summary>
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        public void RegisterDirtyLayoutCallback(UnityAction action) => DirtyLayout += action;
        public void UnregisterDirtyLayoutCallback(UnityAction action) => DirtyLayout -= action;
        public void RegisterDirtyMaterialCallback(UnityAction action) => DirtyMaterial += action;
        public void UnregisterDirtyMaterialCallback(UnityAction action) => DirtyMaterial -= action;
        public void RegisterDirtyVerticesCallback(UnityAction action) => DirtyVertices += action;
        public void UnregisterDirtyVerticesCallback(UnityAction action) => DirtyVertices -= action;
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>A control whose value change is raised through onValueChanged.</summary>
    public abstract class ValueControl<T, TEvent> : Selectable where TEvent : UnityEvent<T>, new()
    {
        private T _value;

        public TEvent onValueChanged { get; set; } = new TEvent();

        protected T Current
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Toggle : ValueControl<bool, Toggle.ToggleEvent>
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public bool isOn { get => Current; set => Current = value; }
    }

    public class Slider : ValueControl<float, Slider.SliderEvent>
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// No clamping here: Unity keeps a slider's value within minValue and maxValue and rounds
        /// it when wholeNumbers is set, while this stub stores and raises any float.
        /// </summary>
        public float value { get => Current; set => Current = value; }
    }

    public class Scrollbar : ValueControl<float, Scrollbar.ScrollEvent>
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        public float value { get => Current; set => Current = value; }
    }

    public class ScrollRect : ValueControl<Vector2, ScrollRect.ScrollRectEvent>
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public Vector2 normalizedPosition { get => Current; set => Current = value; }
    }

    public class Dropdown : ValueControl<int, Dropdown.DropdownEvent>
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public int value { get => Current; set => Current = value; }
    }

    public class InputField : ValueControl<string, InputField.OnChangeEvent>
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text { get => Current; set => Current = value; }
    }
}
