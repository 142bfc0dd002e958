namespace Base.Communication.Structs
{
    /// <summary>
    /// How a race ended for the player who started it.
    /// </summary>
    public enum AttackResult
    {
        Win,
        Loss
    }
}
