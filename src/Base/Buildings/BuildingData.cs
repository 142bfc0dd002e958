namespace Base.Buildings
{
    /// <summary>
    /// The static data of one kind of building: what it costs to build and to upgrade, how long a
    /// build takes, and the headquarters level it needs.
    /// </summary>
    public class BuildingData
    {
        public string ID;
        public BuildingType Type;
        public string Name;
        /// <summary>
        /// Seconds from placing the construction site to a level 1 building.
        /// </summary>
        public int BuildTime;
        public int BaseCoinCost;
        public int BaseMetalCost;
        /// <summary>
        /// The first level whose upgrade costs metal; 1 or lower makes the build itself cost metal.
        /// </summary>
        public int MetalStartLevel;
        /// <summary>
        /// Each level multiplies the upgrade costs by this.
        /// </summary>
        public float CostMultiplier;
        public int RequiredHQLevel;

        /// <summary>
        /// The coins a build costs; the headquarters and the garage have a build cost of their
        /// own, the others build for their base coin cost.
        /// </summary>
        public virtual int BuildCoinCost => BaseCoinCost;
    }
}
