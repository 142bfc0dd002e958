using UnityEngine;
using UnityEngine.SceneManagement;

namespace Shared
{
    /// <summary>
    /// The terms of service shown before the first sign-in; accepting them starts the game.
    /// </summary>
    public class TermsOfServicePrompt : MonoBehaviour
    {
        public void Accept()
        {
            PlayerPrefs.SetInt("EulaAccepted", 1);
            SceneManager.LoadScene("LoadingScreen");
        }
    }
}
