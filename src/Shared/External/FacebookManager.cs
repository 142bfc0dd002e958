using System;
using Facebook.Unity;
using PlayFab;
using Shared.PlayFab;
using UnityEngine;

namespace Shared.External
{
    /// <summary>
    /// The game's use of the Facebook SDK: initialization, the player's access token, and linking
    /// the player's account to Facebook.
    /// </summary>
    public static class FacebookManager
    {
        /// <summary>
        /// Why linking failed.
        /// </summary>
        public enum Error
        {
            /// <summary>The Facebook account already belongs to another player.</summary>
            ExistingFacebookUser,
            /// <summary>No Facebook access token could be had.</summary>
            LoginFailed,
            Unknown
        }

        /// <summary>
        /// PlayerPrefs key of how the game signs in on start: 0 with the device, 1 with Facebook.
        /// </summary>
        private const string LoginMethodKey = "LoginMethod";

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

        /// <summary>
        /// Links the signed-in player to their Facebook account. With forceLink, an account that
        /// already belongs to another player is taken over.
        /// </summary>
        public static void LinkFacebookAccount(bool forceLink, Action callback, Action<Error> errorCallback)
        {
            GetAccessToken(
                token => PlayFabManager.LinkFacebookAccount(token, forceLink, callback, code => errorCallback(ToError(code))),
                () => errorCallback(Error.LoginFailed));
        }

        /// <summary>
        /// Unlinks Facebook from the player; the next start signs in with the device again.
        /// </summary>
        public static void UnlinkFacebookAccount(Action callback)
        {
            PlayFabManager.UnlinkFacebookAccount(() =>
            {
                PlayerPrefs.SetInt(LoginMethodKey, (int)PlayFabManager.LoginMethod.Auto);
                callback();
            });
        }

        /// <summary>
        /// Logs out of Facebook; the next start signs in with the device.
        /// </summary>
        public static void LogOut()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }
            PlayerPrefs.SetInt(LoginMethodKey, (int)PlayFabManager.LoginMethod.Auto);
        }

        private static Error ToError(PlayFabErrorCode code)
        {
            switch (code)
            {
                case PlayFabErrorCode.LinkedAccountAlreadyClaimed:
                    return Error.ExistingFacebookUser;
                default:
                    return Error.Unknown;
            }
        }
    }
}
