// Stand-in for UnityEngine.UI's layout parts: CanvasScaler (sets its root Canvas's scale factor from the
// screen size, as Unity's scaler does each frame), ScrollRect (content dragged within its viewport, clamped,
// normalized positions; no inertia) and the layout groups (they hold their settings; children are not
// arranged).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] public float matchWidthOrHeight;

        protected virtual void OnEnable() => Handle();
        protected virtual void Update() => Handle();

        /// <summary>The scale factor for the current screen (physical size is taken as constant pixel size).</summary>
        private float ComputeScale()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            float rx = Screen.width / Math.Max(referenceResolution.x, 1e-5f);
            float ry = Screen.height / Math.Max(referenceResolution.y, 1e-5f);
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Math.Min(rx, ry);
                case ScreenMatchMode.Shrink: return Math.Max(rx, ry);
                default:
                    // Blends the two ratios in log space, so that 0.5 weighs a doubling and a halving alike.
                    double log = Math.Log2(rx) * (1 - matchWidthOrHeight) + Math.Log2(ry) * matchWidthOrHeight;
                    return (float)Math.Pow(2, log);
            }
        }

        protected void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float s = ComputeScale();
            if (float.IsNaN(s) || float.IsInfinity(s) || s <= 0) s = 1f;
            canvas.scaleFactor = s;
            canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStart, m_ContentStart;

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public void StopMovement() => m_Velocity = Vector2.zero;

        protected RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        /// <summary>The content's corners (min, max) in the view's local space.</summary>
        private (Vector2 min, Vector2 max) ContentBounds()
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(c);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return (min, max);
        }

        private (Vector2 min, Vector2 max) ViewBounds()
        {
            Rect r = viewRect.rect;
            return (r.position, r.position + r.size);
        }

        /// <summary>How far the content must move along the axis to stay over the view (content smaller than the view stays within it).</summary>
        private float Overshoot(int axis)
        {
            var (cMinV, cMaxV) = ContentBounds();
            var (vMinV, vMaxV) = ViewBounds();
            float cMin = cMinV[axis], cMax = cMaxV[axis], vMin = vMinV[axis], vMax = vMaxV[axis];
            float excess = (vMax - vMin) - (cMax - cMin);
            if (excess > 0)
            {
                cMin -= excess * content.pivot[axis];
                cMax += excess * (1 - content.pivot[axis]);
            }
            if (cMin > vMin) return vMin - cMin;
            if (cMax < vMax) return vMax - cMax;
            return 0f;
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position == content.anchoredPosition) return;
            content.anchoredPosition = position;
            if (movementType != MovementType.Unrestricted)
                content.anchoredPosition += new Vector2(horizontal ? Overshoot(0) : 0, vertical ? Overshoot(1) : 0);
            onValueChanged.Invoke(normalizedPosition);
        }

        private Vector2 LocalPoint(Vector2 screen) => viewRect.InverseTransformPoint(screen);

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            m_Velocity = Vector2.zero;
            m_PointerStart = LocalPoint(eventData.position);
            m_ContentStart = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            Vector2 before = content.anchoredPosition;
            SetContentAnchoredPosition(m_ContentStart + (LocalPoint(eventData.position) - m_PointerStart));
            if (Time.unscaledDeltaTime > 0) m_Velocity = (content.anchoredPosition - before) / Time.unscaledDeltaTime;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
            m_Velocity = Vector2.zero;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }

        /// <summary>0 when the content's start edge is at the view's, 1 when its end edge is.</summary>
        private float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            var (cMin, cMax) = ContentBounds();
            var (vMin, vMax) = ViewBounds();
            float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
            if (hidden <= 0 || Mathf.Approximately(hidden, 0)) return vMin[axis] > cMin[axis] ? 1f : 0f;
            return (vMin[axis] - cMin[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            var (cMin, cMax) = ContentBounds();
            var (vMin, vMax) = ViewBounds();
            float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
            float shift = (vMin[axis] - value * hidden) - cMin[axis];
            if (Mathf.Abs(shift) < 0.01f) return;
            Vector2 position = content.anchoredPosition;
            position[axis] += shift;
            content.anchoredPosition = position;
            m_Velocity[axis] = 0;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
        public bool childControlHeight = true;
        public bool reverseArrangement;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }
}
