/*
 * Holds the data for one building as exchanged in communication. The timers and seen level are
 * nullable so they can be absent.
 */
using UnityEngine;

namespace Base.Communication.Structs
{
    public class Building
    {
        public string _id;
        public string TypeId;
        public int Level;
        public Vector3 Position;
        public System.DateTime? UpgradeFinishTime;
        public System.DateTime? CurrencyLastGenerated;
        public int? SeenLevel;
    }
}
