namespace Shared.Cars
{
    /// <summary>
    /// A car model from the static game data: its name, tag, sell price in metal, and its stats
    /// as a one-star car of the lowest rarity.
    /// </summary>
    public class Model
    {
        public string _id;
        public string Name;
        public string Tag;
        public int BaseSellPrice;
        /// <summary>
        /// Top speed in units per second.
        /// </summary>
        public float MaximumSpeed;
        /// <summary>
        /// Seconds from standstill to top speed; lower is better.
        /// </summary>
        public float Acceleration;
    }
}
