/*
 * Computes an axis-aligned box enclosing the enabled renderers of a GameObject and its active
 * children, searched recursively. GetBoundsInternal starts from the object's own renderer and
 * folds each child's box in through MergeBounds, returning null when it finds no renderer.
 * GetBounds keeps the box in world space or shifts it relative to the object.
 */
using System.Linq;
using UnityEngine;

namespace Framework.Utils {
    public class GoUtils {

        public static Bounds GetBounds(GameObject go, bool worldBounds = false) {
            Bounds? bounds = GetBoundsInternal(go);

            // With no enabled renderer, the result is a zero-size box at the object's position.
            Bounds returnBounds = bounds ?? new Bounds(go.transform.position, Vector3.zero);
            // The local result is only offset by the position, not rotated or scaled: world center
            // (5,2,0) with position (4,2,0) gives center (1,0,0).
            if (!worldBounds)
                returnBounds.center -= go.transform.position;

            return returnBounds;   
        }

        private static Bounds? GetBoundsInternal(GameObject go) {
            //获取自己的 bounds
            Bounds? bounds = GetRendererBounds(go);

            //遍历子物体获取bounds，进行合并
            foreach (Transform child in go.transform) {
                // Skips an inactive child along with its whole subtree; the root's own active
                // state is not checked.
                if (!child.gameObject.activeSelf) continue;
                Renderer r = child.GetComponent<Renderer>();
                if (r && r.enabled) {
                    if (bounds != null)
                        MergeBounds(ref bounds, r.bounds);
                    else
                        bounds = r.bounds;
                }

                if (bounds == null)
                    bounds = GetBoundsInternal(child.gameObject);
                else {
                    Bounds? b = GetBoundsInternal(child.gameObject);
                    if (b != null)
                        MergeBounds(ref bounds, (Bounds)b);
                }
            }
            // Null means nothing in this subtree had an enabled renderer.
            return bounds;
        }

        private static Bounds? GetRendererBounds(GameObject go) {
            Renderer render = go.GetComponent<Renderer>();
            if (render != null && render.enabled) {
                return render.bounds;
            }
            return null;
        }

        //完全包围住两个的bounds
        private static void MergeBounds(ref Bounds? b1, Bounds b2) {
            float minX, minY, maxX, maxY;
            // Only x and y are compared; the Vector2 corners become Vector3 with z 0, so a merged
            // box has zero depth at z 0.
            minX = Mathf.Min(b1.Value.min.x, b2.min.x);
            minY = Mathf.Min(b1.Value.min.y, b2.min.y);

            maxX = Mathf.Max(b1.Value.max.x, b2.max.x);
            maxY = Mathf.Max(b1.Value.max.y, b2.max.y);
            Bounds merged = b1.Value;
            merged.SetMinMax(new Vector2(minX, minY), new Vector2(maxX, maxY));
            b1 = merged;
        }
    }
}
