using Base.UI;
using Shared.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Base.Buildings
{
    /// <summary>
    /// An empty place on the map; a tap opens the build window for it.
    /// </summary>
    public class Lot : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// While a tutorial runs, only lots it has marked as targetable respond to taps.
        /// </summary>
        public bool Targetable;

        public void OnPointerClick(PointerEventData eventData)
        {
            // A tap that ends a drag of the map is not a selection.
            if (eventData.dragging)
            {
                return;
            }

            Select();
        }

        public void Select()
        {
            if (TutorialManager.I && !Targetable)
            {
                return;
            }

            Building.Deselect();

            foreach (var countdown in FindObjectsOfType<BuildingCountdown>())
            {
                countdown.CloseMenu();
            }

            // Only one build or upgrade may run at once, so while one runs the player is offered
            // to rush it instead, as Building.ShowUpgrade does.
            if (Building.UpgradingBuilding != null)
            {
                BuildingMenuWindows.I.ShowAnotherBuildWindow(false, Building.UpgradingBuilding.Type, Building.UpgradingBuilding.UpgradeCountdown.RushUpgrade);
            }
            else if (ConstructionSite.I != null)
            {
                BuildingMenuWindows.I.ShowAnotherBuildWindow(true, ConstructionSite.I.Type, ConstructionSite.I.RushBuild);
            }
            else
            {
                BuildingMenuWindows.I.ShowBuildWindow(gameObject);
            }
        }
    }
}
