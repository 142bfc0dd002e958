using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// The player's best lap on one track, in seconds.
    /// </summary>
    [Serializable]
    public struct TrackRecords
    {
        public string track;
        public float fastestLap;
    }
}
