/*
 * Static registry of lootbox types. Load replaces the whole list and sorts it by minimum diamond
 * count, and Get, GetAll and GetIndex all read that sorted list.
 */
using Base.Communication.Structs;
using System.Collections.Generic;

namespace Base.Data
{
    public static class LootboxTypes
    {
        private static List<LootboxType> s_all = new List<LootboxType>();
        
        public static LootboxType Get(string id)
        {
            // Find returns the default value when no type has that id.
            return s_all.Find(b => b._id == id);
        }
        public static IList<LootboxType> GetAll()
        {
            // Returns the live list rather than a copy, so callers see the contents left by any
            // later Load.
            return s_all;
        }

        public static void Load(IEnumerable<LootboxType> lootboxTypes)
        {
            s_all.Clear();
            s_all.AddRange(lootboxTypes);
            // After sorting, GetIndex gives a position in ascending NumDiamonds.Min order.
            // List.Sort is not stable, so types with equal minimums may come out in any order.
            s_all.Sort((x, y) => x.NumDiamonds.Min - y.NumDiamonds.Min);
        }

        public static int GetIndex(LootboxType lootboxType)
        {
            return s_all.IndexOf(lootboxType);
        }
    }
}
