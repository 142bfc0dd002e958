using System.Collections;
using System.Linq;
using Base.UI;
using Shared;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Visuals
{
    /// <summary>
    /// One running mission in the missions list: its name, picture and time to start or end. A
    /// tap opens the mission window on it.
    /// </summary>
    public class MissionCard : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_nameText;
        [SerializeField] private TextMeshProUGUI m_timerText;
        [SerializeField] private TextMeshProUGUI m_statusText;
        [SerializeField] private Image m_image;

        private Mission m_mission;

        /// <summary>
        /// The mission shown; setting it again, as joining does, refreshes the card.
        /// </summary>
        public Mission Mission
        {
            set
            {
                m_mission = value;
                ShowMission();
            }
        }

        private void OnEnable()
        {
            StartCoroutine(IUpdateTimer());
        }

        /// <summary>
        /// Bound to the card's button.
        /// </summary>
        public void Open()
        {
            // The window is in the scene, inactive until a card opens it.
            var window = Resources.FindObjectsOfTypeAll<MissionWindow>().First(w => w.gameObject.scene.isLoaded);
            window.MissionCard = this;
            window.Mission = m_mission;
        }

        private void ShowMission()
        {
            m_nameText.text = Missions.GetMissionName(m_mission.Name);
            m_image.sprite = Missions.GetMissionSpriteByName(m_mission.Name);
            m_statusText.text = m_mission.Car == null ? string.Empty : Localizations.I.Translate("MISSION_SELECTED_CAR");
            UpdateTimer();
        }

        private IEnumerator IUpdateTimer()
        {
            while (true)
            {
                UpdateTimer();
                yield return new WaitForSeconds(1);
            }
        }

        private void UpdateTimer()
        {
            if (m_mission.Name == null)
            {
                return;
            }

            if (ServerTime.Now < m_mission.StartTime)
            {
                m_timerText.text = Localizations.I.Translate("MISSION_START_TIMER", TimeUtils.TimeSpanToString(m_mission.StartTime - ServerTime.Now));
            }
            else
            {
                m_timerText.text = Localizations.I.Translate("MISSION_END_TIMER", TimeUtils.TimeSpanToString(m_mission.EndTime - ServerTime.Now));
            }
        }
    }
}
