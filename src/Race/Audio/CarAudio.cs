using Race.Cars;
using UnityEngine;

namespace Race.Audio
{
    /// <summary>
    /// Sounds of one car; the race here has none.
    /// </summary>
    public class CarAudio : MonoBehaviour
    {
        /// <summary>
        /// Called by the car in its Awake.
        /// </summary>
        public void Initialize(Rigidbody2D rigidbody, float maxSpeed, CarController car)
        {
        }
    }
}
