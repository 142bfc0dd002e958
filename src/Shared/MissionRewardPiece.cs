using System;

namespace Shared
{
    /// <summary>
    /// One part of a mission reward: a type and how many of it.
    /// </summary>
    [Serializable]
    public struct MissionRewardPiece
    {
        public MissionRewardType Type;
        public int Amount;
    }
}
