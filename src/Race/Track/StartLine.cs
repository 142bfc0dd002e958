using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Race.Track
{
    /// <summary>
    /// Mirror of FinishLine, but walks backward from the start line to lay out grid slots behind
    /// it.
    /// </summary>
    public class StartLine : MonoBehaviour
    {
        public GameObject LeftTrackPosition;
        public GameObject RightTrackPosition;
        public List<Vector3> LeftTrackTargetPositions = new List<Vector3>();
        public List<Vector3> RightTrackTargetPositions = new List<Vector3>();
        /// <summary>
        /// These index lists are never cleared, unlike the position lists, so calling this again
        /// appends onto the earlier indices.
        /// </summary>
        public List<int> LeftIndices = new List<int>();
        public List<int> RightIndices = new List<int>();

        public void GenerateTargetPositions(Vector3[] leftWaypoints, Vector3[] rightWaypoints, int numberOfCars,
            float offset)
        {
            LeftTrackTargetPositions.Clear();
            RightTrackTargetPositions.Clear();

            var leftWaypointsList = leftWaypoints.ToList();
            var rightWaypointsList = rightWaypoints.ToList();

            var leftSubIndex = 0;
            var rightSubIndex = 0;
            var distance = 1000f;
            
            for (var i = 0; i < leftWaypointsList.Count; i++)
            {
                var d = Vector3.Distance(leftWaypointsList[i], LeftTrackPosition.transform.position);
                if (d < distance)
                {
                    leftSubIndex = i;
                    distance = d;
                }
            }

            distance = 1000f;
            
            for (var i = 0; i < rightWaypointsList.Count; i++)
            {
                var d = Vector3.Distance(rightWaypointsList[i], RightTrackPosition.transform.position);
                if (d < distance)
                {
                    rightSubIndex = i;
                    distance = d;
                }
            }

            var previous = leftWaypointsList[leftSubIndex];

            // Yields numberOfCars / 2 slots per lane by integer division, each placed offset units
            // farther back than the one before.
            for (var i = 0; i < numberOfCars / 2; i++)
            {
                var totalDistance = 0f;

                while (totalDistance < offset)
                {
                    // Reads the waypoint before the current one, so the start line must sit enough
                    // waypoints from index 0 or the walk reaches -1 and throws.
                    var localDistance = Vector3.Distance(previous, leftWaypointsList[leftSubIndex - 1]);

                    if (totalDistance + localDistance < offset)
                    {
                        totalDistance += localDistance;

                        leftSubIndex -= 1;
                        previous = leftWaypointsList[leftSubIndex];
                    }
                    else
                    {
                        var remainingDistance = offset - totalDistance;
                        previous = previous + (leftWaypointsList[leftSubIndex - 1] - previous).normalized * remainingDistance;
                        totalDistance = offset;
                        
                        LeftTrackTargetPositions.Add(previous);
                        // Records the waypoint index the slot was placed from, which is the
                        // waypoint just after the slot in track order.
                        LeftIndices.Add(leftSubIndex);
                    }
                }
            }

            previous = rightWaypointsList[rightSubIndex];

            for (var i = 0; i < numberOfCars / 2; i++)
            {
                var totalDistance = 0f;

                while (totalDistance < offset)
                {
                    var localDistance = Vector3.Distance(previous, rightWaypointsList[rightSubIndex - 1]);

                    if (totalDistance + localDistance < offset)
                    {
                        totalDistance += localDistance;

                        rightSubIndex -= 1;
                        previous = rightWaypointsList[rightSubIndex];
                    }
                    else
                    {
                        var remainingDistance = offset - totalDistance;
                        previous = previous + (rightWaypointsList[rightSubIndex - 1] - previous).normalized *
                                   remainingDistance;
                        totalDistance = offset;
                        
                        RightTrackTargetPositions.Add(previous);
                        RightIndices.Add(rightSubIndex);
                    }
                }
            }
            
            for (var i = 1; i < LeftTrackTargetPositions.Count; i++)
            {
                Debug.DrawLine(LeftTrackTargetPositions[i - 1], LeftTrackTargetPositions[i], i % 2 == 0 ? Color.black : Color.white, 10);
            }

            for (var i = 1; i < RightTrackTargetPositions.Count; i++)
            {
                Debug.DrawLine(RightTrackTargetPositions[i - 1], RightTrackTargetPositions[i], i % 2 == 0 ? Color.black : Color.white, 10);
            }
        }
    }
}
