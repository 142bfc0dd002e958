namespace Base.Communication.Structs
{
    /// <summary>
    /// The body of duels/find-enemy: empty, since the server picks an opponent for the signed-in
    /// player.
    /// </summary>
    public class MatchmakingRequest
    {
    }
}
