using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// An amount of coins and metal, gained or lost.
    /// </summary>
    [Serializable]
    public struct SoftCurrencies
    {
        public int coins;
        public int metal;
    }
}
