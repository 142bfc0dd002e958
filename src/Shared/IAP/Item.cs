/*
 * Holds a purchasable product's id, bundle size and localized price, with StarterBundle as a
 * marker subtype.
 */
using UnityEngine.Purchasing;

namespace Shared.IAP
{
    public class Item
    {
        public string Name;

        public int Size;

        public string PriceString;
        public decimal Price;
        public string PriceCurrency;

        /// <summary>
        /// Builds the same consumable definition, keyed by Name, that StoreLoaded registers.
        /// </summary>
        public ProductDefinition ToDefinition()
        {
            return new ProductDefinition(this.Name, ProductType.Consumable);
        }
    }

    public class StarterBundle : Item {}
}
