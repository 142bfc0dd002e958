/*
 * Tires technology, parsed like the others through DoParse; AccelerationIncrease and GripIncrease
 * both return the same parsed Bonus, so one value raises acceleration and grip alike.
 */
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public class Tires : Technology
    {
        public float AccelerationIncrease
        {
            get { return Bonus; }
        }

        public float GripIncrease
        {
            get { return Bonus; }
        }

        public override Base.TechnologyType Type
        {
            get { return Base.TechnologyType.Tires; }
        }

        public static Tires Parse(global::Base.Communication.Structs.Technology technology)
        {
            Tires tires = new Tires();
            tires.DoParse(technology);
            return tires;
        }
    }
}
