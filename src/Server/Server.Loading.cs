using System.Collections.Generic;
using Base.Buildings;
using Base.Data;
using Newtonsoft.Json;
using Shared.Cars;
using Shared.Logic;
using UnityEngine.Networking;

namespace Server
{
    /// <summary>Loading of the static game data and of the possessions beyond the account.</summary>
    public partial class Server
    {
        static partial void LoadGameData(UnityWebRequest request)
        {
            var data = ParseResponse<GameData>(request);

            TitleData.Load(data.TitleData.ToString(Formatting.None));
            BuildingDataContainer.Load(data.Buildings);
            Models.Load(data.Models);
            LootboxTypes.Load(data.LootboxTypes);
        }

        static partial void LoadPossessions(Possessions possessions)
        {
            ServerTime.Synchronize(possessions.serverTime);
            Base.Buildings.Buildings.BuildingData = new List<Base.Communication.Structs.Building>(possessions.buildings ?? new List<Base.Communication.Structs.Building>());
            Base.Buildings.Buildings.ConstructionSiteData = new List<Base.Communication.Structs.ConstructionSite>(possessions.constructionSites ?? new List<Base.Communication.Structs.ConstructionSite>());
            Technologies.Load(possessions.technologies ?? new List<Base.Communication.Structs.Technology>());
            Missions.ActiveMission = possessions.activeMission;
        }
    }
}
