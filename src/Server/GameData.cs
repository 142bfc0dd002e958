using System.Collections.Generic;
using Base.Communication.Structs;
using Newtonsoft.Json.Linq;
using Shared.Cars;

namespace Server
{
    /// <summary>
    /// The answer of GET game-data: the static data every player shares.
    /// </summary>
    public class GameData
    {
        /// <summary>Balance values by section and key.</summary>
        public JObject TitleData;
        /// <summary>The data of each building type, keyed by the type's name.</summary>
        public JObject Buildings;
        public List<Model> Models;
        public List<LootboxType> LootboxTypes;
    }
}
