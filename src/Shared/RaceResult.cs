namespace Shared
{
    /// <summary>
    /// How a race ended for the player; the name is sent to the server as it is.
    /// </summary>
    public enum RaceResult
    {
        Victory,
        Defeat
    }
}
