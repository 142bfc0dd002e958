/*
 * Base for the race cars. Each FixedUpdate runs acceleration, drift, turning and waypoint tracking
 * through the subclass hooks, then counts laps and toggles the off-road dust. The trigger
 * callbacks keep the off-road wheel count, the oil flag and the checkpoint flags that lap counting
 * reads. A lap counts only after Checkpoint and then Checkpoint_2 are passed, before the car
 * reaches waypoint 0 or leaves the StartLine trigger. The collision callbacks raise OnImpact,
 * spawn collision particles and open a short m_collided window that pauses acceleration and drift
 * for non-player cars.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Race.Track;
using static Race.Track.Surface;
using Race.Effects;
using Race.Audio;

namespace Race.Cars
{
    public abstract class CarController : MonoBehaviour
    {
        [SerializeField] private CollisionParticles m_collisionParticles;
        [SerializeField] private ParticleSystem m_leftOffRoadParticles;
        [SerializeField] private ParticleSystem m_rightOffRoadParticles;
        [SerializeField] protected Skidmarks m_skidmarksPrefab;
        [SerializeField] protected Transform m_leftRearTire;
        [SerializeField] protected Transform m_rightRearTire;
        [SerializeField] protected CarAudio m_carAudio;

        public Shared.Cars.Car Car;

        protected Rigidbody2D m_rigidbody;

        protected float m_turnTime;

        /// <summary>
        /// Held turn inputs in press order. The last entry, 1 for left or -1 for right, sets the
        /// direction in PlayerCarController.Turn.
        /// </summary>
        protected List<int> m_turnDirection = new List<int>();

        protected int m_currentLap;
        protected bool m_finished;

        protected int m_currentWaypoint;
        protected float m_maxAngularVelocity = 300f;

        /// <summary>
        /// Number of OffRoad triggers currently overlapped, raised on enter and lowered on exit.
        /// Accelerate divides it by 4 to get the speed penalty.
        /// </summary>
        protected int m_wheelsOffRoad;

        protected Vector2 m_oldVelocity;

        /// <summary>
        /// Set when the lap was already counted at waypoint 0, so leaving the StartLine right
        /// afterwards does not count it again. It is cleared on that exit.
        /// </summary>
        private bool m_hasReturnedToStartLine;

        /// <summary>
        /// Both flags start true so that the first pass over the line, before any checkpoint,
        /// counts lap 1.
        /// </summary>
        protected bool m_checkPointCleared = true;
        protected bool m_checkPointTwoCleared = true;

        protected bool m_offRoad;

        protected bool m_turning;

        protected bool m_collided;

        protected bool m_oil;

        /// <summary>
        /// Finish place. It stays int.MaxValue until the car finishes, then takes the CarsFinished
        /// count at that moment.
        /// </summary>
        public int FinalStanding = int.MaxValue;

        public bool OverlapStartLine;

        protected const float MaxOffRoadPenalty = 0.8f;

        protected Skidmarks m_leftSkidmarks;
        protected Skidmarks m_rightSkidmarks;

        /// <summary>
        /// Dust colours per surface for SetParticlesColor. Only Asphalt and Gravel have entries, so
        /// any other key throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<SurfaceType, Color> m_particleColors = new Dictionary<SurfaceType, Color>
        {
            { SurfaceType.Asphalt, new Color32(99, 99, 99, 255) },
            { SurfaceType.Gravel, new Color32(0, 79, 7, 255) }
        };

        public delegate void EnterOffroad();

        public event EnterOffroad OnEnterOffroad;

        public delegate void LeaveOffroad();

        public event LeaveOffroad OnLeaveOffroad;

        public delegate void Impact();

        public event Impact OnImpact;


        public delegate void PlayerLapChanged();

        /// <summary>
        /// Static, so one subscription hears the lap change from any car instance. ChangeLap raises
        /// it only for the player's car, meaning a PlayerCarController or AICarController.Player.
        /// </summary>
        public static event PlayerLapChanged OnPlayerLapChanged;

        public delegate void PlayerFinished();

        public static event PlayerFinished OnPlayerFinished;

        /// <summary>
        /// Returns from (1 - 2)
        /// </summary>
        public int Standing
        {
            // Compares this car against AICarController.Enemy. The higher lap ranks first; on the
            // same lap the higher or equal waypoint index ranks first, so a tie gives this car 1.
            get
            {
                if (m_currentLap > AICarController.Enemy.CurrentLap)
                    return 1;
                else if (m_currentLap < AICarController.Enemy.CurrentLap)
                    return 2;
                else
                {
                    if (m_currentWaypoint >= AICarController.Enemy.CurrentWaypoint)
                        return 1;
                    else
                        return 2;
                }
            }
        }

        public int CurrentLap
        {
            get
            {
                return m_currentLap;
            }
        }

        public int CurrentWaypoint
        {
            get
            {
                return m_currentWaypoint;
            }
        }

        protected abstract void UpdateWaypoint();

        protected abstract void Turn();

        public abstract void SetStartingWaypoint(int waypoint);

        protected virtual void Awake()
        {
            m_rigidbody = GetComponent<Rigidbody2D>();

            if (m_carAudio == null)
                return;

            m_carAudio.Initialize(m_rigidbody, Car.MaximumSpeed, this);
        }


        protected virtual void FixedUpdate()
        {
            // Before the race starts and after finishing, no driving logic runs. Spin stops and
            // speed decays by 10% per physics step, e.g. 10 → 9 → 8.1.
            if (!Race.Game.I.GameStarted || m_finished)
            {
                m_rigidbody.angularVelocity = 0f;
                m_rigidbody.velocity *= 0.9f;
                return;
            }

            // During the 0.1 s collision window only the player keeps accelerating and drifting;
            // other cars coast.
            if (!m_collided || (this is PlayerCarController))
            {
                Accelerate();
                ApplyDrift();
            }

            // On oil, Turn is skipped, so the spin tripled on entering the oil is left in place.
            if (!m_oil)
                Turn();

            UpdateWaypoint();

            // ChangeLap clears both checkpoint flags, so the lap counts once even if the car stays
            // at waypoint 0 for several steps.
            if (m_currentWaypoint == 0 && m_checkPointCleared && m_checkPointTwoCleared)
            {
                ChangeLap();
                m_hasReturnedToStartLine = true;
            }


            // Dust plays only while a wheel is off road and speed is above 1. Stopping checks only
            // the left system because both systems are always started and stopped together.
            if (m_wheelsOffRoad > 0)
            {
                if (m_rigidbody.velocity.magnitude > 1f)
                {
                    m_leftOffRoadParticles.Play();
                    m_rightOffRoadParticles.Play();
                }
            }
            else
            {
                if (m_leftOffRoadParticles.isPlaying)
                {
                    m_leftOffRoadParticles.Stop();
                    m_rightOffRoadParticles.Stop();
                }
            }
        }

        /// <summary>
        /// Chooses a force that adds maxSpeed / Car.Acceleration to the speed per second, so
        /// Car.Acceleration is roughly the time in seconds from rest to top speed. Example:
        /// MaximumSpeed 10 with two wheels off road gives Lerp(1, 0.8, 0.5) = 0.9, a cap of 9. With
        /// fixedDeltaTime 0.02, Acceleration 2, speed 3 and drag 0, the target is 3 + 0.02 / 2 × 9
        /// = 3.09, so the force is 4.5 × mass along the car's facing. Lerp clamps, so more than
        /// four overlaps still give 0.8.
        /// </summary>
        protected virtual void Accelerate()
        {
            float maxSpeed = Car.MaximumSpeed;

            maxSpeed *= Mathf.Lerp(1f, MaxOffRoadPenalty, m_wheelsOffRoad / 4f);


            if (m_rigidbody.velocity.magnitude >= maxSpeed)
                return;

            float accelerationTime = Car.Acceleration;

            var newVelocity = m_rigidbody.velocity.magnitude + Time.fixedDeltaTime / accelerationTime * maxSpeed;

            // Dividing by (1 - fixedDeltaTime × drag) raises the target to allow for the
            // rigidbody's linear drag; with drag 0 the target is unchanged.
            var vel = newVelocity / (1f - Time.fixedDeltaTime * m_rigidbody.drag);

            var accelVel = vel - m_rigidbody.velocity.magnitude;

            var accelFactor = accelVel / Time.fixedDeltaTime;

            var force = accelFactor * m_rigidbody.mass;

            m_rigidbody.AddForce(transform.up * force);

        }

        /// <summary>
        /// Keeps the forward part of the velocity and 90% of the sideways part, then restores the
        /// original speed. Sliding therefore turns gradually into the facing direction without
        /// losing speed, and zero velocity stays zero.
        /// </summary>
        protected virtual void ApplyDrift()
        {
            m_rigidbody.velocity = (ForwardVelocity() + RightVelocity() * 0.9f).normalized * m_rigidbody.velocity.magnitude;
        }

        protected void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.tag == "StartLine")
            {
                OverlapStartLine = true;
            }

            if (other.gameObject.tag == "OffRoad")
            {
                // OnEnterOffroad fires only on the change from 0 to 1 overlaps, and not after
                // finishing.
                if (m_wheelsOffRoad == 0)
                {
                    if (!m_finished)
                        OnEnterOffroad?.Invoke();
                }

                m_wheelsOffRoad++;
            }
            else if (other.gameObject.tag == "Oil")
            {
                m_oil = true;

                // Triples the current spin. FixedUpdate skips Turn while m_oil is set, so steering
                // cannot override this spin until the car leaves the oil.
                m_rigidbody.angularVelocity *= 3f;
            }
        }


        private void ChangeLap()
        {
            OverlapStartLine = false;
            m_currentLap++;
            if (this is PlayerCarController || this == AICarController.Player)
                OnPlayerLapChanged?.Invoke();

            m_checkPointCleared = false;
            m_checkPointTwoCleared = false;
        }

        protected void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.tag == "OffRoad")
            {
                m_wheelsOffRoad--;

                // OnLeaveOffroad fires when the last overlap ends, whether or not the car has
                // finished.
                if (m_wheelsOffRoad == 0)
                {
                    OnLeaveOffroad?.Invoke();
                }
            }
            else if (other.gameObject.tag == "StartLine")
            {
                // Counts the lap here only if FixedUpdate has not already counted it on reaching
                // waypoint 0.
                if (!m_hasReturnedToStartLine && m_checkPointCleared && m_checkPointTwoCleared)
                {
                    ChangeLap();
                }

                // Lap count starts the race at 1 on the first crossing, so finishing needs count
                // above NumberOfLaps. Leaving the line sets m_finished, so the place taken is
                // fixed by finish order, and a finished car leaving the line again counts no more.
                if (!m_finished && m_currentLap > Race.Game.I.NumberOfLaps)
                {
                    m_finished = true;
                    Race.Game.I.CarsFinished++;
                    FinalStanding = Race.Game.I.CarsFinished;
                    if (this is PlayerCarController || this == AICarController.Player)
                        OnPlayerFinished?.Invoke();
                }

                // Clears the checkpoints even without a lap change, so reversing over the line
                // does not keep a lap ready to count, and lets the next lap count here again.
                m_checkPointCleared = false;
                m_checkPointTwoCleared = false;
                m_hasReturnedToStartLine = false;
            }
            else if (other.gameObject.tag == "Checkpoint")
            {
                // Passing Checkpoint resets the second flag, so Checkpoint_2 counts only after
                // Checkpoint. Crossing the two out of order leaves the lap uncounted.
                m_checkPointCleared = true;
                m_checkPointTwoCleared = false;
            }
            else if (other.gameObject.tag == "Checkpoint_2")
            {
                m_checkPointTwoCleared = true;
            }
            else if (other.gameObject.tag == "Oil")
            {
                m_oil = false;
            }
        }

        protected virtual void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.contacts.Length == 0)
                return;

            if (collision.gameObject.tag == "Car")
            {
                // Impact strength is the relative speed along the contact normal. For example,
                // closing at 5 straight along the normal gives 5, which passes the threshold of 2
                // and gives an impulse of 2.5. Grazing contacts are ignored.
                var force = Mathf.Abs(Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity));

                if (force > 2f)
                {
                    // Pushes this car's own body (otherRigidbody, the receiving side) along the
                    // normal, away from the other car, with half the impact strength as an impulse at
                    // the contact point; the other car does the same in its own handler.
                    collision.otherRigidbody.AddForceAtPosition(collision.contacts[0].normal * force * 0.5f, collision.contacts[0].point, ForceMode2D.Impulse);
                    SpawnCollisionParticles(collision);

                    OnImpact?.Invoke();

                    Collide();
                }
            }
            else if (collision.gameObject.tag == "Wall")
            {
                // Any wall contact raises OnImpact and spawns particles regardless of speed, but
                // only the player gets the collision window.
                if (this is PlayerCarController)
                {
                    Collide();
                }

                OnImpact?.Invoke();

                SpawnCollisionParticles(collision);
            }
        }

        protected void SpawnCollisionParticles(Collision2D collision)
        {
            var pos = new Vector3(collision.contacts[0].point.x, collision.contacts[0].point.y, -1f);
            // The angle points opposite the normal: a normal of (1, 0) gives Atan2(0, -1) = 180°,
            // applied about the z axis, with the effect placed at z = -1.
            float rot = Mathf.Atan2(-collision.contacts[0].normal.y, -collision.contacts[0].normal.x) * Mathf.Rad2Deg;

            Quaternion q = Quaternion.AngleAxis(rot, Vector3.forward);

            Instantiate(m_collisionParticles, pos, q);
        }

        /// <summary>
        /// Restarting by name means a new hit within 0.1 s extends the window rather than being cut
        /// short by the earlier run's reset. The string must match the ICollide method name.
        /// </summary>
        protected void Collide()
        {
            StopCoroutine("ICollide");
            StartCoroutine("ICollide");
        }

        protected IEnumerator ICollide()
        {
            m_collided = true;

            yield return new WaitForSeconds(0.1f);

            m_collided = false;
        }

        /// <summary>
        /// Projects the velocity onto the car's facing; RightVelocity does the same along
        /// transform.right, and the two parts sum back to the full velocity.
        /// </summary>
        protected Vector2 ForwardVelocity()
        {
            return transform.up * Vector2.Dot(m_rigidbody.velocity, transform.up);
        }

        protected Vector2 RightVelocity()
        {
            return transform.right * Vector2.Dot(m_rigidbody.velocity, transform.right);
        }

        /// <summary>
        /// The module structs write through to the particle systems. Each side gets the surface
        /// colour as its start colour and as the only colour key of its colour-over-lifetime
        /// gradient.
        /// </summary>
        public void SetParticlesColor(SurfaceType surfaceType)
        {
            var leftMainModule = m_leftOffRoadParticles.main;
            var rightMainModule = m_rightOffRoadParticles.main;
            var leftColOverLifeModule = m_leftOffRoadParticles.colorOverLifetime;
            var rightColOverLifeModule = m_rightOffRoadParticles.colorOverLifetime;

            leftMainModule.startColor = m_particleColors[surfaceType];
            var leftColor = leftColOverLifeModule.color;
            var leftGradient = leftColor.gradient;
            leftGradient.colorKeys = new GradientColorKey[] { new GradientColorKey(m_particleColors[surfaceType], 0) };
            leftColor.gradient = leftGradient;
            leftColOverLifeModule.color = leftGradient;

            rightMainModule.startColor = m_particleColors[surfaceType];
            var rightColor = rightColOverLifeModule.color;
            var rightGradient = rightColor.gradient;
            rightGradient.colorKeys = new GradientColorKey[] { new GradientColorKey(m_particleColors[surfaceType], 0) };
            rightColor.gradient = rightGradient;
            rightColOverLifeModule.color = rightGradient;

        }
    }
}
