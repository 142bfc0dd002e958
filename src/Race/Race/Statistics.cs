namespace Race.Race
{
    /// <summary>
    /// Figures of one race sent to the server with its result; the field names are the JSON
    /// names.
    /// </summary>
    [System.Serializable]
    public class Statistics
    {
        /// <summary>
        /// Seconds; float.MaxValue when the race had no full lap (a quit race).
        /// </summary>
        public float fastestLap;
    }
}
