namespace Shared.Logic
{
    /// <summary>
    /// The leagues from lowest to highest; title data "League"/"Rating requirements" gives the
    /// rating each one starts at, in this order.
    /// </summary>
    public enum League
    {
        Bronze,
        Silver,
        Gold,
        Platinum,
        Champion
    }
}
