using Shared.IAP;
using UnityEngine;

namespace Shared.Analytics
{
    /// <summary>
    /// The game's wrapper of its analytics service, which isn't here: each event is logged.
    /// </summary>
    public static class Analytics
    {
        private static void LogEvent(string name, params object[] values)
        {
            Debug.Log("Analytics: " + name + " " + string.Join(", ", values));
        }

        public static void InappPurchaseEvent(Item item)
        {
            LogEvent("InappPurchase", item.Name, item.Price, item.PriceCurrency);
        }
    }
}
