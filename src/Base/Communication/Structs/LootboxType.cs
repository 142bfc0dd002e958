using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// A kind of lootbox from the static game data: its shop price in diamonds and the least
    /// diamonds it holds.
    /// </summary>
    public class LootboxType
    {
        [Serializable]
        public struct Range
        {
            public int Min;
        }

        public string _id;
        public int PurchasePrice;
        public Range NumDiamonds;
    }
}
