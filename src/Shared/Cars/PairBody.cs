namespace Shared.Cars
{
    /// <summary>
    /// The body of a car request that sends a pair of values: {"first": ..., "second": ...}.
    /// </summary>
    public class PairBody<T1, T2>
    {
        public T1 first;
        public T2 second;

        public PairBody(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
