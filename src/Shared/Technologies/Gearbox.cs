/*
 * Gearbox technology: Parse fills a new instance from the server struct via DoParse, and
 * AccelerationIncrease returns the parsed Bonus unchanged as the acceleration gain.
 */
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public class Gearbox : Technology
    {
        public float AccelerationIncrease
        {
            get { return Bonus; }
        }

        public override Base.TechnologyType Type
        {
            get { return Base.TechnologyType.Gearbox; }
        }

        public static Gearbox Parse(global::Base.Communication.Structs.Technology technology)
        {
            Gearbox gearbox = new Gearbox();
            gearbox.DoParse(technology);
            return gearbox;
        }
    }
}
