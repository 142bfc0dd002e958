namespace Base.Buildings
{
    /// <summary>
    /// The kinds of building; the build window lists them in this order, headquarters first.
    /// </summary>
    public enum BuildingType
    {
        Headquarters,
        Garage,
        Factory,
        PitStop,
        RaceControl,
        ResearchLab,
        Vault,
        Warehouse,
        PROffice,
        Workshop,
        ConstructionYard
    }
}
