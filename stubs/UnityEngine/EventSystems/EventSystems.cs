// Stand-in for UnityEngine.EventSystems: UIBehaviour, the event data (BaseEventData, PointerEventData),
// EventSystem (current, selection: the object that loses it is sent OnDeselect, the one that takes it
// OnSelect), the pointer and drag handler interfaces, and ExecuteEvents, with which the Host program delivers
// pointer events to the handlers of an object and its parents, as Unity's input module does. There is no
// input module or raycaster: the Host names the object it taps or drags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public InputButton button { get; set; } = InputButton.Left;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }

        public override string ToString() => $"pointer {pointerId} {button} at {position} delta {delta} press {pointerPress?.name} drag {pointerDrag?.name}";
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;

        public GameObject firstSelectedGameObject;
        public int pixelDragThreshold = 10;

        /// <summary>The first enabled event system, as in Unity.</summary>
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set
            {
                if (value == null || !s_Systems.Remove(value)) return;
                s_Systems.Insert(0, value);
            }
        }
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, null);

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == m_CurrentSelected) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        protected virtual void OnEnable()
        {
            s_Systems.Add(this);
            if (m_CurrentSelected == null && firstSelectedGameObject != null) m_CurrentSelected = firstSelectedGameObject;
        }

        protected virtual void OnDisable() => s_Systems.Remove(this);
    }

    /// <summary>Delivers events to the handlers on objects, as Unity's input modules do.</summary>
    public static class ExecuteEvents
    {
        public static Action<IPointerClickHandler, BaseEventData> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static Action<IPointerDownHandler, BaseEventData> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static Action<IPointerUpHandler, BaseEventData> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static Action<IBeginDragHandler, BaseEventData> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static Action<IDragHandler, BaseEventData> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static Action<IEndDragHandler, BaseEventData> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static Action<ISelectHandler, BaseEventData> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static Action<IDeselectHandler, BaseEventData> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
            => data as T ?? throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");

        /// <summary>The components of target that take the event: those implementing T, enabled if they are Behaviours; none on an inactive object.</summary>
        private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return new List<T>();
            return target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
        }

        /// <summary>Calls functor on every handler of T on target; true if there was any. A handler's exception is logged.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, Action<T, BaseEventData> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the nearest object from root up through its parents that handles T; returns that object, or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, Action<T, BaseEventData> functor) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, functor)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        /// <summary>The nearest object from root up through its parents that would take an event of T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
