using System;

namespace Shared.Logic
{
    /// <summary>The player's balances of coins, metal and diamonds.</summary>
    public class Currencies
    {
        public class Currency
        {
            public delegate void BalanceChange();
            public delegate void BalanceLimitExceed(string currency);

            public event BalanceChange OnBalanceChange;
            public event BalanceLimitExceed OnBalanceLimitExceed;

            private readonly string m_name;

            public Currency(string name)
            {
                m_name = name;
            }

            public int Balance { get; private set; }

            /// <summary>The most the vaults hold; int.MaxValue where nothing limits it.</summary>
            public int MaxBalance { get; set; } = int.MaxValue;

            public bool HasEnough(int amount)
            {
                return Balance >= amount;
            }

            public void ChangeBalance(int amount)
            {
                SetBalance(Balance + amount);
            }

            public void SetBalance(int balance)
            {
                Balance = balance;
                OnBalanceChange?.Invoke();
                if (Balance > MaxBalance)
                {
                    OnBalanceLimitExceed?.Invoke(m_name);
                }
            }
        }

        public static Currencies I { get; } = new Currencies();

        public Currency Coins { get; } = new Currency("Coins");
        public Currency Metal { get; } = new Currency("Metal");
        public Currency Diamonds { get; } = new Currency("Diamonds");
    }
}
