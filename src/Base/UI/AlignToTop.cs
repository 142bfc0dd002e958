using MilkShake;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// Moves this rect down below the currency bar, once at Start.
    /// </summary>
    public class AlignToTop : MonoBehaviour
    {
        private void Start()
        {
            var offsetMin = (transform as RectTransform).anchoredPosition;
            offsetMin.y = -OverlayCanvas.ScaledCurrencyBarHeight;
            (transform as RectTransform).anchoredPosition = offsetMin;
        }
    }
}
