using System.Collections.Generic;
using System.Linq;
using Shared.Technologies;

namespace Shared.Logic
{
    /// <summary>
    /// The technologies the player has researched, and the boost they give the player's car in a
    /// race.
    /// </summary>
    public static class Technologies
    {
        public class TechnologyBoost
        {
            public float SpeedMultiplier = 1f;
            public float AccelerationMultiplier = 1f;
        }

        private static readonly List<Technology> s_researched = new List<Technology>();

        public static void Load(IEnumerable<Base.Communication.Structs.Technology> technologies)
        {
            s_researched.Clear();
            foreach (var technology in technologies)
            {
                s_researched.Add(Parse(technology));
            }
        }

        private static Technology Parse(Base.Communication.Structs.Technology technology)
        {
            switch (technology.Type)
            {
                case Base.TechnologyType.Engine: return Engine.Parse(technology);
                case Base.TechnologyType.Gearbox: return Gearbox.Parse(technology);
                case Base.TechnologyType.Suspension: return Suspension.Parse(technology);
                case Base.TechnologyType.Chassis: return Chassis.Parse(technology);
                default: return Tires.Parse(technology);
            }
        }

        /// <summary>
        /// Engines add their top speed increase to the speed multiplier, gearboxes and tires their
        /// acceleration increase to the acceleration multiplier; both are 1 with no research.
        /// </summary>
        public static TechnologyBoost GetBoost()
        {
            return new TechnologyBoost
            {
                SpeedMultiplier = 1f + s_researched.OfType<Engine>().Sum(e => e.TopSpeedIncrease),
                AccelerationMultiplier = 1f
                    + s_researched.OfType<Gearbox>().Sum(g => g.AccelerationIncrease)
                    + s_researched.OfType<Tires>().Sum(t => t.AccelerationIncrease)
            };
        }
    }
}
