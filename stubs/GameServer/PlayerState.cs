// A plain stand-in of the game's own server: one player's state as the stand-in keeps it
// (answered whole by "GET possessions", saved in the state file).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServer
{
    public class PlayerState
    {
        [JsonProperty("name")] public string Name = "";
        [JsonProperty("registered")] public DateTime Registered;
        [JsonProperty("rating")] public int Rating;
        [JsonProperty("league")] public int League;
        [JsonProperty("coins")] public int Coins;
        [JsonProperty("metal")] public int Metal;
        [JsonProperty("diamonds")] public int Diamonds;
        [JsonProperty("buildings")] public List<Building> Buildings = new List<Building>();
        [JsonProperty("constructionSites")] public List<ConstructionSite> ConstructionSites = new List<ConstructionSite>();
        [JsonProperty("cars")] public List<Car> Cars = new List<Car>();
        /// <summary>The id of the car that defends the player's loot; null when none is chosen.</summary>
        [JsonProperty("defendingCar")] public string DefendingCar;
        [JsonProperty("lootboxes")] public List<Lootbox> Lootboxes = new List<Lootbox>();
        [JsonProperty("technologies")] public List<Technology> Technologies = new List<Technology>();
        /// <summary>The mission the player has a car in; null when there is none.</summary>
        [JsonProperty("activeMission")] public Mission ActiveMission;
        /// <summary>Where this player's mission events are counted from: run k of an event starts k of its Periods later.</summary>
        [JsonProperty("missionEpoch")] public DateTime MissionEpoch = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>What the player has allowed or refused, by the name of the permission ("PushNotifications").</summary>
        [JsonProperty("permissions")] public Dictionary<string, bool> Permissions = new Dictionary<string, bool>();
        [JsonProperty("tutorialProgress")] public TutorialProgress TutorialProgress = new TutorialProgress();
        [JsonProperty("usedOffers")] public int UsedOffers;
        [JsonProperty("seenOffers")] public int SeenOffers;
        /// <summary>A car a lootbox gave while the garage was full: it waits for a garage upgrade or a discard. Null when none.</summary>
        [JsonProperty("pendingCar")] public Car PendingCar;
        /// <summary>The races this player drove, oldest first (see DuelRecord).</summary>
        [JsonProperty("duels")] public List<DuelRecord> Duels = new List<DuelRecord>();
        /// <summary>The opponent duels/find-enemy found, kept until the duel's result comes (see Opponent); null when none.</summary>
        [JsonProperty("opponent")] public Opponent Opponent;
        /// <summary>Transaction ids of the store receipts of this player's starter bundle purchases.</summary>
        [JsonProperty("usedReceipts")] public List<string> UsedReceipts = new List<string>();
        /// <summary>How many of the diamonds that PlayFab's receipt checks credited to the account are already in Diamonds.</summary>
        [JsonProperty("playFabDiamondsTaken")] public int PlayFabDiamondsTaken;

        /// <summary>
        /// Applies what finished by now: a construction site becomes a level 1 building, a
        /// building upgrade adds its level, a car upgrade adds its star.
        /// </summary>
        public void Settle(DateTime now)
        {
            foreach (var site in ConstructionSites.FindAll(s => s.FinishTime <= now))
            {
                ConstructionSites.Remove(site);
                Buildings.Add(site.ToBuilding());
            }
            foreach (var building in Buildings)
            {
                if (building.UpgradeFinishTime != null && building.UpgradeFinishTime <= now)
                {
                    building.Level++;
                    building.UpgradeFinishTime = null;
                }
            }
            foreach (var car in Cars)
            {
                if (car.UpgradeFinishTime != null && car.UpgradeFinishTime <= now)
                {
                    car.Stars++;
                    car.UpgradeFinishTime = null;
                }
            }
        }

        public static string NewId() => Guid.NewGuid().ToString("N");
    }

    public class Position
    {
        [JsonProperty("x")] public double X;
        [JsonProperty("y")] public double Y;
        [JsonProperty("z")] public double Z;
    }

    public class Building
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("TypeId")] public string TypeId;
        [JsonProperty("Level")] public int Level;
        [JsonProperty("Position")] public Position Position = new Position();
        [JsonProperty("UpgradeFinishTime")] public DateTime? UpgradeFinishTime;
        [JsonProperty("CurrencyLastGenerated")] public DateTime? CurrencyLastGenerated;
        [JsonProperty("SeenLevel")] public int? SeenLevel;
    }

    public class ConstructionSite
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("TypeId")] public string TypeId;
        [JsonProperty("Position")] public Position Position = new Position();
        [JsonProperty("FinishTime")] public DateTime FinishTime;

        /// <summary>The level 1 building the site turns into, with an id of its own.</summary>
        public Building ToBuilding() => new Building
        {
            Id = PlayerState.NewId(),
            TypeId = TypeId,
            Level = 1,
            Position = Position,
        };
    }

    /// <summary>A car: Model is a model id, Rarity the index of its rarity (Common 0 .. Legendary 4).</summary>
    public class Car
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("Model")] public string Model;
        [JsonProperty("Rarity")] public int Rarity;
        [JsonProperty("Stars")] public int Stars = 1;
        /// <summary>Durability segments (0 to 4) at RepairStarted; one comes back per repair time of its rarity after that.</summary>
        [JsonProperty("Durability")] public int Durability = 4;
        /// <summary>Null while the car is undamaged.</summary>
        [JsonProperty("RepairStarted")] public DateTime? RepairStarted;
        [JsonProperty("UpgradeFinishTime")] public DateTime? UpgradeFinishTime;
    }

    /// <summary>An unopened lootbox; TypeId is the _id of one of the game data's LootboxTypes.</summary>
    public class Lootbox
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("TypeId")] public string TypeId;
    }

    /// <summary>A researched technology; Type is Engine, Gearbox, Suspension, Chassis or Tires.</summary>
    public class Technology
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("Type")] public string Type;
        [JsonProperty("Level")] public int Level;
        [JsonProperty("RequiredLabLevel")] public int RequiredLabLevel;
        [JsonProperty("Bonus")] public double Bonus;
    }

    /// <summary>A mission event as one player sees it: Car is the player's car in it, or null.</summary>
    public class Mission
    {
        [JsonProperty("_id")] public string Id;
        [JsonProperty("Name")] public string Name;
        [JsonProperty("Surface")] public string Surface;
        [JsonProperty("Standing")] public int Standing;
        [JsonProperty("StartTime")] public DateTime StartTime;
        [JsonProperty("EndTime")] public DateTime EndTime;
        [JsonProperty("Car")] public Car Car;
        [JsonProperty("Rewards")] public List<MissionReward> Rewards = new List<MissionReward>();
    }

    /// <summary>The reward for the standings MinStanding to MaxStanding.</summary>
    public class MissionReward
    {
        [JsonProperty("MinStanding")] public int MinStanding;
        [JsonProperty("MaxStanding")] public int MaxStanding;
        [JsonProperty("Rewards")] public List<MissionRewardPiece> Rewards = new List<MissionRewardPiece>();
    }

    /// <summary>Type is Coins, Gold, MetalChest, Diamonds, CommonCrate, SilverCrate or GoldenCrate.</summary>
    public class MissionRewardPiece
    {
        [JsonProperty("Type")] public string Type;
        [JsonProperty("Amount")] public int Amount;
    }

    /// <summary>
    /// One race the player drove. Opponent is the opponent's player id, or null for an opponent the server
    /// made up; when it is a player's id, the race is that player's defence and Loot was taken from them.
    /// Result is "Victory" or "Defeat" from this player's side; Car is the id of this player's car;
    /// FastestLap is in seconds (float.MaxValue when no lap was finished).
    /// </summary>
    public class DuelRecord
    {
        [JsonProperty("opponent")] public string Opponent;
        [JsonProperty("opponentName")] public string OpponentName;
        [JsonProperty("car")] public string Car;
        /// <summary>The opponent's car as it raced; null when the opponent had none.</summary>
        [JsonProperty("opponentCar")] public Car OpponentCar;
        [JsonProperty("result")] public string Result;
        [JsonProperty("ratingChange")] public int RatingChange;
        [JsonProperty("loot")] public DuelLoot Loot = new DuelLoot();
        [JsonProperty("track")] public int Track;
        [JsonProperty("fastestLap")] public float FastestLap;
        [JsonProperty("time")] public DateTime Time;
    }

    /// <summary>Coins and metal won in a duel (or, for the opponent, lost).</summary>
    public class DuelLoot
    {
        [JsonProperty("coins")] public int Coins;
        [JsonProperty("metal")] public int Metal;
    }

    public class TutorialProgress
    {
        [JsonProperty("step")] public int Step;
        [JsonProperty("finished")] public bool Finished;
        [JsonProperty("missionFinished")] public bool MissionFinished;
    }
}
