/*
 * Implements the warehouse building, which reports its opening speed as a percentage. Visiting it
 * opens the warehouse window through the navbar button in the scene.
 */
using UnityEngine;
using Shared.Cars;
using Shared.Logic;

namespace Base.Buildings
{
    public class Warehouse : Building, IVisitable
    {
        public Warehouse() { }

        public override BuildingType Type { get { return BuildingType.Warehouse; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.Warehouse.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.Warehouse.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.Warehouse.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.Warehouse.CostMultiplier; } }

        public int OpeningSpeed
        {
            // Inverse of the compounded opening-time factor. A multiplier of 0.8 at level 1 gives
            // 100 / 0.8 = 125. Level 0 always gives 100.
            get { return Mathf.RoundToInt(100 / (Mathf.Pow(BuildingDataContainer.Warehouse.OpeningTimeMultiplier, Level))); }
        }
        public int NextLevelOpeningSpeed
        {
            get { return Mathf.RoundToInt(100 / (Mathf.Pow(BuildingDataContainer.Warehouse.OpeningTimeMultiplier, Level + 1))); }
        }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public void Visit()
        {
            // Requires a NavbarWarehouseButton in the scene, because FindObjectOfType returns null
            // when none is found.
            UI.NavbarWarehouseButton warehouseButton = Object.FindObjectOfType<UI.NavbarWarehouseButton>();
            warehouseButton.ShowWindow();
        }
    }
}
