// Stand-in for Google Play Games sign-in, which is not here: UserName is this machine's user name.
using System;
using UnityEngine;

namespace Shared.Android
{
    /// <summary>
    /// The device's player identity: a stable id made on the first start and kept in PlayerPrefs.
    /// </summary>
    public static class PlayGamesManager
    {
        private const string PlayerIdKey = "DevicePlayerID";

        public static string UserName => Environment.UserName;

        public static void GetPlayerID(Action<string> callback)
        {
            if (!PlayerPrefs.HasKey(PlayerIdKey))
            {
                PlayerPrefs.SetString(PlayerIdKey, Guid.NewGuid().ToString("N"));
            }
            callback(PlayerPrefs.GetString(PlayerIdKey));
        }
    }
}
