using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// One unopened lootbox of the player; TypeId is the _id of its LootboxType.
    /// </summary>
    [Serializable]
    public struct Lootbox
    {
        public string _id;
        public string TypeId;
    }
}
