using System.Collections.Generic;

namespace Base.Communication.Structs
{
    public struct PlayerStats
    {
        public int races;
        public int victories;
        public string bestCar;
        public Dictionary<string, TrackRecords> trackRecords;

        public float WinFraction
        {
            // Zero with zero races (it read 0/0 = NaN, shown as "NaN %" on a new player's profile).
            get { return races == 0 ? 0f : (float)victories / races; }
        }
    }
}
