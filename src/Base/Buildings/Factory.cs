using Shared.Utilities;
using UnityEngine;

namespace Base.Buildings
{
    /// <summary>
    /// Produces metal; its level sets how much per hour.
    /// </summary>
    public class Factory : Building
    {
        public static Factory I { get; private set; }

        public override BuildingType Type => BuildingType.Factory;
        protected override int BaseCoinCost => BuildingDataContainer.Factory.BaseCoinCost;
        protected override int BaseMetalCost => BuildingDataContainer.Factory.BaseMetalCost;
        protected override int MetalStartLevel => BuildingDataContainer.Factory.MetalStartLevel;
        protected override float CostMultiplier => BuildingDataContainer.Factory.CostMultiplier;

        /// <summary>
        /// Metal produced per hour. Level 1 produces the base amount, and each level multiplies it.
        /// </summary>
        public int Generation => CalculateGeneration(Level);
        public int NextLevelGeneration => CalculateGeneration(Level + 1);

        protected override void Awake()
        {
            I = this;

            base.Awake();
        }

        private static int CalculateGeneration(int level)
        {
            return MathUtils.Round(BuildingDataContainer.Factory.BaseGeneration * Mathf.Pow(BuildingDataContainer.Factory.GenerationMultiplier, level - 1));
        }
    }
}
