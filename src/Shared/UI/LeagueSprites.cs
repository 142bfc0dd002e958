using System.Collections.Generic;
using Shared.Logic;
using UnityEngine;

namespace Shared.UI
{
    /// <summary>
    /// One badge per league, in league order.
    /// </summary>
    [CreateAssetMenu]
    public class LeagueSprites : ScriptableObject
    {
        public List<Sprite> sprites = new List<Sprite>();

        /// <summary>
        /// The badge of a league; leagues past the last badge show the last one.
        /// </summary>
        public Sprite GetSprite(League league)
        {
            if (sprites.Count == 0)
            {
                return null;
            }
            return sprites[Mathf.Clamp((int)league, 0, sprites.Count - 1)];
        }
    }
}
