using System;
using Shared.Cars;

namespace Base.Communication.Structs
{
    /// <summary>
    /// One car as the server sends it. Model is the id of its Shared.Cars.Model.
    /// </summary>
    [Serializable]
    public struct Car
    {
        public string _id;
        public string Model;
        public Rarity Rarity;
        public int Stars;
        /// <summary>
        /// Durability segments (0 to 4) the car had at RepairStarted; one segment comes back per
        /// repair time after that.
        /// </summary>
        public int Durability;
        /// <summary>
        /// Null means the car is undamaged.
        /// </summary>
        public DateTime? RepairStarted;
        /// <summary>
        /// Null means no star upgrade is in progress.
        /// </summary>
        public DateTime? UpgradeFinishTime;
    }
}
