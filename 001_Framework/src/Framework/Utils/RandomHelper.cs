using UnityEngine;

namespace Framework.Utils
{
    /// <summary>
    /// Shorthands over UnityEngine.Random, so a seeded run stays repeatable.
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// Both bounds inclusive.
        /// </summary>
        public static float RangeFull(float min, float max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// Both bounds inclusive.
        /// </summary>
        public static int RangeFullInt(int min, int max)
        {
            return Random.Range(min, max + 1);
        }

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int RangeInt(int min, int max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// In [0, n).
        /// </summary>
        public static int Int(int n)
        {
            return Random.Range(0, n);
        }

        /// <summary>
        /// Between 0 and max.
        /// </summary>
        public static float Float(float max)
        {
            return Random.Range(0f, max);
        }

        /// <summary>
        /// A random direction in the XY plane with the given length.
        /// </summary>
        public static Vector3 Direction3(float length)
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            return new Vector3(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length, 0f);
        }
    }
}
