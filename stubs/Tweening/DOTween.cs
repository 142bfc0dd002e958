// Stand-in for the DOTween plug-in (namespace DG.Tweening). The game only names the namespace (a leftover
// `using` in Base/UI/MissionWindow.cs), so this holds its core: DOTween.To a float, SetEase, OnComplete, Kill, KillAll,
// run by the same frame loop as LeanTween (StandIn.Tweening).
using StandIn.Tweening;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InSine, OutSine, InOutSine, InBack, OutBack, InOutBack, OutElastic, InBounce, OutBounce }

    public class Tween : TweenCore
    {
        internal Tween() => m_ease = Easing.Get("OutQuad");
        public void Kill() => Stop();
        public bool IsActive() => IsRunning;
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = Easing.Get(ease.ToString()); return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action == null ? null : () => action(); return t; }
    }

    public static class DOTween
    {
        /// <summary>Tweens a value from what getter gives when it starts to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new Tweener();
            float from = 0;
            t.m_begin = () => from = getter();
            t.m_apply = r => setter(from + (endValue - from) * r);
            t.Start(null, duration);
            return t;
        }

        public static int KillAll() => TweenRunner.Stop(t => t is Tween);
    }
}
