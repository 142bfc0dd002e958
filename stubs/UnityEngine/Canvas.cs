// Stand-in for UnityEngine's canvas types: Canvas (render mode, scale factor, sorting), CanvasGroup and
// RenderMode. A root canvas that is not in world space keeps its RectTransform the size of the screen in
// its own units (screen size / scaleFactor, scaled by scaleFactor and centred on the screen's pixels), as
// Unity's overlay canvas does; a screen-space-camera canvas is placed the same way. Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private float m_ScaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
        /// <summary>A nested canvas that overrides sorting is drawn by its own sortingOrder, as a root canvas is.</summary>
        public bool overrideSorting;
        public int sortingOrder;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set { m_RenderMode = value; UpdateRect(); }
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set { m_ScaleFactor = value > 0f ? value : 0.0001f; UpdateRect(); }
        }

        public bool isRootCanvas => transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        /// <summary>Sizes a root screen-space canvas to the screen, as Unity does every frame.</summary>
        internal void UpdateRect()
        {
            if (m_gameObject == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            if (!(transform is RectTransform rt)) rt = m_gameObject.MakeRect();
            float w = Screen.width, h = Screen.height, s = m_ScaleFactor;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            rt.localScale = new Vector3(s, s, s);
            rt.localRotation = Quaternion.identity;
            rt.localPosition = new Vector3(w / 2f, h / 2f, 0f);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable = true;
        public bool ignoreParentGroups;
    }
}
