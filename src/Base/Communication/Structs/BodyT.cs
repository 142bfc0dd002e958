namespace Base.Communication.Structs
{
    /// <summary>
    /// The body of a request that sends one value: {"value": ...}.
    /// </summary>
    public class Body<T>
    {
        public T value;

        public Body(T value)
        {
            this.value = value;
        }
    }
}
