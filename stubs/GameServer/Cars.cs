// A plain stand-in of the game's own server: the garage's car endpoints (statistics, defending car, repair,
// sell, merge), the workshop's star upgrade and the garage's instant upgrade for a pending car. Prices, times
// and chances follow the client's own formulas (in float, as the client computes them) from the game data.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class StandInServer
    {
        /// <summary>The title data keys of the rarities, in the order of their index.</summary>
        static readonly string[] RarityNames = { "Common", "Uncommon", "Rare", "Epic", "Legendary" };
        const int MaxDurability = 4;

        /// <summary>The player's car with this id.</summary>
        static Car OwnCar(PlayerState player, JToken id) =>
            player.Cars.Find(car => car.Id == (string)id) ?? throw new ServerError(400, "no car " + id);

        /// <summary>A car booked on the player's mission can't be sold or merged (the client hides both).</summary>
        static void CheckNotInMission(PlayerState player, Car car)
        {
            if (player.ActiveMission?.Car?.Id == car.Id) throw new ServerError(400, "car is in the mission: " + car.Id);
        }

        /// <summary>Diamonds that finish a wait of this many seconds at once (MathUtils.RushCost).</summary>
        static int RushCost(int seconds) =>
            seconds <= 0 ? 0 : (int)Math.Ceiling((float)Math.Pow(seconds / 30f, 0.55f));

        JToken CarData => Data["TitleData"]["Car"];

        /// <summary>"Rarity stat bonus": one value per rarity, separated by ";".</summary>
        float RarityBonus(int rarity) =>
            ((string)CarData["Rarity stat bonus"]).Split(';').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ElementAt(rarity);

        JToken Model(string id) =>
            ((JArray)Data["Models"]).FirstOrDefault(m => (string)m["_id"] == id) ?? throw new ServerError(400, "no model " + id);

        /// <summary>Seconds the pit stop needs for one durability segment (PitStop.GetRepairTime).</summary>
        int SegmentRepairTime(PlayerState player, Car car)
        {
            int time = int.Parse((string)CarData["Repair time"][RarityNames[car.Rarity]], CultureInfo.InvariantCulture);
            var pitStop = BuildingOf(player, (JObject)Data["Buildings"]["PitStop"]);
            if (pitStop == null) return time;
            return (int)Math.Round(time * (float)Math.Pow((float)Data["Buildings"]["PitStop"]["RepairTimeMultiplier"], pitStop.Level));
        }

        /// <summary>Seconds until the car is whole again; 0 for a whole car (Car.RepairTimeRemaining).</summary>
        int RepairTimeRemaining(PlayerState player, Car car, DateTime now)
        {
            double repairing = car.RepairStarted == null ? 0 : Math.Max(0, (now - car.RepairStarted.Value).TotalSeconds);
            int segment = SegmentRepairTime(player, car);
            if (Math.Min(MaxDurability, car.Durability + (int)(repairing / segment)) >= MaxDurability) return 0;
            return Math.Max(0, (int)Math.Ceiling((float)((MaxDurability - car.Durability) * segment - repairing)));
        }

        static void MakeWhole(Car car)
        {
            car.Durability = MaxDurability;
            car.RepairStarted = null;
        }

        /// <summary>Query carId: the car's share of won duels among the duels it raced, null when none.</summary>
        [Route("GET cars/statistics")]
        object CarStatistics(RequestContext c)
        {
            c.Query.TryGetValue("carId", out string id);
            var car = OwnCar(c.Player, id);
            var races = c.Player.Duels.FindAll(d => d.Car == car.Id);
            double? winFraction = races.Count == 0 ? (double?)null : races.Count(d => d.Result == "Victory") / (double)races.Count;
            return new { winFraction };
        }

        /// <summary>Body {value: carId}: the car that defends the player's loot.</summary>
        [Route("POST cars/set-active")]
        object SetActiveCar(RequestContext c)
        {
            c.Player.DefendingCar = OwnCar(c.Player, c.Body["value"]).Id;
            return new { activeCar = c.Player.DefendingCar };
        }

        /// <summary>Body {Item1: carId, Item2: diamonds}: makes the car whole; the diamonds must cover the rush cost of its repair time.</summary>
        [Route("POST cars/repair")]
        object RepairCar(RequestContext c)
        {
            var car = OwnCar(c.Player, c.Body["Item1"]);
            int diamonds = (int)c.Body["Item2"];
            int cost = RushCost(RepairTimeRemaining(c.Player, car, Now));
            if (diamonds < cost) throw new ServerError(400, "the repair costs " + cost + " diamonds");
            Charge(c.Player, 0, 0, diamonds);
            MakeWhole(car);
            return car;
        }

        /// <summary>Body {payment}: makes every car whole; the payment must cover the rush cost of their repair times together.</summary>
        [Route("POST cars/repair-all")]
        object RepairAllCars(RequestContext c)
        {
            int payment = (int)c.Body["payment"];
            var now = Now;
            int cost = RushCost(c.Player.Cars.Sum(car => RepairTimeRemaining(c.Player, car, now)));
            if (payment < cost) throw new ServerError(400, "the repairs cost " + cost + " diamonds");
            Charge(c.Player, 0, 0, payment);
            c.Player.Cars.ForEach(MakeWhole);
            return new { cars = c.Player.Cars };
        }

        /// <summary>
        /// Body {value: carId}: sells the car for floor((1 + rarity bonus) * model's BaseSellPrice) metal. The
        /// last car can't be sold. When it defended, the strongest car left defends; answers that id.
        /// </summary>
        [Route("POST cars/sell")]
        object SellCar(RequestContext c)
        {
            var car = OwnCar(c.Player, c.Body["value"]);
            if (c.Player.Cars.Count < 2) throw new ServerError(400, "the last car can't be sold");
            CheckNotInMission(c.Player, car);
            int price = (int)Math.Floor((1f + RarityBonus(car.Rarity)) * (int)Model(car.Model)["BaseSellPrice"]);
            c.Player.Cars.Remove(car);
            c.Player.Metal += price;
            if (c.Player.DefendingCar == car.Id)
                c.Player.DefendingCar = c.Player.Cars.OrderByDescending(PowerRating).First().Id;
            return new { activeCar = c.Player.DefendingCar, metal = price };
        }

        /// <summary>
        /// Body {first: originalId, second: victimId}, two cars of one model: charges the merge cost of the
        /// higher rarity, rolls the "Merge chance" of the rarity steps the original is above the victim, and
        /// on success evolves the original as CarMergeWindow.GetResultingCar shows. The victim goes either way.
        /// </summary>
        [Route("POST cars/merge")]
        object MergeCars(RequestContext c)
        {
            var original = OwnCar(c.Player, c.Body["first"]);
            var victim = OwnCar(c.Player, c.Body["second"]);
            if (original == victim) throw new ServerError(400, "a car can't merge with itself");
            if (original.Model != victim.Model) throw new ServerError(400, "only cars of one model merge");
            CheckNotInMission(c.Player, original);
            CheckNotInMission(c.Player, victim);

            var cost = CarData["Merge cost"];
            float multiplier = (float)Math.Pow((float)cost["Multiplier"], Math.Max(original.Rarity, victim.Rarity));
            int coins = (int)Math.Round(multiplier * (float)cost["Base"]["Coins"], MidpointRounding.AwayFromZero);
            int metal = (int)Math.Round(multiplier * (float)cost["Base"]["Metal"], MidpointRounding.AwayFromZero);
            Charge(c.Player, coins, metal, 0);

            float chance = (float)CarData["Merge chance"][Math.Max(original.Rarity - victim.Rarity, 0).ToString(CultureInfo.InvariantCulture)];
            // The dice are seeded by the two cars' ids, so one pair always rolls the same (a test can pick a failing pair).
            int seed = 17;
            foreach (char ch in original.Id + victim.Id) seed = unchecked(seed * 31 + ch);
            bool success = new Random(seed).NextDouble() < chance;
            if (success)
            {
                if (victim.Rarity > original.Rarity)
                {
                    original.Rarity = victim.Rarity;
                    original.Stars = Math.Max(original.Stars, victim.Stars);
                }
                else if (original.Stars == 5 && original.Rarity < RarityNames.Length - 1)
                {
                    original.Rarity++;
                    original.Stars = 1;
                }
                else
                    original.Stars = Math.Min(original.Stars + victim.Stars, 5);
            }
            c.Player.Cars.Remove(victim);
            if (c.Player.DefendingCar == victim.Id) c.Player.DefendingCar = original.Id;
            return new { success, car = original };
        }

        /// <summary>The workshop's coin and metal cost of a star for this rarity (Workshop.CarUpgradeCoinCost/MetalCost).</summary>
        (int coins, int metal) CarUpgradeCost(int rarity)
        {
            var workshop = Data["Buildings"]["Workshop"];
            float multiplier = (float)Math.Pow((float)workshop["UpgradeCostMultiplier"], rarity);
            return ((int)((int)workshop["BaseUpgradeCoinCost"] * multiplier), (int)((int)workshop["BaseUpgradeMetalCost"] * multiplier));
        }

        /// <summary>
        /// Body {value: carId}: charges the workshop's cost and starts a star upgrade of (coins + metal) /
        /// TimeDivisor seconds, shortened by the construction yard. Needs a workshop above the car's rarity
        /// index, a car below 5 stars, and no other car upgrade under way.
        /// </summary>
        [Route("POST cars/upgrade")]
        object UpgradeCar(RequestContext c)
        {
            var car = OwnCar(c.Player, c.Body["value"]);
            var workshop = BuildingOf(c.Player, (JObject)Data["Buildings"]["Workshop"]);
            if (workshop == null) throw new ServerError(400, "no workshop");
            if (car.Stars > 4) throw new ServerError(400, "the car has 5 stars");
            if (car.Rarity >= workshop.Level) throw new ServerError(400, "the workshop's level is too low for the car's rarity");
            if (c.Player.Cars.Exists(other => other.UpgradeFinishTime != null)) throw new ServerError(400, "another car upgrade is under way");

            var (coins, metal) = CarUpgradeCost(car.Rarity);
            Charge(c.Player, coins, metal, 0);
            float seconds = (coins + metal) / (float)(int)Data["Buildings"]["Workshop"]["TimeDivisor"];
            var yard = BuildingOf(c.Player, (JObject)Data["Buildings"]["ConstructionYard"]);
            if (yard != null)
                seconds /= 1 / (float)Math.Pow((float)Data["Buildings"]["ConstructionYard"]["BuildTimeMultiplier"], yard.Level);
            car.UpgradeFinishTime = Now + TimeSpan.FromSeconds(seconds);
            return new { upgradeTime = (double)seconds, finishTime = car.UpgradeFinishTime.Value };
        }

        /// <summary>The player's car with this id, which must be upgrading.</summary>
        static Car UpgradingCar(PlayerState player, JToken id)
        {
            var car = OwnCar(player, id);
            if (car.UpgradeFinishTime == null) throw new ServerError(400, "not upgrading: " + car.Id);
            return car;
        }

        /// <summary>Body {CarID, Diamonds}: finishes the car's upgrade now; the diamonds must cover the rush cost of the time left.</summary>
        [Route("POST cars/rush-upgrade")]
        object RushCarUpgrade(RequestContext c)
        {
            var car = UpgradingCar(c.Player, c.Body["CarID"]);
            int diamonds = (int)c.Body["Diamonds"];
            int cost = RushCost((int)(car.UpgradeFinishTime.Value - Now).TotalSeconds);
            if (diamonds < cost) throw new ServerError(400, "the rush costs " + cost + " diamonds");
            Charge(c.Player, 0, 0, diamonds);
            car.Stars++;
            car.UpgradeFinishTime = null;
            return car;
        }

        /// <summary>Body {CarID}: stops the car's upgrade, without a refund (the client gives none).</summary>
        [Route("POST cars/cancel-upgrade")]
        object CancelCarUpgrade(RequestContext c)
        {
            var car = UpgradingCar(c.Player, c.Body["CarID"]);
            car.UpgradeFinishTime = null;
            return car;
        }

        /// <summary>
        /// Body {buildingRushCost}: the garage's next level at once, for its upgrade coins and metal and the
        /// diamonds, which must cover the rush cost of its upgrade time; the pending car moves into it.
        /// </summary>
        [Route("POST buildings/upgrade-garage-instantly")]
        object UpgradeGarageInstantly(RequestContext c)
        {
            var type = (JObject)Data["Buildings"]["Garage"];
            var garage = BuildingOf(c.Player, type) ?? throw new ServerError(400, "no garage");
            var (coins, metal) = UpgradeCost(type, garage.Level);
            int diamonds = (int)c.Body["buildingRushCost"];
            int rush = RushCost(UpgradeTime(c.Player, coins + metal));
            if (diamonds < rush) throw new ServerError(400, "the rush costs " + rush + " diamonds");
            Charge(c.Player, coins, metal, diamonds);
            garage.Level++;
            garage.UpgradeFinishTime = null;
            if (c.Player.PendingCar != null)
            {
                c.Player.Cars.Add(c.Player.PendingCar);
                c.Player.PendingCar = null;
            }
            return garage;
        }
    }
}
