namespace Base.Buildings
{
    /// <summary>
    /// A building the player can enter from its menu; Visit opens the building's own window.
    /// </summary>
    public interface IVisitable
    {
        void Visit();
    }
}
