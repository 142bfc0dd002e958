/*
 * Steers the player's car from held left and right inputs. Turn sets the spin from a rate that
 * grows with the car's relative top speed, its current speed and how long the turn has been held.
 * When input stops, IStopTurning eases the spin out over an inertia time. While turning,
 * ApplyDrift mixes in the velocity direction saved after the previous FixedUpdate, so the heading
 * lags behind the nose. Acceleration applies the technology boost, and the current waypoint
 * follows the nearest point on the middle lane.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Race.Track;

using Shared.Logic;

namespace Race.Cars
{
    public class PlayerCarController : CarController
    {
        /// <summary>
        /// Set to the most recently awakened instance.
        /// </summary>
        public static PlayerCarController I;


        private Technologies.TechnologyBoost m_boost;

        private int m_middleLane;

        private const float SkidmarksTurnTimeThreshold = 0.3f;

        private const float MinTurnRateMultiplierFromCar = 2f;
        private const float MaxTurnRateMultiplierFromCar = 4f;
        private const float MinTurnRateMultiplierFromVelocity = 0.5f;
        private const float MaxTurnRateMultiplierFromVelocity = 1f;
        private const float MinTurnRateMultiplierFromTime = 0.5f;
        private const float MaxTurnRateMultiplierFromTime = 1f;
        private const float MaxTurnTime = 0.2f;
        private const float MinInertiaTime = 0.1f;
        private const float MaxInertiaTime = 0.3f;
        private const float MinInertia = 0.75f;
        private const float MaxInertia = 1.25f;
        private const float BaseTurnRate = 50f;
        private const float TurnSlowdownFactor = 0.99f;

        private bool m_stoppingTurning;

        private int PreviousWaypoint
        {
            get
            {
                // Wraps backwards: with 20 waypoints, the previous of waypoint 0 is 19.
                // NextWaypoint wraps 19 to 0 the same way.
                return m_currentWaypoint - 1 < 0 ? Race.Game.I.Waypoints[m_middleLane].Count - 1 : m_currentWaypoint - 1;
            }
        }

        private int NextWaypoint
        {
            get
            {
                return m_currentWaypoint + 1 >= Race.Game.I.Waypoints[m_middleLane].Count ? 0 : m_currentWaypoint + 1;
            }
        }

        private float TurnRateMultiplierFromCar
        {
            get
            {
                return Mathf.Lerp(MinTurnRateMultiplierFromCar, MaxTurnRateMultiplierFromCar, Car.RelativeMaximumSpeed);
            }
        }

        private float TurnRateMultiplierFromVelocity
        {
            get
            {
                return Mathf.Lerp(MinTurnRateMultiplierFromVelocity, MaxTurnRateMultiplierFromVelocity, m_rigidbody.velocity.magnitude / Car.MaximumSpeed);
            }
        }

        private float TurnRateMultiplierFromTime
        {
            get
            {
                return Mathf.Lerp(MinTurnRateMultiplierFromTime, MaxTurnRateMultiplierFromTime, m_turnTime / MaxTurnTime);
            }
        }

        private float TurnRate
        {
            get
            {
                // Product of three clamped Lerp factors. For example, relative top speed 0.5 (×3),
                // half of top speed (×0.75) and 0.1 s held (×0.75) give 50 × 3 × 0.75 × 0.75 ≈
                // 84.4 degrees per second.
                return BaseTurnRate *
                    TurnRateMultiplierFromCar *
                    TurnRateMultiplierFromVelocity *
                    TurnRateMultiplierFromTime;
            }
        }

        private float InertiaTime
        {
            get
            {
                // Faster cars coast for less time, from 0.3 s down to 0.1 s, scaled by how much of
                // the 0.2 s build-up the turn reached. For example, relative top speed 0.5 and 0.1
                // s held give 0.2 × 0.5 = 0.1 s.
                return Mathf.Lerp(MaxInertiaTime, MinInertiaTime, Car.RelativeMaximumSpeed) * Mathf.InverseLerp(0f, MaxTurnTime, m_turnTime);
            }
        }

        private float Inertia
        {
            get
            {
                // Weight of the previous velocity direction in ApplyDrift, from 1.25 at the lowest
                // relative top speed down to 0.75 at the highest.
                return Mathf.Lerp(MaxInertia, MinInertia, Car.RelativeMaximumSpeed);
            }
        }

        protected override void Awake()
        {            
            base.Awake();

            I = this;
            
            m_boost = Technologies.GetBoost();
        }

        private void Start()
        {
            // Index of the middle lane: 3 lanes give 1, 4 lanes give 2.
            m_middleLane = Race.Game.I.Waypoints.Length / 2;
        }

        private void Update()
        {
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Saved after the base step so that the next step's ApplyDrift can blend with this
            // direction.
            m_oldVelocity = m_rigidbody.velocity;
        }

        public void TurnLeft(bool turn)
        {
            // A press appends and a release removes the first matching entry. Holding both keys
            // steers toward the later press, and releasing it falls back to the other.
            if (turn)
                m_turnDirection.Add(1);
            else
                m_turnDirection.Remove(1);
        }

        public void TurnRight(bool turn)
        {
            if (turn)
                m_turnDirection.Add(-1);
            else
                m_turnDirection.Remove(-1);
        }

        protected override void Turn()
        {
            // With no input, the spin-down starts once if the car was turning, spin stops at once
            // during a collision, the build-up time resets and any skidmarks fade out.
            if (m_turnDirection.Count == 0)
            {
                if (m_turning && !m_stoppingTurning)
                    StartCoroutine("IStopTurning");

                if (m_collided)
                    m_rigidbody.angularVelocity = 0f;

                m_turnTime = 0f;

                if (m_leftSkidmarks)
                {
                    m_leftSkidmarks.FadeOutTrail();
                    m_rightSkidmarks.FadeOutTrail();

                    m_leftSkidmarks = null;
                    m_rightSkidmarks = null;
                }

                return;
            }
            else
            {
                if (m_stoppingTurning)
                {
                    StopCoroutine("IStopTurning");
                    m_stoppingTurning = false;
                }

                m_turnTime += Time.fixedDeltaTime;
                // The newest held direction sets the sign; positive (left) spins counterclockwise.
                m_rigidbody.angularVelocity = (TurnRate) * (m_turnDirection[m_turnDirection.Count - 1]);
                m_rigidbody.angularVelocity = Mathf.Sign(m_rigidbody.angularVelocity) * Mathf.Min(Mathf.Abs(m_rigidbody.angularVelocity), m_maxAngularVelocity);
                m_turning = true;

                m_rigidbody.velocity *= TurnSlowdownFactor;

                // Skidmarks appear after 0.3 s of continuous steering, parented to the rear tires,
                // one pair at a time.
                if (m_turnTime > SkidmarksTurnTimeThreshold && !m_leftSkidmarks)
                {
                    m_leftSkidmarks = Instantiate(m_skidmarksPrefab, m_leftRearTire);
                    m_rightSkidmarks = Instantiate(m_skidmarksPrefab, m_rightRearTire);
                }
            }
        }

        /// <summary>
        /// Runs on frame time, lowering the spin linearly from its starting value to 0 over the
        /// inertia time; a collision forces 0 each frame. If the inertia time is 0, the loop is
        /// skipped and turning ends at once.
        /// </summary>
        private IEnumerator IStopTurning()
        {
            m_stoppingTurning = true;

            var startingAngularVelocity = m_rigidbody.angularVelocity;
            // Read once here, while m_turnTime still holds the turn's length; Turn resets it to 0
            // right after starting this.
            var inertiaTime = InertiaTime;

            var timePassed = 0f;

            while (timePassed < inertiaTime)
            {
                yield return null;
                timePassed += Time.deltaTime;

                m_rigidbody.angularVelocity = (m_collided ? 0f : Mathf.Lerp(startingAngularVelocity, 0f, timePassed / inertiaTime));
            }

            m_stoppingTurning = false;
            m_turning = false;
        }

        protected override void ApplyDrift()
        {
            if (m_turning)
            {
                // Adds the facing-based direction to the previous direction weighted by Inertia,
                // renormalises, then applies the current speed. For example, with Inertia 1 and
                // the two directions 90° apart, the car travels at 45°, halfway between them.
                m_rigidbody.velocity = ((ForwardVelocity() + RightVelocity() * 0.9f).normalized + m_oldVelocity.normalized * Inertia).normalized * m_rigidbody.velocity.magnitude;
            }
            else
            {
                m_rigidbody.velocity = (ForwardVelocity() + RightVelocity() * 0.9f).normalized * m_rigidbody.velocity.magnitude;
            }
        }

        protected override void Accelerate()
        {
            // Same as CarController.Accelerate, except that the boost raises the top speed and
            // shortens the time to reach it.
            float maxSpeed = Car.MaximumSpeed * m_boost.SpeedMultiplier;

            maxSpeed *= Mathf.Lerp(1f, MaxOffRoadPenalty, m_wheelsOffRoad / 4f);

            if (m_rigidbody.velocity.magnitude >= maxSpeed)
                return;

            float accelerationTime = Car.Acceleration / m_boost.AccelerationMultiplier;

            var newVelocity = m_rigidbody.velocity.magnitude + Time.fixedDeltaTime / accelerationTime * maxSpeed;

            var vel = newVelocity / (1f - Time.fixedDeltaTime * m_rigidbody.drag);

            var accelVel = vel - m_rigidbody.velocity.magnitude;

            var accelFactor = accelVel / Time.fixedDeltaTime;

            var force = accelFactor * m_rigidbody.mass;

            m_rigidbody.AddForce(transform.up * force);
        }

        public override void SetStartingWaypoint(int waypoint)
        {
            m_currentWaypoint = waypoint;
        }

        protected override void UpdateWaypoint()
        {
            var thisDist = Vector2.Distance(transform.position, Race.Game.I.Waypoints[m_middleLane][m_currentWaypoint]);
            var prevDist = Vector2.Distance(transform.position, Race.Game.I.Waypoints[m_middleLane][PreviousWaypoint]);
            var nextDist = Vector2.Distance(transform.position, Race.Game.I.Waypoints[m_middleLane][NextWaypoint]);

            var picked = m_currentWaypoint;

            // Ties go to the next waypoint over the current one, while the previous one must be
            // strictly closer than the pick. The index moves at most one step per physics step,
            // measured on the middle lane only.
            if (nextDist <= thisDist)
            {
                picked = NextWaypoint;
                thisDist = nextDist;
            }

            if (prevDist < thisDist)
            {
                picked = PreviousWaypoint;
            }

            m_currentWaypoint = picked;
        }
    }
}
