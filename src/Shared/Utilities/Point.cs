namespace Shared.Utilities
{
    /// <summary>
    /// A cell of a grid: column X, row Y.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;
    }
}
