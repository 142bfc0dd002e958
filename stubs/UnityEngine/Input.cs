// Stand-in for UnityEngine's device input and screen: Screen (1080x1920),
// Input (the touches that Host sets with the stand-in hook Input.SetTouches), Touch and TouchPhase.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; } = 1080;
        public static int height { get; } = 1920;

        /// <summary>The whole screen: the stand-in has no notch or cutout.</summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] s_touches = new Touch[0];

        public static int touchCount => s_touches.Length;
        public static Touch[] touches => (Touch[])s_touches.Clone();

        /// <summary>Stand-in hook (not a Unity API): the touches reported from now on, until the next call;
        /// no arguments means no finger is down.</summary>
        public static void SetTouches(params Touch[] touches) => s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
    }
}
