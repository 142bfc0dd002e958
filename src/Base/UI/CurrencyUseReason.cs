namespace Base.UI
{
    /// <summary>
    /// What the player wanted to spend coins and metal on, when there were not enough.
    /// </summary>
    public enum CurrencyUseReason
    {
        Build,
        Upgrade,
        Merge
    }
}
