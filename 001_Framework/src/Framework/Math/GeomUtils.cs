using UnityEngine;

namespace Framework.Math
{
    public static class GeomUtils
    {
        /// <summary>
        /// Signed a - b in radians, wrapped into (-PI, PI]; positive when a lies counter-clockwise
        /// of b.
        /// </summary>
        public static float DifferenceBetweenAngles(float a, float b)
        {
            float d = Mathf.Repeat(a - b, Mathf.PI * 2f);
            return d > Mathf.PI ? d - Mathf.PI * 2f : d;
        }

        /// <summary>
        /// Signed a - b in degrees, wrapped into (-180, 180].
        /// </summary>
        public static float DifferenceBetweenAnglesDeg(float a, float b)
        {
            float d = Mathf.Repeat(a - b, 360f);
            return d > 180f ? d - 360f : d;
        }

        /// <summary>
        /// Wraps an angle in radians into [0, 2*PI).
        /// </summary>
        public static float AngleFrom0ToPi(float angle)
        {
            return Mathf.Repeat(angle, Mathf.PI * 2f);
        }
    }
}
