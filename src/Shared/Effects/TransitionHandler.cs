using System.Collections;
using Race.Misc;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Shared.Effects
{
    /// <summary>
    /// Moves between scenes; it lives from the loading screen on.
    /// </summary>
    public class TransitionHandler : MonoBehaviour
    {
        public static TransitionHandler I { get; private set; }

        private void Awake()
        {
            if (I != null && I != this)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            DontDestroyOnLoad(gameObject);
        }

        public void LoadScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// Leaves the race: lets the result sender load the Base scene once the server has
        /// answered.
        /// </summary>
        public void CompleteRace()
        {
            StartCoroutine(ICompleteRace());
        }

        private IEnumerator ICompleteRace()
        {
            // The sender of a race quit this frame starts next frame and clears the flag then, so
            // the flag is set a frame later than that.
            yield return null;
            yield return null;
            ResultSender.CanChangeScene = true;
        }
    }
}
