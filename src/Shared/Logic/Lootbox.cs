using Base.Communication.Structs;
using Base.Data;

namespace Shared.Logic
{
    /// <summary>
    /// One of the player's unopened lootboxes.
    /// </summary>
    public class Lootbox
    {
        public string ID { get; private set; }

        /// <summary>
        /// The instance LootboxTypes holds, so LootboxTypes.GetIndex finds it.
        /// </summary>
        public LootboxType Type { get; private set; }

        public static Lootbox FromStruct(Base.Communication.Structs.Lootbox lootbox)
        {
            return new Lootbox
            {
                ID = lootbox._id,
                Type = LootboxTypes.Get(lootbox.TypeId)
            };
        }
    }
}
