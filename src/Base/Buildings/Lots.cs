using System.Collections.Generic;
using UnityEngine;

namespace Base.Buildings
{
    /// <summary>
    /// The parent of every lot on the map. Stored buildings and sites are placed by claiming the
    /// lot nearest to them.
    /// </summary>
    public class Lots : MonoBehaviour
    {
        public static Lots I { get; private set; }

        /// <summary>
        /// Lots already handed out; their destruction is deferred to the end of the frame, so they
        /// must not be handed out a second time in the meantime.
        /// </summary>
        private readonly HashSet<Lot> m_claimedLots = new HashSet<Lot>();

        private void Awake()
        {
            I = this;
        }

        /// <summary>
        /// Returns the unclaimed lot nearest to a world position and marks it claimed; the caller
        /// takes its place and destroys it.
        /// </summary>
        public GameObject GetClosestLot(Vector3 position)
        {
            Lot closest = null;
            float closestDistance = float.MaxValue;

            foreach (var lot in GetComponentsInChildren<Lot>(true))
            {
                if (m_claimedLots.Contains(lot))
                {
                    continue;
                }

                float distance = Vector2.Distance(lot.transform.position, position);
                if (distance < closestDistance)
                {
                    closest = lot;
                    closestDistance = distance;
                }
            }

            if (closest == null)
            {
                throw new System.InvalidOperationException("No free lot is left for the building at " + position);
            }

            m_claimedLots.Add(closest);
            return closest.gameObject;
        }
    }
}
