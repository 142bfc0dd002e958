using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Buildings;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// The building calls: build, upgrade, rush or cancel either, and reload the buildings. Each
    /// yields until the server has answered and keeps the player's building data in step; a failed
    /// call throws, so the caller's local change does not happen.
    /// </summary>
    public partial class Server
    {
        private struct BuildingList
        {
            public List<Base.Communication.Structs.Building> buildings;
            public List<Base.Communication.Structs.ConstructionSite> constructionSites;
        }

        /// <summary>
        /// Places the construction site the body describes ({position, type}); the server charges
        /// the build cost. The new site's id becomes ConstructionSite.SiteId.
        /// </summary>
        public static IEnumerator IBuild(object body)
        {
            var request = Post("buildings/build", body);
            yield return request.SendWebRequest();
            var site = ParseResponse<Base.Communication.Structs.ConstructionSite>(request);
            request.Dispose();

            Base.Buildings.ConstructionSite.SiteId = site._id;
        }

        /// <summary>
        /// Finishes the player's construction site at once for the given diamonds.
        /// </summary>
        public static IEnumerator IRushBuild(int diamonds)
        {
            var request = Post("buildings/rush-build", new { diamonds });
            yield return request.SendWebRequest();
            ParseResponse<Base.Communication.Structs.Building>(request);
            request.Dispose();
        }

        /// <summary>
        /// Gives up the player's construction site; nothing is refunded.
        /// </summary>
        public static IEnumerator ICancelBuild()
        {
            var request = Post("buildings/cancel-build", new { });
            yield return request.SendWebRequest();
            ParseResponse<object>(request);
            request.Dispose();

            Buildings.ConstructionSiteData.Clear();
        }

        /// <summary>
        /// Starts the upgrade of a building to its next level; the server charges the upgrade cost
        /// and sets the finish time, which the building takes over.
        /// </summary>
        public static IEnumerator IUpgrade(Building building)
        {
            string id = null;
            yield return IGetBuildingId(building.Type, found => id = found);

            var request = Post("buildings/upgrade", new { id });
            yield return request.SendWebRequest();
            var upgraded = ParseResponse<Base.Communication.Structs.Building>(request);
            request.Dispose();

            building.UpgradeFinishTime = upgraded.UpgradeFinishTime;
        }

        /// <summary>
        /// Finishes a building's upgrade at once for the given diamonds.
        /// </summary>
        public static IEnumerator IRushUpgrade(Building building, int diamonds)
        {
            string id = null;
            yield return IGetBuildingId(building.Type, found => id = found);

            var request = Post("buildings/rush-upgrade", new { id, diamonds });
            yield return request.SendWebRequest();
            ParseResponse<Base.Communication.Structs.Building>(request);
            request.Dispose();
        }

        /// <summary>
        /// Stops a building's upgrade; nothing is refunded. The building and its stored data are
        /// no longer upgrading.
        /// </summary>
        public static IEnumerator ICancelUpgrade(Building building)
        {
            string id = null;
            yield return IGetBuildingId(building.Type, found => id = found);

            var request = Post("buildings/cancel-upgrade", new { id });
            yield return request.SendWebRequest();
            ParseResponse<Base.Communication.Structs.Building>(request);
            request.Dispose();

            building.UpgradeFinishTime = null;
            var stored = Buildings.BuildingData.FirstOrDefault(b => b._id == id);
            if (stored != null)
            {
                stored.UpgradeFinishTime = null;
            }
        }

        /// <summary>
        /// Replaces the stored buildings and construction sites with the server's, so buildings
        /// built in this session get their real ids.
        /// </summary>
        public static IEnumerator IGetBuildings()
        {
            var request = Get("buildings");
            yield return request.SendWebRequest();
            var list = ParseResponse<BuildingList>(request);
            request.Dispose();

            Buildings.BuildingData = list.buildings;
            Buildings.ConstructionSiteData = list.constructionSites;
        }

        /// <summary>
        /// Runs Buildings.IGetIdByType, which reloads the buildings when the stored id is missing
        /// or a placeholder, and hands over the id it ends with.
        /// </summary>
        private static IEnumerator IGetBuildingId(BuildingType type, Action<string> found)
        {
            IEnumerator lookup = Buildings.I.IGetIdByType(type);
            while (lookup.MoveNext())
            {
                if (lookup.Current is string id)
                {
                    found(id);
                    yield break;
                }
                yield return lookup.Current;
            }
        }
    }
}
