using Shared.Cars;
using Shared.Logic;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Buildings
{
    public class PitStop : Building, IVisitable
    {
        private IDictionary<Rarity, int> m_repairTimes;

        public PitStop() { }

        public static PitStop I { get; private set; }
        public override BuildingType Type { get { return BuildingType.PitStop; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.PitStop.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.PitStop.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.PitStop.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.PitStop.CostMultiplier; } }

        protected override void Awake()
        {
            base.Awake();

            I = this;
            m_repairTimes = ParseRepairTimes();
        }
        public IDictionary<Rarity, int> RepairTimes { get { return m_repairTimes; } }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public int RepairSpeed
        {
            // Reported as a speed percentage, the inverse of the compounded time factor. A
            // multiplier of 0.9 at level 2 gives 100 / 0.81 ≈ 123.46, which rounds to 123. Level 0
            // always gives 100.
            get { return Mathf.RoundToInt(100 / (Mathf.Pow(BuildingDataContainer.PitStop.RepairTimeMultiplier, Level))); }
        }
        public int NextLevelRepairSpeed
        {
            get { return Mathf.RoundToInt(100 / (Mathf.Pow(BuildingDataContainer.PitStop.RepairTimeMultiplier, Level + 1))); }
        }

        public void Visit()
        {
            UI.NavbarGarageButton garageButton = Object.FindObjectOfType<UI.NavbarGarageButton>();
            garageButton.ShowWindow();
        }

        public static int GetRepairTime(Car car)
        {
            if (I != null)
            {
                // Scales the base time by the same multiplier^Level factor that RepairSpeed
                // inverts. A rarity with no entry in title data throws KeyNotFoundException.
                return Mathf.RoundToInt(I.RepairTimes[car.Rarity] * Mathf.Pow(BuildingDataContainer.PitStop.RepairTimeMultiplier, I.Level));
            }
            else
            {
                // With no pit stop instance there is no level to apply, so the base title-data
                // time is returned. It is parsed again on every call.
                return Mathf.RoundToInt(ParseRepairTimes()[car.Rarity]);
            }
        }

        private static IDictionary<Rarity, int> ParseRepairTimes()
        {
            Dictionary<Rarity, int> repairTimes = new Dictionary<Rarity, int>();
            LitJson.JsonData data = TitleData.Data["Car"]["Repair time"];
            foreach (KeyValuePair<string, LitJson.JsonData> item in data)
            {
                // Keys must match Rarity member names exactly, because Enum.Parse is
                // case-sensitive here. Values must be numeric strings, or int.Parse throws. A
                // repeated key makes Add throw.
                repairTimes.Add((Rarity)System.Enum.Parse(typeof(Rarity), item.Key), int.Parse((string)item.Value));
            }

            return repairTimes;
        }
    }
}
