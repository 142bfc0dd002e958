namespace Base.Server
{
    /// <summary>
    /// The body of a request that sends one value: {"value": ...}.
    /// </summary>
    public class Payload<T>
    {
        public T value;

        public Payload(T value)
        {
            this.value = value;
        }
    }
}
