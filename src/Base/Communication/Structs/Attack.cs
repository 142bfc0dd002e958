using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// A race the player started against a defender; Result and Loot are from the player's side.
    /// </summary>
    [Serializable]
    public struct Attack
    {
        public User Defender;
        public AttackResult Result;
        public DateTime createdAt;
        public SoftCurrencies Loot;
        /// <summary>
        /// Null when the defender had no defending car.
        /// </summary>
        public Car? DefenderCar;
    }
}
