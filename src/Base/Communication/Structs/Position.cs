/*
 * Serializable position in doubles. Its constructors round each Unity coordinate to the nearest
 * whole number.
 */
using UnityEngine;

namespace Base.Communication.Structs
{
    [System.Serializable]
    public struct Position
    {
        public double x;
        public double y;
        public double z;

        public Position(Vector2 position)
        {
            // Mathf.Round sends halves to the even neighbor, so 2.5 becomes 2 and 3.5 becomes 4.
            // The Vector2 overload sets z to 0.
            x = Mathf.Round(position.x);
            y = Mathf.Round(position.y);
            z = 0;
        }
        public Position(Vector3 position)
        {
            x = Mathf.Round(position.x);
            y = Mathf.Round(position.y);
            z = Mathf.Round(position.z);
        }
    }
}
