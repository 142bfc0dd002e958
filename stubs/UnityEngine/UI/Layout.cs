// Stand-in for UnityEngine.UI's layout parts: CanvasScaler (sets its root Canvas's scale factor from the
// screen size, as Unity's scaler does each frame).
using System;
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
}
