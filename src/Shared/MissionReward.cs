using System;

namespace Shared
{
    /// <summary>
    /// The reward for finishing a mission at a standing from MinStanding to MaxStanding, inclusive.
    /// </summary>
    [Serializable]
    public struct MissionReward
    {
        public int MinStanding;
        public int MaxStanding;
        public MissionRewardPiece[] Rewards;
    }
}
