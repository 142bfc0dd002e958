/*
 * Asset wrapping one serialized Track so it can be stored and referenced.
 */
using UnityEngine;

namespace Race.Track
{
    public class TrackObject : ScriptableObject
    {
        public Track Track;
    }
}
