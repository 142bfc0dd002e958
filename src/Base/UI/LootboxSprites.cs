using System;
using System.Collections.Generic;
using Base.Communication.Structs;
using Base.Data;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// The pictures of each kind of lootbox: its icon and the frames of its opening, from closed
    /// to open. Kinds are in LootboxTypes order, cheapest first.
    /// </summary>
    [CreateAssetMenu]
    public class LootboxSprites : ScriptableObject
    {
        [Serializable]
        public class LootboxSpriteSet
        {
            public Sprite Icon;
            public List<Sprite> OpeningFrames = new List<Sprite>();
        }

        [SerializeField] private List<LootboxSpriteSet> m_lootboxes = new List<LootboxSpriteSet>();

        /// <summary>
        /// Opening frames of the box each mission reward bracket gives; bracket 0 is the best
        /// placing.
        /// </summary>
        [SerializeField] private List<LootboxSpriteSet> m_rewardBrackets = new List<LootboxSpriteSet>();

        public Sprite Get(LootboxType type)
        {
            return GetSet(type).Icon;
        }

        public List<Sprite> GetSpriteList(LootboxType type)
        {
            return GetSet(type).OpeningFrames;
        }

        /// <summary>
        /// Brackets past the last set show the last one.
        /// </summary>
        public List<Sprite> GetSpriteListByRewardBracket(int bracket)
        {
            return m_rewardBrackets[Mathf.Clamp(bracket, 0, m_rewardBrackets.Count - 1)].OpeningFrames;
        }

        /// <summary>
        /// Kinds past the last set show the last one.
        /// </summary>
        private LootboxSpriteSet GetSet(LootboxType type)
        {
            return m_lootboxes[Mathf.Clamp(LootboxTypes.GetIndex(type), 0, m_lootboxes.Count - 1)];
        }
    }
}
