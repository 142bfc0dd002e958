using System;

namespace Shared.Logic
{
    /// <summary>
    /// The server's clock in UTC, which mission and repair times are measured against.
    /// </summary>
    public static class ServerTime
    {
        private static TimeSpan s_offset;

        public static DateTime Now => DateTime.UtcNow + s_offset;

        /// <summary>
        /// Takes the server's time from an answer just received, so Now follows the server even
        /// when the device clock is off.
        /// </summary>
        public static void Synchronize(DateTime serverNow)
        {
            s_offset = serverNow.ToUniversalTime() - DateTime.UtcNow;
        }
    }
}
