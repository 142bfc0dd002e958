using UnityEngine;

namespace Race.UI
{
    /// <summary>
    /// In-race menu: the pause button stops time and opens the pause menu, whose buttons resume
    /// the race or quit it as a defeat through Game.QuitRace.
    /// </summary>
    public class RaceUI : MonoBehaviour
    {
        [SerializeField] private GameObject m_pauseButton;
        [SerializeField] private GameObject m_pauseMenu;

        private bool m_paused;
        private bool m_quit;

        private void Awake()
        {
            m_pauseMenu.SetActive(false);
        }

        private void OnDestroy()
        {
            // Time must not stay stopped in the next scene.
            if (m_paused)
                Time.timeScale = 1f;
        }

        /// <summary>
        /// Called when the player finishes; the race can no longer be paused or quit.
        /// </summary>
        public void HidePauseButton()
        {
            Resume();
            m_pauseButton.SetActive(false);
        }

        /// <summary>
        /// Bound to the pause button.
        /// </summary>
        public void Pause()
        {
            if (m_paused || m_quit)
                return;

            m_paused = true;
            Time.timeScale = 0f;
            m_pauseMenu.SetActive(true);
        }

        /// <summary>
        /// Bound to the pause menu's resume button.
        /// </summary>
        public void Resume()
        {
            if (!m_paused)
                return;

            m_paused = false;
            Time.timeScale = 1f;
            m_pauseMenu.SetActive(false);
        }

        /// <summary>
        /// Bound to the pause menu's quit button; reports a defeat and leaves the race once.
        /// </summary>
        public void Quit()
        {
            if (m_quit)
                return;

            m_quit = true;
            Resume();
            m_pauseButton.SetActive(false);

            Race.Game.I.QuitRace();
        }
    }
}
