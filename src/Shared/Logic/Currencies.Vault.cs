using Base.Buildings;

namespace Shared.Logic
{
    /// <summary>The vault limits of the player's balances.</summary>
    public partial class Currencies
    {
        public partial class Currency
        {
            /// <summary>Coins and metal are limited by the vault (its base storage without one); diamonds are not.</summary>
            partial void ReadMaxBalance(ref int maxBalance)
            {
                if (BuildingDataContainer.Vault != null)
                {
                    maxBalance = Vault.GetMaximumBalance(this);
                }
            }
        }
    }
}
