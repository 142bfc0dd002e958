// Stand-in for the PlayFab client SDK (namespaces PlayFab, PlayFab.ClientModels): the calls the game makes, answered
// in process. Accounts live in the file StandIn.PlayFabService.StatePath; store and catalog come from GameData.json;
// purchase receipts are checked against those the billing stand-in issued (StandIn.Billing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using PlayFab.ClientModels;
using StandIn;
using Account = StandIn.PlayFabService.Account;

namespace PlayFab
{
    /// <summary>
    /// The members here take plain sequential values, unlike the PlayFab SDK, where each code
    /// carries its own fixed number, so casting one to int does not give the number the service
    /// uses.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Success, Unknown, ConnectionError, ServiceUnavailable, NotAuthenticated, InvalidParams, AccountNotFound,
        UsernameNotAvailable, NameNotAvailable, ProfaneDisplayName, AccountAlreadyLinked, LinkedAccountAlreadyClaimed,
        InvalidFacebookToken, AccountNotLinked, StoreNotFound, InvalidReceipt, ReceiptAlreadyUsed
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public string GenerateErrorReport()
        {
            string report = ApiEndpoint + ": " + ErrorMessage;
            if (ErrorDetails != null)
                foreach (var pair in ErrorDetails) report += "\n" + pair.Key + ": " + string.Join(", ", pair.Value);
            return report;
        }

        public override string ToString() => GenerateErrorReport();
    }

    public static class PlayFabClientAPI
    {
        private static string s_playFabId;   // the signed-in account

        private class Failure : Exception
        {
            public readonly PlayFabError Error;
            public Failure(PlayFabErrorCode code, string message, int http = 400, string field = null, string detail = null)
            {
                Error = new PlayFabError { HttpCode = http, HttpStatus = http == 503 ? "ServiceUnavailable" : "BadRequest", Error = code, ErrorMessage = message };
                if (field != null) Error.ErrorDetails = new Dictionary<string, List<string>> { { field, new List<string> { detail } } };
            }
        }

        // Answers on the main thread at the next frame: the result, or the error.
        private static void Call<T>(string api, Action<T> ok, Action<PlayFabError> fail, Func<T> body, bool needsLogin = true)
        {
            // Each API in this class takes customData and drops it, whereas the PlayFab SDK hands
            // it back on the result and on the error.
            Runtime.Post(() =>
            {
                T result = default;
                PlayFabError error = null;
                try
                {
                    if (PlayFabService.Unreachable) throw new Failure(PlayFabErrorCode.ServiceUnavailable, "Service Unavailable", 503);
                    if (needsLogin && s_playFabId == null) throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
                    result = body();
                }
                catch (Failure f) { error = f.Error; }
                if (error != null) { error.ApiEndpoint = "/Client/" + api; fail?.Invoke(error); }
                else ok?.Invoke(result);
            });
        }

        private static T Change<T>(Func<PlayFabService.State, T> work) => PlayFabService.Use(work, true);

        private static Account Me(PlayFabService.State state) =>
            state.Accounts.FirstOrDefault(a => a.PlayFabId == s_playFabId)
            ?? throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");

        private static LoginResult SignIn(Account account, bool created)
        {
            // The ticket is only the account id plus random hex made here, and no later call
            // checks it: every call relies on s_playFabId alone, while the PlayFab service checks
            // the ticket sent with each request.
            account.SessionTicket = account.PlayFabId + "-" + RandomNumberGenerator.GetHexString(16) + "-" + RandomNumberGenerator.GetHexString(32);
            s_playFabId = account.PlayFabId;
            // LastLoginTime is the moment of this sign-in here; the PlayFab service gives the time
            // of the previous login instead.
            return new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = account.SessionTicket, NewlyCreated = created, LastLoginTime = DateTime.UtcNow };
        }

        private static Account NewAccount(PlayFabService.State state)
        {
            string id;
            do id = RandomNumberGenerator.GetHexString(16); while (state.Accounts.Any(a => a.PlayFabId == id));
            var account = new Account { PlayFabId = id };
            state.Accounts.Add(account);
            return account;
        }

        private static string FacebookUser(string accessToken) =>
            Facebook.Unity.AccessToken.UserIdOf(accessToken) ?? throw new Failure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook token");

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("LoginWithCustomID", resultCallback, errorCallback, () => Change(state =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw new Failure(PlayFabErrorCode.InvalidParams, "Invalid input parameters", field: "CustomId", detail: "The CustomId field is required.");
                var account = state.Accounts.FirstOrDefault(a => a.CustomId == request.CustomId);
                if (account != null) return SignIn(account, false);
                if (request.CreateAccount != true) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                account = NewAccount(state);
                account.CustomId = request.CustomId;
                return SignIn(account, true);
            }), needsLogin: false);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("LoginWithFacebook", resultCallback, errorCallback, () => Change(state =>
            {
                string fbUser = FacebookUser(request.AccessToken);
                var account = state.Accounts.FirstOrDefault(a => a.FacebookUserId == fbUser);
                if (account != null) return SignIn(account, false);
                if (request.CreateAccount == false) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                account = NewAccount(state);
                account.FacebookUserId = fbUser;
                return SignIn(account, true);
            }), needsLogin: false);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("LinkFacebookAccount", resultCallback, errorCallback, () => Change(state =>
            {
                string fbUser = FacebookUser(request.AccessToken);
                var me = Me(state);
                var other = state.Accounts.FirstOrDefault(a => a.FacebookUserId == fbUser && a != me);
                if (other != null)
                {
                    if (request.ForceLink != true) throw new Failure(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Another user is already linked to this Facebook account");
                    other.FacebookUserId = null;
                }
                else if (me.FacebookUserId != null && me.FacebookUserId != fbUser && request.ForceLink != true)
                    throw new Failure(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to another Facebook account");
                me.FacebookUserId = fbUser;
                return new LinkFacebookAccountResult();
            }));
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("UnlinkFacebookAccount", resultCallback, errorCallback, () => Change(state =>
            {
                var me = Me(state);
                if (me.FacebookUserId == null) throw new Failure(PlayFabErrorCode.AccountNotLinked, "No Facebook account is linked to this account");
                me.FacebookUserId = null;
                return new UnlinkFacebookAccountResult();
            }));
        }

        /// <summary>
        /// The profanity check is just these seven words, matched anywhere in the name and ignoring
        /// case; the PlayFab service applies its own filter instead.
        /// </summary>
        private static readonly string[] s_profanity = { "fuck", "shit", "cunt", "bitch", "asshole", "bastard", "wanker" };

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("UpdateUserTitleDisplayName", resultCallback, errorCallback, () => Change(state =>
            {
                string name = request.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25)
                    throw new Failure(PlayFabErrorCode.InvalidParams, "Invalid input parameters", field: "DisplayName", detail: "The DisplayName field must be between 3 and 25 characters long.");
                if (s_profanity.Any(word => name.Contains(word, StringComparison.OrdinalIgnoreCase)))
                    throw new Failure(PlayFabErrorCode.ProfaneDisplayName, "The display name contains profanity");
                var me = Me(state);
                if (state.Accounts.Any(a => a != me && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                    throw new Failure(PlayFabErrorCode.NameNotAvailable, "Name not available");
                me.DisplayName = name;
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            }));
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("GetStoreItems", resultCallback, errorCallback, () =>
            {
                // A null StoreId is taken as the Default store here, while the PlayFab API
                // requires StoreId.
                if (request.StoreId != null && request.StoreId != "Default") throw new Failure(PlayFabErrorCode.StoreNotFound, "Store not found");
                // The store comes from the Store section of GameData.json and fills only the item
                // id and one RM price for each item; the SDK's StoreItem has more fields, which
                // stay unset.
                var store = PlayFabService.GameData("Store").Select(s => new StoreItem
                {
                    ItemId = (string)s["ItemId"],
                    RealCurrencyPrices = new Dictionary<string, uint> { { "RM", (uint)s["Price"] } }
                }).ToList();
                return new GetStoreItemsResult { StoreId = "Default", Store = store };
            });
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("GetCatalogItems", resultCallback, errorCallback, () => new GetCatalogItemsResult
            {
                Catalog = PlayFabService.GameData("Catalog").Select(c => new CatalogItem
                {
                    ItemId = (string)c["ItemId"],
                    DisplayName = (string)c["DisplayName"],
                    Bundle = new CatalogItemBundleInfo { BundledVirtualCurrencies = new Dictionary<string, uint> { { "DI", (uint)c["Diamonds"] } } }
                }).ToList()
            });
        }

        // A receipt the billing stand-in issued, used once: grants the item's diamonds to the signed-in account.
        private static T Redeem<T>(Billing.Receipt receipt, T result) where T : class => Change(state =>
        {
            // A receipt counts as valid only if Billing issued it in this process, and nothing is
            // checked with Google or Apple as the PlayFab service would.
            if (receipt == null) throw new Failure(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid");
            if (state.Accounts.Any(a => a.Purchases.Any(p => p.TransactionID == receipt.TransactionID)))
                throw new Failure(PlayFabErrorCode.ReceiptAlreadyUsed, "Receipt has already been used");
            var me = Me(state);
            me.Purchases.Add(new PlayFabService.Purchase { ItemId = receipt.ProductId, TransactionID = receipt.TransactionID });
            var item = PlayFabService.GameData("Catalog").FirstOrDefault(c => (string)c["ItemId"] == receipt.ProductId);
            me.VirtualCurrency.TryGetValue("DI", out int diamonds);
            me.VirtualCurrency["DI"] = diamonds + (item == null ? 0 : (int)item["Diamonds"]);
            return result;
        });

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Call("ValidateGooglePlayPurchase", resultCallback, errorCallback,
                () => Redeem(Billing.Issued(request.ReceiptJson, request.Signature), new ValidateGooglePlayPurchaseResult()));
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // PurchasePrice and CurrencyCode are ignored here, though the PlayFab API requires
            // both for iOS receipts.
            Call("ValidateIOSReceipt", resultCallback, errorCallback,
                () => Redeem(Billing.Issued(request.ReceiptData), new ValidateIOSReceiptResult()));
        }
    }
}

namespace PlayFab.ClientModels
{
    /// <summary>
    /// These models carry only a few of the SDK's fields, so any other field the real classes offer
    /// is missing here.
    /// </summary>
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    public class LoginWithFacebookRequest { public string AccessToken; public bool? CreateAccount; }
    public class LoginResult { public string SessionTicket; public string PlayFabId; public bool NewlyCreated; public DateTime? LastLoginTime; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

    public class GetStoreItemsRequest { public string StoreId; }
    public class GetStoreItemsResult { public string StoreId; public List<StoreItem> Store; }
    public class StoreItem { public string ItemId; public Dictionary<string, uint> RealCurrencyPrices; }

    public class GetCatalogItemsRequest { }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class CatalogItem { public string ItemId; public string DisplayName; public CatalogItemBundleInfo Bundle; }
    public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }

    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; }
    public class ValidateGooglePlayPurchaseResult { }
    public class ValidateIOSReceiptRequest { public string ReceiptData; public int PurchasePrice; public string CurrencyCode; }
    public class ValidateIOSReceiptResult { }

    public class LinkFacebookAccountRequest { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult { }
    public class UnlinkFacebookAccountRequest { }
    public class UnlinkFacebookAccountResult { }
}
