namespace Base.Communication.Structs
{
    /// <summary>
    /// The body of a request that sends nothing; the server knows the player from the headers.
    /// </summary>
    public class Body
    {
    }
}
