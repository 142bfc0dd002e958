/*
 * Implements the race control building, which reports LootIncrease and LootLost as percentages.
 * Each comes from a multiplier raised to Level, with Level + 1 variants for upgrade previews.
 */
using UnityEngine;


namespace Base.Buildings
{
    public class RaceControl : Building
    {
        public RaceControl() { }

        public override BuildingType Type { get { return BuildingType.RaceControl; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.RaceControl.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.RaceControl.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.RaceControl.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.RaceControl.CostMultiplier; } }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public int LootIncrease
        {
            // Growth compounds with Level. A multiplier of 1.1 at level 3 gives 100 * 1.331 =
            // 133.1, which rounds to 133. Level 0 always gives 100.
            get { return Mathf.RoundToInt(100 * Mathf.Pow(BuildingDataContainer.RaceControl.LootIncrease, Level)); }
        }
        public int LootLost
        {
            // Uses the same compounding with LossMultiplier, so a multiplier below 1 makes the
            // value fall as Level rises.
            get { return Mathf.RoundToInt(100 * Mathf.Pow(BuildingDataContainer.RaceControl.LossMultiplier, Level)); }
        }

        public int NextLevelLootIncrease
        {
            get { return Mathf.RoundToInt(100 * Mathf.Pow(BuildingDataContainer.RaceControl.LootIncrease, Level + 1)); }
        }
        public int NextLevelLootLost
        {
            get { return Mathf.RoundToInt(100 * Mathf.Pow(BuildingDataContainer.RaceControl.LossMultiplier, Level + 1)); }
        }
    }
}
