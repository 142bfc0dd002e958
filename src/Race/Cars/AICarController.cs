using UnityEngine;

using System.Collections.Generic;

namespace Race.Cars
{
    /// <summary>
    /// Computer-driven car: follows its own lane of waypoints, steering toward a point ahead on
    /// the lane. The enemy and the autoplay car use it as it is; traffic cars add a speed cheat
    /// through m_cheatMultiplier.
    /// </summary>
    public class AICarController : CarController
    {
        /// <summary>
        /// The rival car; standings and the race result are measured against it.
        /// </summary>
        public static AICarController Enemy;

        /// <summary>
        /// The player's car while autoplay drives it; its laps and finish count as the player's.
        /// </summary>
        public static AICarController Player;

        /// <summary>
        /// Index into Game.I.Waypoints of the lane this car follows, given by its grid slot.
        /// </summary>
        protected int m_lane;

        /// <summary>
        /// Scales top speed, and with it the speed gained per step; 1 drives the car as it is.
        /// </summary>
        protected float m_cheatMultiplier = 1f;

        // The point aimed at lies at least this far ahead, and farther at speed: 0.35 s of travel,
        // so 20 units/s looks 7 units ahead.
        private const float MinLookAheadDistance = 1.5f;
        private const float LookAheadTime = 0.35f;

        // Spin in degrees/s per degree of heading error; 8 closes a 10 degree error at 80 deg/s,
        // capped by m_maxAngularVelocity.
        private const float SteeringResponse = 8f;

        // Like the player holding a turn, a car that must turn harder than this sheds 1% of its
        // speed each step.
        private const float TurnSlowdownAngle = 15f;
        private const float TurnSlowdownFactor = 0.99f;

        // Bounds the waypoint search per step, so a car thrown far off its lane cannot stall a
        // step scanning the whole lane.
        private const int MaxWaypointStepsPerUpdate = 20;

        private List<Vector2> Lane
        {
            get
            {
                return Race.Game.I.Waypoints[m_lane];
            }
        }

        public void SetStartingLane(int lane)
        {
            m_lane = lane;
        }

        public override void SetStartingWaypoint(int waypoint)
        {
            m_currentWaypoint = waypoint;
        }

        protected virtual void OnDestroy()
        {
            // The statics outlive the race scene; clearing them keeps a later race from reading a
            // destroyed car.
            if (ReferenceEquals(Enemy, this))
                Enemy = null;

            if (ReferenceEquals(Player, this))
                Player = null;
        }

        /// <summary>
        /// Moves forward along the lane while the next waypoint is at least as near as the
        /// current one, and back one only if the previous one is strictly nearer. It stops on
        /// waypoint 0 for one step, since FixedUpdate counts the lap there.
        /// </summary>
        protected override void UpdateWaypoint()
        {
            var lane = Lane;
            Vector2 position = transform.position;
            var moved = false;

            for (var i = 0; i < MaxWaypointStepsPerUpdate; i++)
            {
                var next = NextIndex(m_currentWaypoint, lane.Count);

                if (Vector2.Distance(position, lane[next]) > Vector2.Distance(position, lane[m_currentWaypoint]))
                    break;

                m_currentWaypoint = next;
                moved = true;

                if (m_currentWaypoint == 0)
                    return;
            }

            if (moved)
                return;

            var previous = m_currentWaypoint - 1 < 0 ? lane.Count - 1 : m_currentWaypoint - 1;

            if (Vector2.Distance(position, lane[previous]) < Vector2.Distance(position, lane[m_currentWaypoint]))
                m_currentWaypoint = previous;
        }

        /// <summary>
        /// Spins toward a point ahead on the lane, in proportion to the heading error.
        /// </summary>
        protected override void Turn()
        {
            var toTarget = LookAheadPoint() - (Vector2)transform.position;

            if (toTarget.sqrMagnitude < 0.0001f)
                return;

            // Positive is counter-clockwise (left), as with PlayerCarController.TurnLeft.
            var angle = Vector2.SignedAngle(transform.up, toTarget);

            m_rigidbody.angularVelocity = Mathf.Clamp(angle * SteeringResponse, -m_maxAngularVelocity, m_maxAngularVelocity);

            if (Mathf.Abs(angle) > TurnSlowdownAngle)
                m_rigidbody.velocity *= TurnSlowdownFactor;
        }

        /// <summary>
        /// Same drive as CarController.Accelerate, with top speed scaled by m_cheatMultiplier.
        /// </summary>
        protected override void Accelerate()
        {
            float maxSpeed = Car.MaximumSpeed * m_cheatMultiplier;

            maxSpeed *= Mathf.Lerp(1f, MaxOffRoadPenalty, m_wheelsOffRoad / 4f);

            if (m_rigidbody.velocity.magnitude >= maxSpeed)
                return;

            float accelerationTime = Car.Acceleration;

            var newVelocity = m_rigidbody.velocity.magnitude + Time.fixedDeltaTime / accelerationTime * maxSpeed;

            var vel = newVelocity / (1f - Time.fixedDeltaTime * m_rigidbody.drag);

            var accelVel = vel - m_rigidbody.velocity.magnitude;

            var accelFactor = accelVel / Time.fixedDeltaTime;

            var force = accelFactor * m_rigidbody.mass;

            m_rigidbody.AddForce(transform.up * force);
        }

        /// <summary>
        /// The first lane waypoint from the current one on that lies at least the look-ahead
        /// distance from the car, wrapping past the end of the lane.
        /// </summary>
        private Vector2 LookAheadPoint()
        {
            var lane = Lane;
            Vector2 position = transform.position;
            var distance = Mathf.Max(MinLookAheadDistance, m_rigidbody.velocity.magnitude * LookAheadTime);

            var index = m_currentWaypoint;

            for (var i = 0; i < lane.Count; i++)
            {
                if (Vector2.Distance(position, lane[index]) >= distance)
                    break;

                index = NextIndex(index, lane.Count);
            }

            return lane[index];
        }

        private static int NextIndex(int waypoint, int count)
        {
            return waypoint + 1 >= count ? 0 : waypoint + 1;
        }
    }
}
