using System;
using System.Collections.Generic;
using Base.Communication.Structs;
using Shared;

namespace Server
{
    /// <summary>The answer of GET possessions: what the player owns in the game (the account part in Server.cs).</summary>
    public partial class Possessions
    {
        public List<Building> buildings;
        public List<ConstructionSite> constructionSites;
        public List<Car> cars;
        public List<Lootbox> lootboxes;
        /// <summary>The id of the defending car; null when none is chosen.</summary>
        public string defendingCar;
        public Dictionary<Permission, bool> permissions;
        public List<Technology> technologies;
        /// <summary>The mission the player has a car in; null when there is none.</summary>
        public Mission? activeMission;
        /// <summary>The server's clock when it answered.</summary>
        public DateTime serverTime;
    }
}
