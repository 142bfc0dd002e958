using System.Collections.Generic;
using Shared.Utilities;
using UnityEngine;

namespace Base.Buildings
{
    /// <summary>
    /// The main building: its level unlocks the other buildings and sets the coin income.
    /// </summary>
    public class Headquarters : Building
    {
        public static event LevelChanged OnHeadquartersUpgraded;

        public static Headquarters I { get; private set; }

        /// <summary>
        /// The last level whose "upgraded" popup the player has seen; null when none was seen.
        /// </summary>
        public int? SeenLevel;

        public override BuildingType Type => BuildingType.Headquarters;
        protected override int BaseCoinCost => BuildingDataContainer.Headquarters.BaseCoinCost;
        protected override int BaseMetalCost => BuildingDataContainer.Headquarters.BaseMetalCost;
        protected override int MetalStartLevel => BuildingDataContainer.Headquarters.MetalStartLevel;
        protected override float CostMultiplier => BuildingDataContainer.Headquarters.CostMultiplier;

        /// <summary>
        /// Coins earned per hour. Level 1 earns the base income, and each level multiplies it.
        /// </summary>
        public int Income => CalculateIncome(Level);
        public int NextLevelIncome => CalculateIncome(Level + 1);

        /// <summary>
        /// The building each headquarters level unlocks, keyed by that level; a level that
        /// unlocks nothing has no entry.
        /// </summary>
        public IDictionary<int, BuildingData> NewBuildings
        {
            get
            {
                var newBuildings = new Dictionary<int, BuildingData>();
                foreach (BuildingType type in System.Enum.GetValues(typeof(BuildingType)))
                {
                    var data = BuildingDataContainer.GetBuildingByType(type);
                    // The first type listed wins when two buildings unlock at the same level.
                    if (data.RequiredHQLevel > 0 && !newBuildings.ContainsKey(data.RequiredHQLevel))
                    {
                        newBuildings.Add(data.RequiredHQLevel, data);
                    }
                }
                return newBuildings;
            }
        }

        protected override void Awake()
        {
            I = this;

            base.Awake();
        }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);

            SeenLevel = data.SeenLevel;
            // A level reached while the game was closed asks for its popup too; the window decides whether it shows.
            if (UpgradeFinishTime == null) OnHeadquartersUpgraded?.Invoke();
        }

        public override void FinishUpgrade()
        {
            base.FinishUpgrade();

            OnHeadquartersUpgraded?.Invoke();
        }

        private static int CalculateIncome(int level)
        {
            return MathUtils.Round(BuildingDataContainer.Headquarters.BaseIncome * Mathf.Pow(BuildingDataContainer.Headquarters.IncomeMultiplier, level - 1));
        }
    }
}
