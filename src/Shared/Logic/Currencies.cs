using Base.Buildings;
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

            public Currency(string id)
            {
                Id = id;
            }

            /// <summary>"coins", "metal" or "diamonds".</summary>
            public string Id { get; }

            public int Balance { get; private set; }

            /// <summary>The most the vaults hold; int.MaxValue where nothing limits it.</summary>
            public int MaxBalance
            {
                get
                {
                    // Coins and metal are limited by the vault (its base storage without one).
                    return BuildingDataContainer.Vault != null ? Vault.GetMaximumBalance(this) : int.MaxValue;
                }
            }

            public bool HasEnough(int amount)
            {
                return Balance >= amount;
            }

            public void ChangeBalance(int amount)
            {
                SetBalance(Balance + amount);
            }

            /// <summary>Changes the balance without raising OnBalanceLimitExceed, for gains that may go over the limit.</summary>
            public void ChangeBalanceNoPrompt(int amount)
            {
                Balance += amount;
                OnBalanceChange?.Invoke();
            }

            public void SetBalance(int balance)
            {
                Balance = balance;
                OnBalanceChange?.Invoke();
                if (Balance > MaxBalance)
                {
                    OnBalanceLimitExceed?.Invoke(Id);
                }
            }
        }

        public static Currencies I { get; } = new Currencies();

        public Currency Coins { get; } = new Currency("coins");
        public Currency Metal { get; } = new Currency("metal");
        public Currency Diamonds { get; } = new Currency("diamonds");
    }
}
