using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// A kind of lootbox from the static game data: its shop price in diamonds and the ranges of
    /// currencies it holds.
    /// </summary>
    public class LootboxType
    {
        [Serializable]
        public struct Range
        {
            public int Min;
            public int Max;
        }

        public string _id;
        public int PurchasePrice;
        public Range NumCoins;
        public Range NumMetal;
        public Range NumDiamonds;
    }
}
