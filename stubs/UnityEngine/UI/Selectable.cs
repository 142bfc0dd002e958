// Stand-in for UnityEngine.UI's selectables: Selectable (interactable, target graphic, CanvasGroup rule),
// Button (onClick on a pointer click), Toggle (isOn, onValueChanged),
// Slider (value clamped to 0..1, onValueChanged on change) and InputField (text, onValueChanged; editing
// starts when it takes the selection or a click, and onEndEdit is sent when it ends: on losing the selection
// or on disable). Nothing is drawn; the transitions of colours and sprites are not modelled.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        protected bool isPointerDown { get; private set; }

        /// <summary>Interactable, and no CanvasGroup above (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            return true;
        }

        /// <summary>As the editor does when a selectable is added beside a graphic: that graphic is its target.</summary>
        protected virtual void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false;
        }

        /// <summary>A selectable takes the selection; the input module keeps it when the press is on it.</summary>
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A left click on an active, interactable toggle flips it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] protected float m_Value;
        public RectTransform fillRect;
        public RectTransform handleRect;
        public SliderEvent onValueChanged = new SliderEvent();

        public virtual float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, 0f, 1f);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable, IPointerClickHandler, IDeselectHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";

        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType = ContentType.Standard;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => SetText(value, true); }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', value.Length) : value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>Starts editing (focus at once, not at the next frame).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Ends editing; onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();

        /// <summary>A tap on the field is its own: editing starts again, and the tap reaches no button it sits in.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        protected virtual void OnDisable() => DeactivateInputField();
    }
}
