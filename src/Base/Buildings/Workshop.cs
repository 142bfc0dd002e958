using Shared.Cars;
using Shared.Logic;
using Shared.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Base.Buildings
{
    public class Workshop : Building, IVisitable
    {
        public static Workshop I;

        [SerializeField] private UI.CarUpgradeCountdown m_carUpgradeCountdown;
        [SerializeField] private GameObject m_workingSparks;
        [SerializeField] private Sprite m_workingSprite;
        [SerializeField] private Sprite m_notWorkingSprite;

        public Workshop() { }

        public override BuildingType Type { get { return BuildingType.Workshop; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.Workshop.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.Workshop.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.Workshop.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.Workshop.CostMultiplier; } }

        protected override void Awake()
        {
            I = this;

            base.Awake();

            // Find returns only the first match, so a single in-progress upgrade is resumed.
            Car upgradingCar = Player.Cars.Find(c => c.UpgradeFinishTime != null);
            if (upgradingCar != null)
            {
                UpgradeCar(upgradingCar);
            }
        }

        public override void SetBuildingProperties(Communication.Structs.Building data)
        {
            base.SetBuildingProperties(data);
        }

        public string UpgradeableCarTier
        {
            // Level 1 maps to rarity value 0, so each level unlocks one rarity higher. The cast
            // does not check that the value is a defined Rarity.
            get { return TextUtils.GetRarityString(((Rarity)(Level - 1))); }
        }
        public string NextLevelUpgradeableCarTier
        {
            get { return TextUtils.GetRarityString(((Rarity)(Level))); }
        }

        public void Visit()
        {
            UI.VisitableBuildingWindows.I.ShowWorkshopWindow();
        }

        public int CarUpgradeCoinCost(Rarity rarity)
        {
            // Cost grows geometrically with the rarity's numeric value. A base of 100 and a
            // multiplier of 2 at rarity value 3 give 800. The cast to int truncates any fraction.
            return (int)(BuildingDataContainer.Workshop.BaseUpgradeCoinCost * Mathf.Pow(BuildingDataContainer.Workshop.UpgradeCostMultiplier, (int)rarity));
        }
        public int CarUpgradeMetalCost(Rarity rarity)
        {
            return (int)(BuildingDataContainer.Workshop.BaseUpgradeMetalCost * Mathf.Pow(BuildingDataContainer.Workshop.UpgradeCostMultiplier, (int)rarity));
        }

        public TimeSpan CarUpgradeTime(Rarity rarity)
        {
            ConstructionYard constructionYard = ConstructionYard.I;
            int cost = CarUpgradeCoinCost(rarity) + CarUpgradeMetalCost(rarity); 
            // Time is proportional to the combined cost. For example, 800 coins plus 200 metal
            // with a divisor of 10 gives 100 seconds.
            float upgradeTimeInSeconds = cost / (float)BuildingDataContainer.Workshop.TimeDivisor;
            if (constructionYard != null)
            {
                // A construction yard divides the time by its Speed. Without one, the unscaled
                // time is used.
                upgradeTimeInSeconds /= constructionYard.Speed;
            }

            return TimeSpan.FromSeconds(upgradeTimeInSeconds);
        }

        public override void Select()
        {
            // An open car-upgrade countdown takes precedence, then a running building upgrade.
            // Only when neither is showing does selection open the building menu.
            if (m_carUpgradeCountdown.gameObject.activeSelf)
            {
                m_carUpgradeCountdown.SwitchMenu();
            }
            else if (m_upgradePanel.activeSelf)
            {
                m_upgradeCountdown.SwitchMenu();
            }
            else
            {
                Deselect();
                SelectedBuilding = this;

                m_buildingMenu.SetActive(true);
                ShowLevelText(false);
                // Centers on the building while keeping the camera's own z, so the camera's depth
                // does not change.
                Input.MapInput.I.CenterToBuilding(new Vector3(transform.position.x, transform.position.y, Camera.main.transform.position.z));

                //Close countdown menus of any open buildings
                UI.BuildingCountdown[] buildingCountdowns = GameObject.FindObjectsOfType<UI.BuildingCountdown>();
                for (int i = 0; i < buildingCountdowns.Length; i++)
                {
                    buildingCountdowns[i].CloseMenu();
                }
            }
        }
        public void UpgradeCar(Car car)
        {
            m_buildingMenu.SetActive(false);
            // The null-conditional lets this run when no WorkshopWindow is found.
            GameObject workshopWindow = UnityEngine.Object.FindObjectOfType<UI.WorkshopWindow>()?.gameObject;
            if(workshopWindow != null)
            {
                workshopWindow.SetActive(false);
            }
            // Casting the nullable difference requires UpgradeFinishTime to be set, otherwise it
            // throws InvalidOperationException. A finish time already passed yields a negative
            // span.
            TimeSpan timeRemaining = (TimeSpan)(car.UpgradeFinishTime - ServerTime.Now);
            m_carUpgradeCountdown.Initialize(timeRemaining, car);
            GetComponent<Image>().sprite = m_workingSprite;
            m_workingSparks.SetActive(true);

            // The level text stays hidden while a car is upgrading, and FinishCarUpgrade shows it
            // again.
            ShowLevelText(false);
        }

        public void FinishCarUpgrade()
        {
            GetComponent<Image>().sprite = m_notWorkingSprite;
            m_workingSparks.SetActive(false);

            ShowLevelText(true);
        }
    }
}
