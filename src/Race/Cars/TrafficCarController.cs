/*
 * Gives a traffic car a cheat multiplier that starts high and eases down over the first part of
 * its lap. Setting StopCheatingPoint derives both ends and the cut-off fraction from one value and
 * starts IAccelerateAtStart. That coroutine waits for lap 1, then updates the multiplier each
 * frame until the waypoint passes the cut-off.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Race.Track;

using Shared;
using Shared.Cars;

namespace Race.Cars
{
    public class TrafficCarController : AICarController
    {
        private float m_accelerationMultiplier;
        private float m_stopCheatingPoint;

        private float m_startingCheatMultiplier;
        private float m_finalCheatMultiplier;

        private const float MinStartingCheat = 1.5f;
        private const float MaxStartingCheat = 2f;
        

        private const float MinFinalCheat = 0.6f;
        private const float MaxFinalCheat = 0.75f;
        private const float MinStopCheatingPoint = 0.1f;
        private const float MaxStopCheatingPoint = 0.3f;


        public float StopCheatingPoint
        {
            get
            {
                return Mathf.Lerp(MinStopCheatingPoint, MaxStopCheatingPoint, m_stopCheatingPoint);
            }
            set
            {
                m_stopCheatingPoint = value;
                m_startingCheatMultiplier = Mathf.Lerp(MinStartingCheat, MaxStartingCheat, value);
                m_finalCheatMultiplier = Mathf.Lerp(MinFinalCheat, MaxFinalCheat, value);

                StartCoroutine(IAccelerateAtStart());
            }
        }

        private void UpdateCheatMultiplier()
        {
            // For example, a value of 0.5 runs the multiplier from 1.75 down to 0.675 over 0.2 of
            // the lap. With 100 waypoints, waypoint 10 gives t = 0.5 and a multiplier of 1.2125.
            m_cheatMultiplier = Mathf.Lerp(m_startingCheatMultiplier, m_finalCheatMultiplier, m_currentWaypoint / (Race.Game.I.Waypoints[m_lane].Count * StopCheatingPoint));
        }

        private void Start()
        {
            Car = Race.Game.EnemyCar;
        }

        private IEnumerator IAccelerateAtStart()
        {
            while (m_currentLap < 1)
                yield return null;

            while (m_currentWaypoint < Race.Game.I.Waypoints[m_lane].Count * StopCheatingPoint)
            {
                UpdateCheatMultiplier();
                yield return null;
            }
        }
    }
}
