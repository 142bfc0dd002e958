namespace Base
{
    /// <summary>
    /// The part of the car a technology researched in the research lab improves.
    /// </summary>
    public enum TechnologyType
    {
        Engine,
        Gearbox,
        Suspension,
        Chassis,
        Tires
    }
}
