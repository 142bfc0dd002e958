using UnityEngine;
using Base.Buildings;

namespace Base.UI
{
    public class BuildingMenuWindows : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake; if more than one instance exists, the one whose Awake runs last replaces
        /// the others.
        /// </summary>
        public static BuildingMenuWindows I;

        [SerializeField] private InfoWindow m_infoWindow;
        [SerializeField] private UpgradeWindow m_upgradeWindow;
        [SerializeField] private BuildWindow m_buildWindow;
        [SerializeField] private AnotherBuildWindow m_anotherBuildWindow;
        [SerializeField] private NotEnoughCurrencyWindow m_notEnoughCurrencyWindow;

        private void Awake() => I = this;

        public void ShowInfoWindow(Building building) => m_infoWindow.ShowInfoWindow(building);

        public void ShowUpgradeWindow(Building building) => m_upgradeWindow.ShowUpgradeWindow(building);

        public void ShowBuildWindow(GameObject lot) => m_buildWindow.ShowBuildWindow(lot);

        public void ShowAnotherBuildWindow(bool build, BuildingType type, UnityEngine.Events.UnityAction rushAction) =>
            m_anotherBuildWindow.Show(build, type, rushAction);

        public void ShowNotEnoughCurrencyWindow(CurrencyUseReason reason, int totalCoinCost, int totalMetalCost,
            UnityEngine.Events.UnityAction action) =>
            m_notEnoughCurrencyWindow.Show(reason, totalCoinCost, totalMetalCost, action);

        /// <summary>
        /// Deactivates all five window objects, whether or not they are showing, so callers need
        /// not know which one is open.
        /// </summary>
        public void CloseMenuWindows()
        {
            m_infoWindow.gameObject.SetActive(false);
            m_upgradeWindow.gameObject.SetActive(false);
            m_buildWindow.gameObject.SetActive(false);
            m_anotherBuildWindow.gameObject.SetActive(false);
            m_notEnoughCurrencyWindow.gameObject.SetActive(false);
        }
    }
}
