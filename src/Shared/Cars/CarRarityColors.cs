using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shared.Cars
{
    /// <summary>
    /// The colours of a car tile for each rarity, indexed by the Rarity value.
    /// </summary>
    [CreateAssetMenu]
    public class CarRarityColors : ScriptableObject
    {
        [Serializable]
        public struct Colors
        {
            public Color BackgroundColor;
            public Color BorderColor;
        }

        public List<Colors> BackgroundAndBorderColors = new List<Colors>();
    }
}
