// Stand-in for the Unity engine: Camera (data and the screen/viewport/world mapping) and GeometryUtility.CalculateFrustumPlanes.
using System.Linq;

namespace UnityEngine
{
    // Looks down its transform's forward (+z); screen x/y follow its right/up, screen z is the distance along forward.
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main { get { return Engine.FindLive(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static int allCamerasCount { get { return Engine.FindLive(typeof(Camera), false).Count(); } }

        // Half width and half height of the view at distance z along forward.
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var half = HalfSize(p.z);
            var local = new Vector3((p.x * 2f - 1f) * half.x, (p.y * 2f - 1f) * half.y, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var half = HalfSize(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));
        }

        // Starts on the near plane; parallel to forward for an orthographic camera, away from the eye otherwise.
        public Ray ScreenPointToRay(Vector3 p)
        {
            var origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public static class GeometryUtility
    {
        // Unity's order: left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var t = camera.transform;
            Vector3 pos = t.position, r = t.right, u = t.up, f = t.forward;
            var planes = new Plane[6];
            if (camera.orthographic)
            {
                float hh = camera.orthographicSize, hw = hh * camera.aspect;
                planes[0] = new Plane(r, pos - r * hw);
                planes[1] = new Plane(-r, pos + r * hw);
                planes[2] = new Plane(u, pos - u * hh);
                planes[3] = new Plane(-u, pos + u * hh);
            }
            else
            {
                float tv = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), th = tv * camera.aspect;
                planes[0] = new Plane(r + f * th, pos);
                planes[1] = new Plane(-r + f * th, pos);
                planes[2] = new Plane(u + f * tv, pos);
                planes[3] = new Plane(-u + f * tv, pos);
            }
            planes[4] = new Plane(f, pos + f * camera.nearClipPlane);
            planes[5] = new Plane(-f, pos + f * camera.farClipPlane);
            return planes;
        }
    }
}
