/*
 * Measures a tile object for TileScroller: a Sprite from its rect, pixels per unit and pivot, and
 * a GameObject from the union of the enabled renderers on it and its active descendants. Both
 * results use size for the tile's extent and center for the vector from its lower-left corner to
 * its origin, which is what TileScroller's placement and wrapping read. Any other object gets zero
 * bounds.
 */
using UnityEngine;

namespace Framework.Graphics {
    public class TileScrollerUtils {
        public static Bounds GetObjectBounds(Object obj) {
            if (obj is Sprite) {
                return GetSpriteBounds(obj as Sprite);
            } else if (obj is GameObject) {
                return GetBounds(obj as GameObject);
            }
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        public static Bounds GetSpriteBounds(Sprite sprite) {
            // Example: a 64 by 32 pixel rect at 32 pixels per unit with pivot (32, 16) gives size
            // (2, 1) and center (1, 0.5).
            float w = sprite.rect.width / sprite.pixelsPerUnit;
            float h = sprite.rect.height / sprite.pixelsPerUnit;
            return new Bounds(sprite.pivot / sprite.pixelsPerUnit, new Vector2(w, h));
        }

        public static Bounds GetBounds(GameObject go) {
            Bounds bounds = GetBoundsInternal(go) ?? new Bounds(Vector3.zero, Vector3.zero);
            // Makes the bounds relative to the object's position, then replaces center with the
            // negated minimum while keeping the size. Example: an object at (5, 0) with renderers
            // spanning (4, -1) to (6, 1) ends with center (1, 1) and size (2, 2).
            bounds.center -= go.transform.position;
            bounds.center = -bounds.min;
            return bounds;
        }

        static Bounds? GetBoundsInternal(GameObject go) {
            Bounds? bounds = GetRenderBounds(go);
            // Only direct children are checked for an active flag, and recursion covers deeper
            // levels; only enabled renderers are counted. Null means none in this subtree.
            foreach (Transform t in go.transform) {
                if (!t.gameObject.activeSelf) {
                    continue;
                }
                Renderer r = t.GetComponent<Renderer>();
                if (r && r.enabled) {
                    if (!bounds.HasValue) {
                        bounds = r.bounds;
                    }
                    else {
                        bounds = MergeBounds(bounds.Value, r.bounds);
                    }
                }
                Bounds? b = GetBoundsInternal(t.gameObject);
                if (!bounds.HasValue) {
                    bounds = b;
                }
                else if (b.HasValue) {
                    bounds = MergeBounds(bounds.Value, b.Value);
                }
            }
            return bounds;
        }

        static Bounds? GetRenderBounds(GameObject go) {
            Renderer r = go.GetComponent<Renderer>();
            if (r != null && r.enabled) {
                return r.bounds;
            }
            return null;
        }

        static Bounds MergeBounds(Bounds b1, Bounds b2) {
            Bounds b0 = b1;
            float minX = Mathf.Min(b1.min.x, b2.min.x);
            float minY = Mathf.Min(b1.min.y, b2.min.y);
            float maxX = Mathf.Max(b1.max.x, b2.max.x);
            float maxY = Mathf.Max(b1.max.y, b2.max.y);
            // The Vector2 arguments convert with z set to 0, so the merged bounds have zero depth.
            b0.SetMinMax(new Vector2(minX, minY), new Vector2(maxX, maxY));
            return b0;
        }
    }
}
