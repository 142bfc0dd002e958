using UnityEngine;

namespace Shared.Utilities
{
    /// <summary>
    /// The same colour fully see-through or fully solid.
    /// </summary>
    public static class ColorExtensions
    {
        public static Color MakeTransparent(this Color color)
        {
            return new Color(color.r, color.g, color.b, 0f);
        }

        public static Color MakeOpaque(this Color color)
        {
            return new Color(color.r, color.g, color.b, 1f);
        }
    }
}
