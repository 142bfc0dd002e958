namespace Base.Buildings
{
    /// <summary>
    /// Holds the player's cars; each level adds room for more of them.
    /// </summary>
    public class Garage : Building
    {
        public static Garage I { get; private set; }

        public override BuildingType Type => BuildingType.Garage;
        protected override int BaseCoinCost => BuildingDataContainer.Garage.BaseCoinCost;
        protected override int BaseMetalCost => BuildingDataContainer.Garage.BaseMetalCost;
        protected override int MetalStartLevel => BuildingDataContainer.Garage.MetalStartLevel;
        protected override float CostMultiplier => BuildingDataContainer.Garage.CostMultiplier;

        /// <summary>
        /// Number of cars the garage holds: the base capacity at level 1, plus a fixed number of
        /// slots per further level.
        /// </summary>
        public int Capacity => CalculateCapacity(Level);
        public int NextLevelCapacity => CalculateCapacity(Level + 1);

        protected override void Awake()
        {
            I = this;

            base.Awake();
        }

        private static int CalculateCapacity(int level)
        {
            return BuildingDataContainer.Garage.BaseCapacity + BuildingDataContainer.Garage.CapacityIncrease * (level - 1);
        }
    }
}
