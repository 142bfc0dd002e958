using UnityEngine;

namespace Race.Audio
{
    /// <summary>
    /// Race scene sound player reached through the static I; the race scene holds one, and Awake
    /// overwrites I.
    /// </summary>
    public class SoundFX : MonoBehaviour
    {
        [SerializeField] private AudioSource m_victorySound;

        public static SoundFX I;

        private void Awake()
        {
            I = this;
        }

        public void PlayVictorySound() => m_victorySound.Play();
    }
}
