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
    }
}
