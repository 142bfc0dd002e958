/*
 * Engine technology: Parse fills a new instance from the server struct via DoParse, and
 * TopSpeedIncrease returns that parsed Bonus as the top speed gain.
 */
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public class Engine : Technology
    {
        public float TopSpeedIncrease
        {
            get { return Bonus; }
        }

        public override Base.TechnologyType Type
        {
            get { return Base.TechnologyType.Engine; }
        }

        public static Engine Parse(global::Base.Communication.Structs.Technology technology)
        {
            Engine engine = new Engine();
            engine.DoParse(technology);
            return engine;
        }
    }
}
