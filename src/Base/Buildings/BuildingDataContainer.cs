using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Base.Buildings
{
    /// <summary>
    /// The static data of every kind of building, as loaded from the game data: one object per
    /// type with the values only that type has, found also by id and by type.
    /// </summary>
    public static class BuildingDataContainer
    {
        public class HeadquartersData : BuildingData
        {
            public int BuildCost;
            /// <summary>
            /// Coins per hour at level 1; each level multiplies it by IncomeMultiplier.
            /// </summary>
            public int BaseIncome;
            public float IncomeMultiplier;

            public override int BuildCoinCost => BuildCost;
        }

        public class GarageData : BuildingData
        {
            public int BuildCost;
            /// <summary>
            /// Cars the garage holds at level 1; each level adds CapacityIncrease.
            /// </summary>
            public int BaseCapacity;
            public int CapacityIncrease;

            public override int BuildCoinCost => BuildCost;
        }

        public class FactoryData : BuildingData
        {
            /// <summary>
            /// Metal per hour at level 1; each level multiplies it by GenerationMultiplier.
            /// </summary>
            public int BaseGeneration;
            public float GenerationMultiplier;
        }

        public class PitStopData : BuildingData
        {
            /// <summary>
            /// Each level multiplies the repair times by this.
            /// </summary>
            public float RepairTimeMultiplier;
        }

        public class RaceControlData : BuildingData
        {
            /// <summary>
            /// Each level multiplies the loot won in a race by this.
            /// </summary>
            public float LootIncrease;
            /// <summary>
            /// Each level multiplies the loot lost in a defence by this.
            /// </summary>
            public float LossMultiplier;
        }

        public class ResearchLabData : BuildingData
        {
            /// <summary>
            /// The lab level at which each technology can first be researched; the five are
            /// distinct levels from 1 to 5.
            /// </summary>
            public int EngineTechnologyStartLevel;
            public int GearboxTechnologyStartLevel;
            public int SuspensionTechnologyStartLevel;
            public int ChassisTechnologyStartLevel;
            public int TiresTechnologyStartLevel;
            /// <summary>
            /// The chance, from 0 to 1, that a lootbox is upgraded at lab level 1; each further
            /// level multiplies it by LootUpgradeChanceMultiplier.
            /// </summary>
            public float BaseLootUpgradeChance;
            public float LootUpgradeChanceMultiplier;
            public int MaximumTechnologyLevel;
            /// <summary>
            /// A research costs this times the lab's own upgrade cost at the required lab level.
            /// </summary>
            public float ResearchCostMultiplier;
        }

        public class VaultData : BuildingData
        {
            /// <summary>
            /// The most coins and metal held without a vault; each vault level multiplies them by
            /// the storage multipliers.
            /// </summary>
            public int BaseCoinStorage;
            public int BaseMetalStorage;
            public float CoinStorageMultiplier;
            public float MetalStorageMultiplier;
            /// <summary>
            /// The share of coins and metal, from 0 to 1, that other players cannot take.
            /// </summary>
            public float ProtectedCoinsFraction;
            public float ProtectedMetalFraction;
        }

        public class WarehouseData : BuildingData
        {
            /// <summary>
            /// Each level multiplies the lootbox opening times by this.
            /// </summary>
            public float OpeningTimeMultiplier;
        }

        public class PROfficeData : BuildingData
        {
            /// <summary>
            /// The rating gain chance, from 0 to 1, that each level adds.
            /// </summary>
            public float BaseRatingGainChance;
        }

        public class WorkshopData : BuildingData
        {
            /// <summary>
            /// The cost of a star upgrade for the lowest rarity; each rarity step multiplies it by
            /// UpgradeCostMultiplier.
            /// </summary>
            public int BaseUpgradeCoinCost;
            public int BaseUpgradeMetalCost;
            public float UpgradeCostMultiplier;
            /// <summary>
            /// A star upgrade takes its coin and metal cost divided by this, in seconds.
            /// </summary>
            public int TimeDivisor;
        }

        public class ConstructionYardData : BuildingData
        {
            /// <summary>
            /// Each level multiplies the upgrade times of all buildings by this.
            /// </summary>
            public float BuildTimeMultiplier;
        }

        public static HeadquartersData Headquarters { get; private set; }
        public static GarageData Garage { get; private set; }
        public static FactoryData Factory { get; private set; }
        public static PitStopData PitStop { get; private set; }
        public static RaceControlData RaceControl { get; private set; }
        public static ResearchLabData ResearchLab { get; private set; }
        public static VaultData Vault { get; private set; }
        public static WarehouseData Warehouse { get; private set; }
        public static PROfficeData PROffice { get; private set; }
        public static WorkshopData Workshop { get; private set; }
        public static ConstructionYardData ConstructionYard { get; private set; }

        private static readonly Dictionary<BuildingType, BuildingData> s_byType = new Dictionary<BuildingType, BuildingData>();

        /// <summary>
        /// Takes the data of every building type from an object keyed by the type names.
        /// </summary>
        public static void Load(JObject buildings)
        {
            Headquarters = Read<HeadquartersData>(buildings, BuildingType.Headquarters);
            Garage = Read<GarageData>(buildings, BuildingType.Garage);
            Factory = Read<FactoryData>(buildings, BuildingType.Factory);
            PitStop = Read<PitStopData>(buildings, BuildingType.PitStop);
            RaceControl = Read<RaceControlData>(buildings, BuildingType.RaceControl);
            ResearchLab = Read<ResearchLabData>(buildings, BuildingType.ResearchLab);
            Vault = Read<VaultData>(buildings, BuildingType.Vault);
            Warehouse = Read<WarehouseData>(buildings, BuildingType.Warehouse);
            PROffice = Read<PROfficeData>(buildings, BuildingType.PROffice);
            Workshop = Read<WorkshopData>(buildings, BuildingType.Workshop);
            ConstructionYard = Read<ConstructionYardData>(buildings, BuildingType.ConstructionYard);
        }

        private static T Read<T>(JObject buildings, BuildingType type) where T : BuildingData
        {
            var data = buildings[type.ToString()].ToObject<T>();
            data.Type = type;
            s_byType[type] = data;
            return data;
        }

        public static string GetIdByType(BuildingType type)
        {
            return s_byType[type].ID;
        }

        public static BuildingData GetBuildingByType(BuildingType type)
        {
            return s_byType[type];
        }

        /// <summary>
        /// Throws for an id that is no building type's.
        /// </summary>
        public static BuildingData GetBuildingById(string id)
        {
            return s_byType.Values.First(b => b.ID == id);
        }
    }
}
