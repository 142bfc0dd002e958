/*
 * Plays the effect once when spawned and destroys its own object after the particle system's main
 * duration.
 */
using UnityEngine;


namespace Race.Effects
{
    public class CollisionParticles : MonoBehaviour
    {
        [SerializeField] private ParticleSystem m_particleSystem;
        
        
        private void Start()
        {
            m_particleSystem.Play();
            Destroy(this.gameObject, m_particleSystem.main.duration);
        }
    }
}
