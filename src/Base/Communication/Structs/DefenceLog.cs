namespace Base.Communication.Structs
{
    /// <summary>
    /// The races other players started against this player; races is empty, never null, when there
    /// are none.
    /// </summary>
    public struct DefenceLog
    {
        public Duel[] races;
    }
}
