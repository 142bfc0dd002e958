// A plain stand-in of the game's own server: one player's state as the stand-in keeps it
// (answered whole by "GET possessions", saved in the state file).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
        [JsonProperty("cars")] public List<JObject> Cars = new List<JObject>();
        [JsonProperty("lootboxes")] public List<JObject> Lootboxes = new List<JObject>();
        [JsonProperty("tutorialProgress")] public TutorialProgress TutorialProgress = new TutorialProgress();
        [JsonProperty("usedOffers")] public int UsedOffers;
        [JsonProperty("seenOffers")] public int SeenOffers;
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
    }

    public class TutorialProgress
    {
        [JsonProperty("step")] public int Step;
        [JsonProperty("finished")] public bool Finished;
        [JsonProperty("missionFinished")] public bool MissionFinished;
    }
}
