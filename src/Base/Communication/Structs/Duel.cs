using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// A race another player started against this player; Result is from the challenger's side
    /// and Loss is what this player lost.
    /// </summary>
    [Serializable]
    public struct Duel
    {
        public User Challenger;
        public AttackResult Result;
        public DateTime createdAt;
        public SoftCurrencies Loss;
        public Car? ChallengerCar;
    }
}
