using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Server;
using Car = Shared.Cars.Car;

namespace Shared.Logic
{
    /// <summary>The signed-in player's account, as GET possessions gives it.</summary>
    public static class Player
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
        public static List<Car> Cars = new List<Car>();
        public static List<Lootbox> Lootboxes = new List<Lootbox>();
        /// <summary>The car that races when another player challenges this one; null when none is chosen.</summary>
        public static Car DefendingCar;
        public static League League;
        public static Offer UsedOffers;
        public static Offer SeenOffers;
        public static Permissions Permissions = new Permissions(null);

        /// <summary>
        /// The rating at which the next league starts, from title data "League"/"Rating
        /// requirements"; in the top league, the rating that league started at.
        /// </summary>
        public static int NextLeagueRequirement
        {
            get
            {
                var requirements = TitleData.Get<string>("League", "Rating requirements")
                    .Split(';')
                    .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture))
                    .ToList();
                return requirements[System.Math.Min((int)League + 1, requirements.Count - 1)];
            }
        }

        public static string NextLeagueRequirementToString => NextLeagueRequirement.ToString();

        /// <summary>Null when the player has no car with that id.</summary>
        public static Car GetCar(string id)
        {
            return Cars.Find(c => c.ID == id);
        }

        public static void AddNewCar(Base.Communication.Structs.Car car)
        {
            Cars.Add(Car.FromStruct(car));
        }

        public static void RemoveCar(Car car)
        {
            Cars.Remove(car);
        }

        public static Progress TutorialProgress = new Progress();

        public static string RatingToString => Rating.ToString();

        public static void Load(Possessions possessions)
        {
            Name = possessions.name;
            Registered = possessions.registered;
            Rating = possessions.rating;
            TutorialProgress = possessions.tutorialProgress ?? new Progress();

            League = (League)possessions.league;
            UsedOffers = (Offer)possessions.usedOffers;
            SeenOffers = (Offer)possessions.seenOffers;
            Permissions = new Permissions(possessions.permissions);
            Cars = (possessions.cars ?? new List<Base.Communication.Structs.Car>()).Select(Car.FromStruct).ToList();
            Lootboxes = (possessions.lootboxes ?? new List<Base.Communication.Structs.Lootbox>()).Select(Lootbox.FromStruct).ToList();
            DefendingCar = possessions.defendingCar == null ? null : GetCar(possessions.defendingCar);
        }
    }
}
