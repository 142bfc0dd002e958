using Shared.Logic;
using static Shared.Logic.Currencies;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Buildings
{
    public class ResearchLab : Building, IVisitable
    {
        public static ResearchLab I;
        public Dictionary<int, int> TechnologyStartingLevels;

        public ResearchLab() { }

        public override BuildingType Type { get { return BuildingType.ResearchLab; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.ResearchLab.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.ResearchLab.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.ResearchLab.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.ResearchLab.CostMultiplier; } }

        protected override void Awake()
        {
            I = this;

            base.Awake();
            // The keys are start levels, so two technologies configured with the same start level
            // make Add throw. NextLevelTechnology expects keys 1 to 5 to exist.
            TechnologyStartingLevels = new Dictionary<int, int>();
            TechnologyStartingLevels.Add(BuildingDataContainer.ResearchLab.EngineTechnologyStartLevel, 0);
            TechnologyStartingLevels.Add(BuildingDataContainer.ResearchLab.GearboxTechnologyStartLevel, 1);
            TechnologyStartingLevels.Add(BuildingDataContainer.ResearchLab.SuspensionTechnologyStartLevel, 2);
            TechnologyStartingLevels.Add(BuildingDataContainer.ResearchLab.ChassisTechnologyStartLevel, 3);
            TechnologyStartingLevels.Add(BuildingDataContainer.ResearchLab.TiresTechnologyStartLevel, 4);
        }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public int LootUpgradeChance
        {
            // The exponent Level - 1 makes level 1 yield exactly the base chance. For example, a
            // base of 0.05 and a multiplier of 1.2 at level 3 give 5 * 1.44 = 7.2, which rounds to
            // 7.
            get { return Mathf.RoundToInt((BuildingDataContainer.ResearchLab.BaseLootUpgradeChance * 100) * Mathf.Pow(BuildingDataContainer.ResearchLab.LootUpgradeChanceMultiplier, Level - 1)); }
        }
        public int NextLevelLootUpgradeChance
        {
            get { return Mathf.RoundToInt((BuildingDataContainer.ResearchLab.BaseLootUpgradeChance * 100) * Mathf.Pow(BuildingDataContainer.ResearchLab.LootUpgradeChanceMultiplier, Level)); }
        }
        public bool TechnologiesAvailable
        {
            // Both sides are multiplied by 5, so this is equivalent to Level <
            // MaximumTechnologyLevel.
            get { return Level * 5 < BuildingDataContainer.ResearchLab.MaximumTechnologyLevel * 5; }
        }
        public int NextLevelTechnology
        {
            // Cycles through the keys 1 to 5. Level 7 gives 7 % 5 + 1 = 3, which is then looked up
            // as a starting-level key. A missing key throws KeyNotFoundException.
            get { return TechnologyStartingLevels[Level % 5 + 1]; }
        }

        public int NextLevelTechnologyLevel
        {
            // Integer division moves the tier up every five levels: levels 0–4 give 1, and levels
            // 5–9 give 2.
            get { return Level / 5 + 1; }
        }

        public int TechnologyCoinCost(int labLevelRequired)
        {
            // Priced like upgrading the lab to labLevelRequired, multiplied by
            // ResearchCostMultiplier. A labLevelRequired of 1 uses the base cost unscaled by
            // CostMultiplier.
            return MathUtils.Round(BuildingDataContainer.ResearchLab.ResearchCostMultiplier * BaseCoinCost * Mathf.Pow(CostMultiplier, labLevelRequired - 1));
        }

        public int TechnologyMetalCost(int labLevelRequired)
        {
            return MathUtils.Round(BuildingDataContainer.ResearchLab.ResearchCostMultiplier * BaseMetalCost * Mathf.Pow(CostMultiplier, labLevelRequired - 1));
        }

        public void Visit()
        {
            UI.VisitableBuildingWindows.I.ShowResearchLabWindow();
        }
    }
}
