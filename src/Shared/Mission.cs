using System;

namespace Shared
{
    /// <summary>
    /// A timed mission event: cars join before StartTime, and at EndTime each player's Standing
    /// picks a reward bracket. Car is the player's car in it, or null when none is sent.
    /// </summary>
    [Serializable]
    public struct Mission
    {
        public string _id;
        public string Name;
        public string Surface;
        public int Standing;
        public DateTime StartTime;
        public DateTime EndTime;
        public Base.Communication.Structs.Car? Car;
        public MissionReward[] Rewards;
    }
}
