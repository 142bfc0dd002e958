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
            // With zero races this gives NaN when there are also zero victories, and infinity
            // otherwise.
            get { return (float)victories / races; }
        }
    }
}
