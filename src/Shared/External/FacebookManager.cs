using System;
using Facebook.Unity;

namespace Shared.External
{
    /// <summary>
    /// The game's use of the Facebook SDK: initialization and the player's access token.
    /// </summary>
    public static class FacebookManager
    {
        /// <summary>Initializes the SDK once; callback (may be null) runs when it is ready.</summary>
        public static void Init(Action callback)
        {
            if (FB.IsInitialized)
            {
                callback?.Invoke();
                return;
            }
            FB.Init(() => callback?.Invoke());
        }

        /// <summary>Logs in to Facebook if needed and hands on the access token, or calls onFail.</summary>
        public static void GetAccessToken(Action<AccessToken> callback, Action onFail)
        {
            if (FB.IsLoggedIn)
            {
                callback(AccessToken.CurrentAccessToken);
                return;
            }
            FB.LogInWithReadPermissions(new[] { "public_profile" }, result =>
            {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
                {
                    onFail();
                }
                else
                {
                    callback(result.AccessToken);
                }
            });
        }
    }
}
