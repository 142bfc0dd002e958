using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Race.Race
{
    /// <summary>
    /// Clock of the player's race: runs from the start signal, records a time at every lap change
    /// of the player's car and gives the fastest lap. Shows the running time if a text is set.
    /// </summary>
    public class RaceTimer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_timeText;

        private readonly List<float> m_lapTimes = new List<float>();

        private bool m_running;
        private float m_time;
        private float m_lapStartTime;

        /// <summary>
        /// Shortest recorded lap in seconds; float.MaxValue when no lap was recorded, the value a
        /// quit race reports.
        /// </summary>
        public float FastestLap
        {
            get
            {
                return m_lapTimes.Count == 0 ? float.MaxValue : m_lapTimes.Min();
            }
        }

        public void StartTimer()
        {
            m_lapTimes.Clear();
            m_time = 0f;
            m_lapStartTime = 0f;
            m_running = true;

            ShowTime();
        }

        /// <summary>
        /// Records the time since the previous lap change (or the start). The first record is the
        /// run-up from the grid to the first crossing of the line.
        /// </summary>
        public void Lap()
        {
            if (!m_running)
                return;

            m_lapTimes.Add(m_time - m_lapStartTime);
            m_lapStartTime = m_time;
        }

        public void StopTimer()
        {
            m_running = false;

            ShowTime();
        }

        /// <summary>
        /// Drops the run-up from the grid to the first crossing, which is not a full lap.
        /// </summary>
        public void RemoveFirstLap()
        {
            if (m_lapTimes.Count > 0)
                m_lapTimes.RemoveAt(0);
        }

        private void Update()
        {
            if (!m_running)
                return;

            // Scaled time, so the clock stands still while the race is paused.
            m_time += Time.deltaTime;

            ShowTime();
        }

        private void ShowTime()
        {
            if (m_timeText == null)
                return;

            // E.g. 75.5 s shows as "1:15.50".
            var minutes = Mathf.FloorToInt(m_time / 60f);
            m_timeText.text = string.Format("{0}:{1:00.00}", minutes, m_time - minutes * 60f);
        }
    }
}
