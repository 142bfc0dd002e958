using System;
using Server;

namespace Shared.Logic
{
    /// <summary>The signed-in player's account, as GET possessions gives it.</summary>
    public static partial class Player
    {
        public class Progress
        {
            public int Step;
            public bool Finished;
            public bool MissionFinished;
        }

        public static string Name;
        public static DateTime Registered;
        public static int Rating;
        public static Progress TutorialProgress = new Progress();

        public static string RatingToString => Rating.ToString();

        public static void Load(Possessions possessions)
        {
            Name = possessions.name;
            Registered = possessions.registered;
            Rating = possessions.rating;
            TutorialProgress = possessions.tutorialProgress ?? new Progress();
            LoadOwned(possessions);
        }

        /// <summary>Takes what the player owns in the game (Player.Possessions.cs).</summary>
        static partial void LoadOwned(Possessions possessions);
    }
}
