using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// The other player of a race in the race log.
    /// </summary>
    [Serializable]
    public struct User
    {
        public string username;
    }
}
