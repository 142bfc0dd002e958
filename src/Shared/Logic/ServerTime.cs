using System;
using UnityEngine;

namespace Shared.Logic
{
    /// <summary>
    /// The server's clock in UTC, which mission and repair times are measured against.
    /// </summary>
    public static class ServerTime
    {
        private static DateTime s_syncedNow = DateTime.UtcNow;
        private static float s_syncedAt = Time.realtimeSinceStartup;

        /// <summary>
        /// The server's time at the last synchronization, counted on by the game's own clock, so
        /// neither a device clock that is off nor one set forward later moves it.
        /// </summary>
        public static DateTime Now => s_syncedNow.AddSeconds(Time.realtimeSinceStartup - s_syncedAt);

        /// <summary>
        /// Takes the server's time from an answer just received, so Now follows the server even
        /// when the device clock is off.
        /// </summary>
        public static void Synchronize(DateTime serverNow)
        {
            s_syncedNow = serverNow.ToUniversalTime();
            s_syncedAt = Time.realtimeSinceStartup;
        }
    }
}
