// Stand-in for the Unity engine: renderers as data (Renderer, SpriteRenderer, MeshRenderer, MeshFilter, TrailRenderer), ParticleSystem that counts its plays, Gizmos as no-ops.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        // World-space box around what is drawn: a point at the transform unless a subclass knows its shape.
        public Bounds bounds { get { var local = LocalBounds; return local.HasValue ? WorldBounds(transform, local.Value) : new Bounds(transform.position, Vector3.zero); } }
        internal virtual Bounds? LocalBounds { get { return null; } }

        // The axis-aligned box around the eight corners of a local box placed by the transform.
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return result;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds? LocalBounds { get { return sprite == null ? (Bounds?)null : sprite.bounds; } }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter == null || filter.sharedMesh == null ? (Bounds?)null : filter.sharedMesh.bounds;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        /// <summary>
        /// Clear does nothing in this stub, while Unity's Clear removes every point the trail has
        /// laid down so far.
        /// </summary>
        public void Clear() {}
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] int _plays;

        // Stand-in only: how many times Play was called.
        public int PlayCount { get { return _plays; } }
        /// <summary>
        /// Play only increments the counter here, while Unity's Play starts the system emitting
        /// particles.
        /// </summary>
        public void Play() { _plays++; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) {}
    }
}
