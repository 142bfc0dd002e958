using UnityEngine;

namespace TrackEditor
{
    /// <summary>
    /// Cubic Bezier curves, used to sample the track and wall splines.
    /// </summary>
    public static class Bezier
    {
        /// <summary>
        /// Point at t (clamped to 0..1) of the cubic curve that starts at p0, ends at p3 and is
        /// pulled toward p1 and p2.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            var u = 1f - t;

            return u * u * u * p0 +
                3f * u * u * t * p1 +
                3f * u * t * t * p2 +
                t * t * t * p3;
        }
    }
}
