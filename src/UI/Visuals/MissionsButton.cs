using System.Collections;
using System.Linq;
using Shared;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;

namespace UI.Visuals
{
    /// <summary>
    /// The button that opens the list of running missions. While the player has a car in a
    /// mission it counts down to that mission's start or end.
    /// </summary>
    public class MissionsButton : MonoBehaviour
    {
        private static MissionsButton s_instance;

        [SerializeField] private GameObject m_missionsPanel;
        [SerializeField] private TextMeshProUGUI m_timerText;

        private struct MissionList
        {
            public Mission[] missions;
        }

        private void Awake()
        {
            s_instance = this;
        }

        private void OnEnable()
        {
            StartCoroutine(IUpdateTimer());
        }

        /// <summary>
        /// Bound to the button: opens the missions list with fresh missions, or closes it.
        /// </summary>
        public void ToggleMissions()
        {
            bool show = !m_missionsPanel.activeSelf;
            m_missionsPanel.SetActive(show);

            if (show)
            {
                Missions.UpdateMissions();
            }
        }

        /// <summary>
        /// Asks the server which missions run now and which one holds the player's car, and waits
        /// for the answer.
        /// </summary>
        public static IEnumerator IUpdateMissions()
        {
            var request = Server.Server.Get("missions");
            yield return request.SendWebRequest();
            var list = Server.Server.ParseResponse<MissionList>(request);
            request.Dispose();

            Missions.ActiveMission = (list.missions ?? new Mission[0])
                .Where(m => m.Car != null)
                .Select(m => (Mission?)m)
                .FirstOrDefault();

            if (s_instance != null)
            {
                s_instance.UpdateTimer();
            }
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
            var mission = Missions.ActiveMission;
            if (mission == null)
            {
                m_timerText.text = string.Empty;
            }
            else if (ServerTime.Now < mission.Value.StartTime)
            {
                m_timerText.text = Localizations.I.Translate("MISSION_START_TIMER", TimeUtils.TimeSpanToString(mission.Value.StartTime - ServerTime.Now));
            }
            else
            {
                m_timerText.text = Localizations.I.Translate("MISSION_END_TIMER", TimeUtils.TimeSpanToString(mission.Value.EndTime - ServerTime.Now));
            }
        }
    }
}
