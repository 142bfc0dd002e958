/*
 * Asset holding an ordered list of track assets, created from the editor's Create menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Race.Track
{
    [CreateAssetMenu(fileName = "Track Container", menuName = "Scriptable Objects/Track Container", order = 2)]
    public class TrackContainer : ScriptableObject
    {
        public List<TrackObject> Tracks;
    }
}
