using System;
using UnityEngine;

namespace Base.Communication.Structs
{
    /// <summary>
    /// The player's construction site as the server keeps it: a building of TypeId being built at
    /// Position until FinishTime.
    /// </summary>
    public class ConstructionSite
    {
        public string _id;
        public string TypeId;
        public Vector3 Position;
        public DateTime FinishTime;
    }
}
