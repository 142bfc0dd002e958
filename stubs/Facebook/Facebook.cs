// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): init, read-permission login and logout. Login
// always succeeds as the device's one Facebook user, whose id is kept in the PlayFab stand-in's accounts file
// (StandIn.PlayFabService.StatePath) and made at the first login; the token string is derived from that id.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using StandIn;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        private const string Prefix = "EAASTANDIN";

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
        public DateTime? LastRefresh { get; }

        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions; LastRefresh = lastRefresh;
        }

        internal static AccessToken For(string userId, IEnumerable<string> permissions) =>
            new AccessToken(Prefix + userId, userId, DateTime.UtcNow.AddDays(60), permissions ?? new[] { "public_profile" }, DateTime.UtcNow);

        /// <summary>The Facebook user a stand-in token names, or null for a token it did not make.</summary>
        internal static string UserIdOf(string tokenString) =>
            tokenString != null && tokenString.StartsWith(Prefix, StringComparison.Ordinal) && tokenString.Length > Prefix.Length
                ? tokenString.Substring(Prefix.Length) : null;
    }

    internal class LoginResult : ILoginResult
    {
        public AccessToken AccessToken { get; set; }
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// onHideUnity is never called in this stub, while the Facebook SDK calls it when its own
        /// UI covers or uncovers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Runtime.Post(() =>
            {
                IsInitialized = true;
                // The SDK restores a login made at an earlier start.
                string user = PlayFabService.Use(s => s.FacebookLoggedIn ? s.FacebookUserId : null, false);
                if (user != null && AccessToken.CurrentAccessToken == null) AccessToken.CurrentAccessToken = AccessToken.For(user, null);
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized) throw new InvalidOperationException("FB.Init() has not been called");
            // In this stub, login never shows a dialog, and its result never carries Error or
            // Cancelled. The Facebook SDK asks the user and can report either outcome.
            Runtime.Post(() =>
            {
                string user = PlayFabService.Use(s =>
                {
                    s.FacebookUserId ??= "10" + RandomNumberGenerator.GetString("0123456789", 13);
                    s.FacebookLoggedIn = true;
                    return s.FacebookUserId;
                }, true);
                AccessToken.CurrentAccessToken = AccessToken.For(user, permissions);
                var result = new LoginResult { AccessToken = AccessToken.CurrentAccessToken };
                result.RawResult = "{\"user_id\":\"" + user + "\",\"access_token\":\"" + result.AccessToken.TokenString + "\"}";
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            PlayFabService.Use(s => s.FacebookLoggedIn = false, true);
        }
    }
}
