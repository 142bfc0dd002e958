/*
 * Suspension technology: Parse fills a new instance from the server struct via DoParse, and
 * GripIncrease returns the parsed Bonus unchanged as the grip gain.
 */
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public class Suspension : Technology
    {
        public float GripIncrease
        {
            get { return Bonus; }
        }

        public override Base.TechnologyType Type
        {
            get { return Base.TechnologyType.Suspension; }
        }

        public static Suspension Parse(global::Base.Communication.Structs.Technology technology)
        {
            Suspension suspension = new Suspension();
            suspension.DoParse(technology);
            return suspension;
        }
    }
}
