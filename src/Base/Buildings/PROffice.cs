/*
 * Defines the PR office building, which takes its cost inputs from the PROffice section of
 * BuildingDataContainer and reports a rating-gain chance that grows linearly with Level.
 */
using UnityEngine;
using Shared.Cars;
using static Shared.Logic.Currencies;

namespace Base.Buildings
{
    public class PROffice : Building
    {
        public PROffice() { }

        public override BuildingType Type { get { return BuildingType.PROffice; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.PROffice.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.PROffice.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.PROffice.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.PROffice.CostMultiplier; } }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public int RatingGainChance
        {
            // The chance is a percentage that grows in a straight line with Level. For example, a
            // base chance of 0.02 at level 3 gives 100 * 0.02 * 3 = 6. Level 0 gives 0.
            get { return Mathf.RoundToInt(100 * BuildingDataContainer.PROffice.BaseRatingGainChance * Level); }
        }
        public int NextLevelRatingGainChance
        {
            get { return Mathf.RoundToInt(100 * BuildingDataContainer.PROffice.BaseRatingGainChance * (Level + 1)); }
        }
    }
}
