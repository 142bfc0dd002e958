using Race.Cars;
using UnityEngine;

namespace Race.Audio
{
    /// <summary>
    /// Sounds of one car: a looping engine whose pitch follows speed, a looping off-road rumble
    /// while wheels are off the road, and a hit on each impact the car reports.
    /// </summary>
    public class CarAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource m_engineSound;
        [SerializeField] private AudioSource m_offroadSound;
        [SerializeField] private AudioSource m_impactSound;

        // Engine pitch at standstill and at top speed.
        private const float MinEnginePitch = 0.6f;
        private const float MaxEnginePitch = 1.6f;

        private Rigidbody2D m_rigidbody;
        private float m_maxSpeed;
        private CarController m_car;

        /// <summary>
        /// Called by the car in its Awake: follows its body's speed against maxSpeed and listens
        /// to its off-road and impact events.
        /// </summary>
        public void Initialize(Rigidbody2D rigidbody, float maxSpeed, CarController car)
        {
            Unsubscribe();

            m_rigidbody = rigidbody;
            m_maxSpeed = maxSpeed;
            m_car = car;

            m_car.OnEnterOffroad += StartOffroadSound;
            m_car.OnLeaveOffroad += StopOffroadSound;
            m_car.OnImpact += PlayImpactSound;

            m_offroadSound.loop = true;
            m_engineSound.loop = true;
            m_engineSound.pitch = MinEnginePitch;
            m_engineSound.Play();
        }

        private void Update()
        {
            if (m_rigidbody == null)
                return;

            var relativeSpeed = m_maxSpeed > 0f ? Mathf.Clamp01(m_rigidbody.velocity.magnitude / m_maxSpeed) : 0f;

            m_engineSound.pitch = Mathf.Lerp(MinEnginePitch, MaxEnginePitch, relativeSpeed);
            // The rumble is as loud as the car is fast, so a car standing on grass is silent.
            m_offroadSound.volume = relativeSpeed;
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void StartOffroadSound()
        {
            if (!m_offroadSound.isPlaying)
                m_offroadSound.Play();
        }

        private void StopOffroadSound()
        {
            m_offroadSound.Stop();
        }

        private void PlayImpactSound()
        {
            m_impactSound.Play();
        }

        private void Unsubscribe()
        {
            if (m_car == null)
                return;

            m_car.OnEnterOffroad -= StartOffroadSound;
            m_car.OnLeaveOffroad -= StopOffroadSound;
            m_car.OnImpact -= PlayImpactSound;
        }
    }
}
