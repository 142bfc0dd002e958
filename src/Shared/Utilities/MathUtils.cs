using UnityEngine;

namespace Shared.Utilities
{
    /// <summary>
    /// Rounding and the diamond prices of time and of missing coins and metal.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// Seconds that one diamond buys at the bottom of the time price curve.
        /// </summary>
        private const float SecondsPerDiamond = 30f;
        private const float TimePriceExponent = 0.55f;

        /// <summary>
        /// Coins or metal that one diamond buys at the bottom of the currency price curve.
        /// </summary>
        private const float CurrencyPerDiamond = 10f;
        private const float CurrencyPriceExponent = 0.75f;

        /// <summary>
        /// Rounds half away from zero, so costs like 112.5 become 113.
        /// </summary>
        public static int Round(this float value)
        {
            return (int)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Diamonds that finish a wait of this many seconds at once. The price grows slower than
        /// the time, and any wait left costs at least one diamond. Example: 3000 s gives
        /// ceil(100^0.55) = 13.
        /// </summary>
        public static int RushCost(int seconds)
        {
            if (seconds <= 0)
            {
                return 0;
            }

            return Mathf.CeilToInt(Mathf.Pow(seconds / SecondsPerDiamond, TimePriceExponent));
        }

        /// <summary>
        /// Diamonds that buy the missing part of a coin and metal cost. The whole cost is priced on
        /// a curve that grows slower than the amount, and the missing share of it is charged.
        /// Example: 1000 total, all missing: ceil(100^0.75) = 32; half missing: 16.
        /// </summary>
        public static int SoftCurrencyToDiamonds(int totalCost, int missing)
        {
            if (missing <= 0 || totalCost <= 0)
            {
                return 0;
            }

            float wholePrice = Mathf.Pow(totalCost / CurrencyPerDiamond, CurrencyPriceExponent);
            return Mathf.CeilToInt(wholePrice * Mathf.Min(missing, totalCost) / totalCost);
        }
    }
}
