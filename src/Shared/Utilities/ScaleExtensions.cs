using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace Shared.Utilities
{
    /// <summary>
    /// Pop-in effects: an object grows from nothing past its size, then settles back to it. The
    /// tweens run even while the object is still inactive, so it can be shown a frame later at its
    /// starting scale.
    /// </summary>
    public static class ScaleExtensions
    {
        /// <summary>
        /// How far past its size the object grows before settling.
        /// </summary>
        private const float Overshoot = 1.2f;

        /// <summary>
        /// The size each object had before its first pop, so a pop started during another one
        /// still ends at the true size.
        /// </summary>
        private static readonly ConditionalWeakTable<TMP_Text, StrongBox<float>> s_fontSizes = new ConditionalWeakTable<TMP_Text, StrongBox<float>>();
        private static readonly ConditionalWeakTable<GameObject, StrongBox<Vector3>> s_scales = new ConditionalWeakTable<GameObject, StrongBox<Vector3>>();

        /// <summary>
        /// Grows the font size from 0 to past its size over growTime seconds, then back to its
        /// size over settleTime seconds.
        /// </summary>
        public static void ScaleTextOverTime(this TextMeshProUGUI text, float growTime, float settleTime)
        {
            float fontSize = s_fontSizes.GetValue(text, t => new StrongBox<float>(t.fontSize)).Value;
            float duration = growTime + settleTime;

            LeanTween.cancel(text.gameObject);
            text.fontSize = 0;
            LeanTween.value(text.gameObject, ratio => text.fontSize = fontSize * PopScale(ratio * duration, growTime, settleTime), 0f, 1f, duration);
        }

        /// <summary>
        /// Grows the object's scale from 0 to past its scale over growTime seconds, then back to
        /// its scale over settleTime seconds.
        /// </summary>
        public static void ScaleSizeOverTime(this GameObject gameObject, float growTime, float settleTime)
        {
            Vector3 scale = s_scales.GetValue(gameObject, go => new StrongBox<Vector3>(go.transform.localScale)).Value;
            float duration = growTime + settleTime;

            LeanTween.cancel(gameObject);
            gameObject.transform.localScale = Vector3.zero;
            LeanTween.value(gameObject, ratio => gameObject.transform.localScale = scale * PopScale(ratio * duration, growTime, settleTime), 0f, 1f, duration);
        }

        private static float PopScale(float time, float growTime, float settleTime)
        {
            if (time < growTime)
            {
                return Mathf.Lerp(0f, Overshoot, time / growTime);
            }
            if (settleTime <= 0f)
            {
                return 1f;
            }
            return Mathf.Lerp(Overshoot, 1f, (time - growTime) / settleTime);
        }
    }
}
