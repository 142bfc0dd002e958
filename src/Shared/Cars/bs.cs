namespace Shared.Cars
{
    /// <summary>
    /// The body of a car request that sends one value, the car's id: {"value": ...}.
    /// </summary>
    public class bs<T>
    {
        public T value;

        public bs(T value)
        {
            this.value = value;
        }
    }
}
