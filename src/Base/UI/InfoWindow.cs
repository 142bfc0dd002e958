/*
 * Fills an information popup for one building and shows it. ShowInfoWindow gets header, level,
 * description and stats strings from BuildingTexts, copies them into the labels, and reuses the
 * building's own sprite. Close hides the popup again.
 */
using Base.Buildings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class InfoWindow : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_headerText;
        [SerializeField]
        private TextMeshProUGUI m_levelText;
        [SerializeField]
        private TextMeshProUGUI m_descriptionText;
        [SerializeField]
        private TextMeshProUGUI m_statsText;
        [SerializeField]
        private Image m_buildingImage;

        public void ShowInfoWindow(Building building)
        {
            var strings = BuildingTexts.GetInfoText(building);
            SetInfoTexts(strings);

            // The building needs an Image component; the window then shows the same sprite as the
            // building.
            m_buildingImage.sprite = building.GetComponent<Image>().sprite;

            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void SetInfoTexts(BuildingTexts.BuildingInfoText buildingInfo)
        {
            m_headerText.text = buildingInfo.HeaderString;
            m_levelText.text = buildingInfo.LevelString;
            m_descriptionText.text = buildingInfo.DescriptionString;
            m_statsText.text = buildingInfo.StatsString;
        }
    }
}
