/*
 * Shows a popup for starting another build or upgrade, with a rush button and a live rush cost.
 * Show picks the header and completion texts from the build flag, sets the building sprite, and
 * rebinds the rush button to the caller's action. It then writes the current cost and subscribes
 * to cost changes before activating the window. The cost comes from BuildCountdown when it exists,
 * otherwise from ConstructionSite. Close deactivates the object, which runs OnDisable and detaches
 * the handler.
 */
using Base.Buildings;
using Shared.Localization;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Base.UI
{
    public class AnotherBuildWindow : MonoBehaviour
    {
        [SerializeField]
        private Image m_buildingImage;
        [SerializeField]
        private Button m_rushButton;
        [SerializeField]
        private TextMeshProUGUI m_headerText;
        [SerializeField]
        private TextMeshProUGUI m_completeText;
        [SerializeField]
        private TextMeshProUGUI m_rushText;
        [SerializeField]
        private TextMeshProUGUI m_rushCostText;

        /// <summary>
        /// Uses BuildCountdown's cost when its instance exists; otherwise ConstructionSite.I must
        /// be non-null.
        /// </summary>
        private static int RushCost => BuildCountdown.I?.RushCost ?? ConstructionSite.I.RushCost;

        public void Show(bool build, BuildingType type, UnityAction rushAction)
        {
            if(build)
            {
                m_headerText.text = Localizations.I.Translate(nameof(Localizations.K.ANOTHER_BUILD));
                m_completeText.text = Localizations.I.Translate(nameof(Localizations.K.COMPLETE_BUILD));
            }
            else
            {
                m_headerText.text = Localizations.I.Translate(nameof(Localizations.K.ANOTHER_UPGRADE));
                m_completeText.text = Localizations.I.Translate(nameof(Localizations.K.COMPLETE_UPGRADE));
            }

            m_buildingImage.sprite = Buildings.Buildings.I.GetBuildingSprite(type);

            // Clearing first stops repeated Show calls from stacking earlier rush actions on the
            // button.
            m_rushButton.onClick.RemoveAllListeners();
            m_rushButton.onClick.AddListener(rushAction);
            SetRushText();

            // Chooses the source by the same check as RushCost, so the event and the displayed
            // cost come from one object.
            if(BuildCountdown.I != null)
                BuildCountdown.I.OnRushCostChanged += SetRushText;
            else
                ConstructionSite.I.OnRushCostChanged += SetRushText;

            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same source check as Show so the handler is removed from the object it was
        /// added to.
        /// </summary>
        private void OnDisable()
        {
            if(BuildCountdown.I != null)
                BuildCountdown.I.OnRushCostChanged -= SetRushText;
            else
                ConstructionSite.I.OnRushCostChanged -= SetRushText;
        }

        /// <summary>
        /// Public so it can also serve as the cost-change handler. Each call rewrites both the
        /// label and the cost, with the diamond symbol after the cost.
        /// </summary>
        public void SetRushText()
        {
            m_rushText.text = Localizations.I.Translate(nameof(Localizations.K.BUILD_RUSH_TEXT));
            m_rushCostText.text = $"{RushCost}{TextUtils.Diamond}";
        }
    }
}
