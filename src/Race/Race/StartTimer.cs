using System.Collections;
using UnityEngine;

namespace Race.Race
{
    /// <summary>
    /// Start lights: only the first light is on at first; Countdown switches to the next light
    /// each interval, each replacing the one before, and raises OnRaceStart as the last one comes
    /// on. With 3 lights and a 1 s interval the race starts 2 s after Countdown.
    /// </summary>
    public class StartTimer : MonoBehaviour
    {
        public delegate void RaceStart();

        public static event RaceStart OnRaceStart;

        /// <summary>
        /// The scene sets only the length; Game fills the entries in Awake with the objects
        /// "Lights_0", "Lights_1" ... and leaves only the first one active.
        /// </summary>
        public GameObject[] StartingLights;

        [SerializeField] private float m_lightInterval = 1f;

        private bool m_countingDown;

        /// <summary>
        /// Runs once; a second call while or after counting down is ignored, so the race start is
        /// raised only once.
        /// </summary>
        public void Countdown()
        {
            if (m_countingDown)
                return;

            m_countingDown = true;
            StartCoroutine(ICountdown());
        }

        private IEnumerator ICountdown()
        {
            for (var i = 1; i < StartingLights.Length; i++)
            {
                yield return new WaitForSeconds(m_lightInterval);

                StartingLights[i - 1].SetActive(false);
                StartingLights[i].SetActive(true);
            }

            // A single light (or none) still gives one interval of warning before the start.
            if (StartingLights.Length < 2)
                yield return new WaitForSeconds(m_lightInterval);

            OnRaceStart?.Invoke();
        }
    }
}
