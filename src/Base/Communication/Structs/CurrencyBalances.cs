using System;

namespace Base.Communication.Structs
{
    /// <summary>
    /// An amount of each of the three currencies.
    /// </summary>
    [Serializable]
    public struct CurrencyBalances
    {
        public int coins;
        public int metal;
        public int diamonds;
    }
}
