namespace Shared.Cars
{
    /// <summary>
    /// A car's rarity, from lowest to highest; title data lists per-rarity values in this order.
    /// </summary>
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary
    }
}
