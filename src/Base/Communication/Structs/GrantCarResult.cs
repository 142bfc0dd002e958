using System;
using Shared.Cars;

namespace Base.Communication.Structs
{
    /// <summary>
    /// The car a lootbox gave. result is "NewCar", "DuplicateCar" or "NoRoom"; with "NoRoom" the
    /// car waits on the server until the garage is upgraded or the car is discarded.
    /// </summary>
    [Serializable]
    public struct GrantCarResult
    {
        [Serializable]
        public struct LootedCar
        {
            public string model;
            public Rarity rarity;
            public int numStars;
        }

        public string result;
        public LootedCar lootedCar;
        public Car car;
    }
}
