using System.Collections.Generic;
using UnityEngine;

namespace Framework.Math
{
    /// <summary>
    /// A launch that reaches the target: angle in radians from the +x axis and speed.
    /// </summary>
    public struct BalisticSolution
    {
        public float angle;
        public float velocity;

        public BalisticSolution(float angle, float velocity)
        {
            this.angle = angle;
            this.velocity = velocity;
        }
    }

    /// <summary>
    /// Projectile launches in the XY plane under constant vertical gravity, without drag.
    /// </summary>
    public static class Balistic
    {
        /// <summary>
        /// For each speed from minV to maxV in steps of step, the launch angles that carry a
        /// projectile from 'from' through 'to' under gravityY (negative pulls down): two angles
        /// (low and high arc), one when they coincide, none when the target is out of reach.
        /// </summary>
        public static List<BalisticSolution> CalculateAnglesList(Vector3 from, Vector3 to, float minV, float maxV, float gravityY, float step)
        {
            List<BalisticSolution> result = new List<BalisticSolution>();
            float g = -gravityY;
            float dx = to.x - from.x;
            float dy = to.y - from.y;

            // Counted in steps so float error does not drop the last speed.
            int count = Mathf.FloorToInt((maxV - minV) / step + 0.0001f);
            for (int i = 0; i <= count; i++)
            {
                float v = minV + step * i;
                float v2 = v * v;
                // From x = v cos(a) t, y = v sin(a) t - g t^2 / 2:
                // tan(a) = (v^2 +- sqrt(v^4 - g (g dx^2 + 2 dy v^2))) / (g dx).
                float discriminant = v2 * v2 - g * (g * dx * dx + 2f * dy * v2);
                if (discriminant < 0f)
                {
                    continue;
                }

                float root = Mathf.Sqrt(discriminant);
                // Atan2 keeps the sign of dx, so targets on the left get angles past PI / 2.
                result.Add(new BalisticSolution(Mathf.Atan2(v2 - root, g * dx), v));
                if (root > 0f)
                {
                    result.Add(new BalisticSolution(Mathf.Atan2(v2 + root, g * dx), v));
                }
            }

            return result;
        }
    }
}
