// Stand-in server endpoints for missions: the mission events (from GameData.json's "Missions", each
// repeating on its own schedule), booking a car into one, the car's standing, and the reward of its bracket.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class StandInServer
    {
        JObject MissionEvent(string name) =>
            (JObject)((JArray)Data["Missions"]["Events"]).FirstOrDefault(e => (string)e["Name"] == name);

        /// <summary>
        /// Run k of the event: its _id is "Name-k"; it starts at the player's MissionEpoch + k * Period and
        /// lasts Duration seconds.
        /// </summary>
        static Mission MissionRun(PlayerState player, JObject ev, long k)
        {
            var start = player.MissionEpoch.AddSeconds(k * (double)ev["Period"]);
            return new Mission
            {
                Id = (string)ev["Name"] + "-" + k,
                Name = (string)ev["Name"],
                Surface = (string)ev["Surface"],
                StartTime = start,
                EndTime = start.AddSeconds((double)ev["Duration"]),
                Rewards = Read<List<MissionReward>>(ev["Rewards"]),
            };
        }

        /// <summary>The number of the event's next run, the first to start after now: the one cars can join.</summary>
        long NextMissionRun(PlayerState player, JObject ev) =>
            (long)Math.Floor((Now - player.MissionEpoch).TotalSeconds / (double)ev["Period"]) + 1;

        /// <summary>
        /// The car's place in the mission: one more than the rivals with a higher power rating. The event's
        /// Rivals have power ratings drawn between RivalPower Min and Max, the same for every call on one run.
        /// </summary>
        int MissionStanding(Mission mission, Car car)
        {
            var ev = MissionEvent(mission.Name);
            if (ev == null || car == null) return mission.Standing;
            int seed = 17;
            foreach (char ch in mission.Id) seed = unchecked(seed * 31 + ch);
            var rivals = new Random(seed);
            int power = PowerRating(car), standing = 1;
            for (int i = 0; i < (int)ev["Rivals"]; i++)
                if (rivals.Next((int)ev["RivalPower"]["Min"], (int)ev["RivalPower"]["Max"] + 1) > power) standing++;
            return standing;
        }

        /// <summary>
        /// As Shared.Cars.Car.PowerRating: ten times the top speed over the seconds to top speed, both
        /// raised by the title data's rarity and star bonuses.
        /// </summary>
        int PowerRating(Car car)
        {
            var model = ((JArray)Data["Models"]).First(m => (string)m["_id"] == car.Model);
            var titleCar = Data["TitleData"]["Car"];
            float rarityBonus = float.Parse(((string)titleCar["Rarity stat bonus"]).Split(';')[car.Rarity].Trim(), System.Globalization.CultureInfo.InvariantCulture);
            float multiplier = (1f + rarityBonus) * (1f + (float)titleCar["Star stat bonus"] * (car.Stars - 1));
            float speed = (float)model["MaximumSpeed"] * multiplier, acceleration = (float)model["Acceleration"] / multiplier;
            return (int)MathF.Round(10f * speed / acceleration, MidpointRounding.ToEven);
        }

        static Car CopyCar(Car car) => car == null ? null : Read<Car>(JToken.FromObject(car, Json));

        /// <summary>The player's mission with its car as it is now and its standing brought up to date.</summary>
        Mission RefreshActiveMission(PlayerState player)
        {
            var mission = player.ActiveMission;
            var car = player.Cars.Find(x => x.Id == mission.Car?.Id);
            if (car != null) mission.Car = CopyCar(car);
            mission.Standing = MissionStanding(mission, mission.Car);
            return mission;
        }

        /// <summary>Answers {missions}: the player's mission (with its car) and the next run of every other event.</summary>
        [Route("GET missions")]
        object ListMissions(RequestContext c)
        {
            var missions = new List<Mission>();
            if (c.Player.ActiveMission != null) missions.Add(RefreshActiveMission(c.Player));
            foreach (JObject ev in (JArray)Data["Missions"]["Events"])
            {
                var run = MissionRun(c.Player, ev, NextMissionRun(c.Player, ev));
                if (run.Id != c.Player.ActiveMission?.Id) missions.Add(run);
            }
            return new { missions };
        }

        /// <summary>Body {eventID, carID}: books the car into the event's next run, before it starts; one mission at a time.</summary>
        [Route("POST missions/join")]
        object JoinMission(RequestContext c)
        {
            if (c.Player.ActiveMission != null) throw new ServerError(400, "a car is in a mission already");
            var car = c.Player.Cars.Find(x => x.Id == (string)c.Body["carID"]) ?? throw new ServerError(400, "no car " + c.Body["carID"]);
            string id = (string)c.Body["eventID"] ?? "";
            int dash = id.LastIndexOf('-');
            var ev = dash < 0 ? null : MissionEvent(id.Substring(0, dash));
            if (ev == null || id.Substring(dash + 1) != NextMissionRun(c.Player, ev).ToString())
                throw new ServerError(400, "no mission open to join: " + id);

            var mission = MissionRun(c.Player, ev, NextMissionRun(c.Player, ev));
            mission.Car = CopyCar(car);
            mission.Standing = MissionStanding(mission, car);
            c.Player.ActiveMission = mission;
            return mission;
        }

        /// <summary>The player's mission with its current standing.</summary>
        [Route("GET missions/active")]
        object GetActiveMission(RequestContext c)
        {
            if (c.Player.ActiveMission == null) throw new ServerError(400, "no car in a mission");
            return RefreshActiveMission(c.Player);
        }

        /// <summary>
        /// After the mission's end: gives the reward of the bracket that holds the final standing (the first
        /// bracket when none does, as MissionWindow shows it) and ends the mission. Crates become lootboxes
        /// in the warehouse (MissionWindow opens the first); Gold (or Coins) is that many hours of headquarters
        /// income, MetalChest that many hours of factory generation, Diamonds as many diamonds. Currencies
        /// without a crate come with a car (MissionWindow shows them and then the car), drawn as a box of the
        /// bracket's BracketCarLootboxes type draws it. Answers {lootboxes, contents: LootboxRewards[]}.
        /// </summary>
        [Route("POST missions/collect-reward")]
        object CollectMissionReward(RequestContext c)
        {
            var mission = c.Player.ActiveMission ?? throw new ServerError(400, "no car in a mission");
            if (Now < mission.EndTime) throw new ServerError(400, "the mission has not ended");
            RefreshActiveMission(c.Player);
            int bracket = Math.Max(0, mission.Rewards.FindIndex(r => mission.Standing >= r.MinStanding && mission.Standing <= r.MaxStanding));

            var settings = Data["Missions"];
            var lootboxes = new List<Lootbox>();
            var contents = new List<object>();
            int coins = 0, metal = 0, diamonds = 0;
            foreach (var piece in mission.Rewards.Count == 0 ? new List<MissionRewardPiece>() : mission.Rewards[bracket].Rewards)
            {
                switch (piece.Type)
                {
                    case "Coins":
                    case "Gold": coins += piece.Amount * HeadquartersIncome(c.Player); break;
                    case "MetalChest": metal += piece.Amount * FactoryGeneration(c.Player); break;
                    case "Diamonds": diamonds += piece.Amount; break;
                    default:
                        string typeId = (string)settings["CrateLootboxes"][piece.Type] ?? throw new ServerError(500, "no lootbox for " + piece.Type);
                        for (int i = 0; i < piece.Amount; i++)
                            lootboxes.Add(new Lootbox { Id = PlayerState.NewId(), TypeId = typeId });
                        break;
                }
            }
            c.Player.Lootboxes.AddRange(lootboxes);
            c.Player.Coins += coins;
            c.Player.Metal += metal;
            c.Player.Diamonds += diamonds;
            if (coins + metal + diamonds > 0 && lootboxes.Count > 0)
                contents.Add(new { softCurrencies = new { coins, metal }, diamonds });
            else if (coins + metal + diamonds > 0)
            {
                var carTypes = (JArray)settings["BracketCarLootboxes"];
                var car = GrantCar(c.Player, RollCar(LootboxType((string)carTypes[Math.Min(bracket, carTypes.Count - 1)])));
                contents.Add(new { car, softCurrencies = new { coins, metal }, diamonds });
            }
            c.Player.ActiveMission = null;
            return new { lootboxes, contents };
        }

        /// <summary>As Headquarters.Income: coins per hour at the headquarters' level; 0 without headquarters.</summary>
        int HeadquartersIncome(PlayerState player)
        {
            var type = (JObject)Data["Buildings"]["Headquarters"];
            var hq = BuildingOf(player, type);
            return hq == null ? 0 : (int)Math.Round((int)type["BaseIncome"] * MathF.Pow((float)type["IncomeMultiplier"], hq.Level - 1), MidpointRounding.AwayFromZero);
        }

        /// <summary>As Factory.Generation: metal per hour at the factory's level; 0 without a factory.</summary>
        int FactoryGeneration(PlayerState player)
        {
            var type = (JObject)Data["Buildings"]["Factory"];
            var factory = BuildingOf(player, type);
            return factory == null ? 0 : (int)Math.Round((int)type["BaseGeneration"] * MathF.Pow((float)type["GenerationMultiplier"], factory.Level - 1), MidpointRounding.AwayFromZero);
        }

        /// <summary>The player has been through joining a mission once.</summary>
        [Route("POST ftue/mission-tutorial-seen")]
        object MissionTutorialSeen(RequestContext c)
        {
            if (c.Player.TutorialProgress.MissionFinished) throw new ServerError(400, "the mission tutorial was seen already");
            c.Player.TutorialProgress.MissionFinished = true;
            return c.Player.TutorialProgress;
        }
    }
}
