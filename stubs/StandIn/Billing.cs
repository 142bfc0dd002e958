// Stand-in support for the app-store billing stand-in (stubs/Purchasing): purchases answer unpaid unless a test has
// set a product's next purchase paid; the receipts of paid purchases are recorded so the PlayFab stand-in checks them.
// Not a Unity IAP API.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace StandIn
{
    public static class Billing
    {
        /// <summary>A receipt that the billing stand-in issued for a paid purchase.</summary>
        public class Receipt
        {
            public string ProductId;
            public string TransactionID;
            public string Unified;    // product.receipt: {"Store","TransactionID","Payload"}
            public string Payload;    // {"json","signature"}
            public string Json;       // the Google Play purchase data
            public string Signature;
        }

        private static readonly HashSet<string> s_paidNext = new HashSet<string>();
        private static readonly List<Receipt> s_issued = new List<Receipt>();

        /// <summary>Makes the next purchase of that product paid. Only tests call it.</summary>
        public static void SetNextPurchasePaid(string productId)
        {
            lock (s_issued) s_paidNext.Add(productId);
        }

        /// <summary>The issued receipt with that purchase data and signature, or null.</summary>
        public static Receipt Issued(string receiptJson, string signature)
        {
            lock (s_issued) return s_issued.Find(r => r.Json == receiptJson && r.Signature == signature);
        }

        /// <summary>The issued receipt given in any of its forms (unified, payload or purchase data), or null.</summary>
        public static Receipt Issued(string receipt)
        {
            lock (s_issued) return s_issued.Find(r => receipt != null && (r.Unified == receipt || r.Payload == receipt || r.Json == receipt));
        }

        internal static bool TakePaid(string productId)
        {
            lock (s_issued) return s_paidNext.Remove(productId);
        }

        internal static Receipt Issue(string productId)
        {
            string token = RandomNumberGenerator.GetHexString(32, true);
            var r = new Receipt { ProductId = productId, TransactionID = token };
            r.Json = JsonConvert.SerializeObject(new
            {
                orderId = "GPA." + RandomNumberGenerator.GetString("0123456789", 20),
                packageName = "standin.game",
                productId,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                purchaseToken = token
            });
            r.Signature = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            r.Payload = JsonConvert.SerializeObject(new { json = r.Json, signature = r.Signature });
            r.Unified = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = token, Payload = r.Payload });
            lock (s_issued) s_issued.Add(r);
            return r;
        }
    }
}
