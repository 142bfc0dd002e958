namespace Base.Communication.Structs
{
    /// <summary>
    /// The server's answer to a finished duel: the rating change, the player's new rating and
    /// league, the reward the server has already credited, and the raced car after its wear.
    /// </summary>
    public struct RaceResult
    {
        public int ratingChange;
        public int rating;
        public int league;
        public DuelInfo.Reward reward;
        public Car car;
    }
}
