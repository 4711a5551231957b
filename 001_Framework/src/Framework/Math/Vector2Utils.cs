using UnityEngine;

namespace Framework.Math
{
    public static class Vector2Utils
    {
        /// <summary>
        /// Angle of the vector from the +x axis in degrees, in [-180, 180].
        /// </summary>
        public static float Angle(Vector2 v)
        {
            return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// The vector of the given length at the given angle (radians) from the +x axis.
        /// </summary>
        public static Vector2 FromPolar(float angle, float length)
        {
            return new Vector2(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length);
        }
    }
}
