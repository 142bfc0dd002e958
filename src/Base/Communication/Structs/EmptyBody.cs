namespace Base.Communication.Structs
{
    /// <summary>
    /// An empty JSON object as a request body.
    /// </summary>
    public class EmptyBody
    {
    }
}
