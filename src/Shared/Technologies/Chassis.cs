/*
 * Technology variant for the chassis: Parse builds one from a server technology struct through the
 * shared DoParse, and HitPointsIncrease exposes the parsed Bonus unchanged.
 */
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public class Chassis : Technology
    {
        public float HitPointsIncrease
        {
            get { return Bonus; }
        }

        public override Base.TechnologyType Type
        {
            get { return Base.TechnologyType.Chassis; }
        }

        public static Chassis Parse(global::Base.Communication.Structs.Technology technology)
        {
            Chassis chassis = new Chassis();
            chassis.DoParse(technology);
            return chassis;
        }
    }
}
