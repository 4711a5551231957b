// Stand-in for the Unity engine: Mesh, Material, Shader, Texture, Texture2D (PNG/JPG decoded with SixLabors.ImageSharp), RenderTexture and Sprite, holding what is set.
using System.Collections.Generic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } }
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get; set; }

        public void MarkDynamic() {}
        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0];
            bounds = default(Bounds);
        }

        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> inNormals) { _normals = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }
        /// <summary>
        /// UV channels other than 0 are silently dropped, while Unity keeps each channel it is
        /// given.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }

        /// <summary>
        /// submesh is ignored: the list replaces every triangle of the mesh, whereas Unity sets
        /// only that submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            _triangles = triangles.ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class Shader : Object
    {
        Shader() {}

        // Every shader name is found: there is no rendering to do with it.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; }
        public Shader shader { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int _width, _height;
        public int width { get { return _width; } }
        public int height { get { return _height; } }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        // Pixels are kept only once set or read, so large blank placeholders cost nothing. Row 0 is the bottom row.
        Color32[] Pixels { get { return _pixels ?? (_pixels = new Color32[_width * _height]); } }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < _width * _height) throw new System.ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than array size.");
            System.Array.Copy(colors, Pixels, _width * _height);
        }

        /// <summary>
        /// The body is empty because pixels are kept only in memory here; Unity's Apply uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() {}

        // Replaces size and pixels with the decoded PNG or JPG; on bad data, false and an 8x8 texture, as Unity's.
        public bool LoadImage(byte[] data)
        {
            try
            {
                IImageFormat imageFormat;
                using (var image = Image.Load<Rgba32>(data, out imageFormat))
                {
                    int w = image.Width, h = image.Height;
                    var rgba = new Rgba32[w * h];
                    image.CopyPixelDataTo(rgba);
                    _width = w;
                    _height = h;
                    _pixels = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            var p = rgba[y * w + x];
                            _pixels[(h - 1 - y) * w + x] = new Color32(p.R, p.G, p.B, p.A);
                        }
                    format = imageFormat.Name == "JPEG" ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                    return true;
                }
            }
            catch (ImageFormatException)
            {
                _width = _height = 8;
                _pixels = null;
                return false;
            }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() {}

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }

        // Local box in world units around the pivot.
        public Bounds bounds
        {
            get
            {
                var size = rect.size / pixelsPerUnit;
                return new Bounds((Vector3)(size * 0.5f - pivot / pixelsPerUnit), size);
            }
        }

        // pivot is normalized (0..1 of the rect), as Unity's; a blank placeholder is Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, pivot = Vector2.Scale(pivot, rect.size) };
        }
    }
}
