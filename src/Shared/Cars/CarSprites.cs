using System.Collections.Generic;
using UnityEngine;

namespace Shared.Cars
{
    /// <summary>
    /// The pictures of the car models, each sprite named after its model's Name.
    /// </summary>
    [CreateAssetMenu]
    public class CarSprites : ScriptableObject
    {
        [SerializeField] private List<Sprite> m_sprites = new List<Sprite>();

        /// <summary>
        /// Null when no sprite has that name.
        /// </summary>
        public Sprite GetSpriteByName(string name)
        {
            return m_sprites.Find(s => s != null && s.name == name);
        }
    }
}
