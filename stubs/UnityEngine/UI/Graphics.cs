// Stand-in for Unity UI's graphics: Graphic (a dirty mark rebuilds its mesh at once into a VertexHelper that keeps the vertices), MaskableGraphic, Image, RawImage, Text.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> _vertices = new List<UIVertex>();
        readonly List<int> _indices = new List<int>();

        public int currentVertCount { get { return _vertices.Count; } }
        public int currentIndexCount { get { return _indices.Count; } }

        public void Clear() { _vertices.Clear(); _indices.Clear(); }
        public void AddVert(UIVertex v) { _vertices.Add(v); }
        public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = _vertices[i]; }
    }

    public abstract class Graphic : MonoBehaviour
    {
        Color _color = Color.white;
        bool _raycastTarget = true;
        [NonSerialized] bool _vertsDirty, _materialDirty;
        readonly VertexHelper _vertexHelper = new VertexHelper();

        public virtual Color color { get { return _color; } set { if (_color.Equals(value)) return; _color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return _raycastTarget; } set { _raycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>
        /// Always null in this stub, whereas Unity returns the material the graphic renders with.
        /// </summary>
        public virtual Material materialForRendering { get { return null; } }
        // Stand-in only: the vertices and triangles of the last OnPopulateMesh, for tests to read.
        public VertexHelper vertexHelper { get { return _vertexHelper; } }

        internal override void OnAttached() { gameObject.MakeRectTransform(); }

        protected virtual void OnEnable() { SetAllDirty(); }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Does nothing here, whereas Unity marks the layout of the graphic's RectTransform for
        /// rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() {}

        // Unity rebuilds a dirty graphic before the canvas renders; here the rebuild is at once (errors logged, as there).
        public virtual void SetVerticesDirty()
        {
            _vertsDirty = true;
            try { Rebuild(CanvasUpdate.PreRender); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        public virtual void SetMaterialDirty()
        {
            _materialDirty = true;
            Rebuild(CanvasUpdate.PreRender);
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (_vertsDirty) { _vertsDirty = false; UpdateGeometry(); }
            if (_materialDirty) { _materialDirty = false; UpdateMaterial(); }
        }

        public virtual void LayoutComplete() {}
        public virtual void GraphicUpdateComplete() {}
        protected virtual void UpdateGeometry() { OnPopulateMesh(_vertexHelper); }
        protected virtual void UpdateMaterial() {}
        /// <summary>
        /// Only clears the helper, so graphics such as Image and RawImage end up with no vertices.
        /// Unity's Graphic fills its rect with one colored quad instead.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
        /// <summary>
        /// Neither cross-fade method has a body here, so nothing changes over the duration. In
        /// Unity these tween the CanvasRenderer's color or alpha.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {}
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) {}
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {}
    }

    public abstract class MaskableGraphic : Graphic {}

    public class Image : MaskableGraphic
    {
        Sprite _sprite;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; SetAllDirty(); } }

        // The sprite's pixel size (a sprite at the canvas's 100 pixels per unit), anchors collapsed as Unity does.
        public void SetNativeSize()
        {
            if (_sprite == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = _sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture _texture;

        public Texture texture { get { return _texture; } set { _texture = value; SetMaterialDirty(); } }
    }

    public class Text : MaskableGraphic
    {
        string _text = "";

        public virtual string text { get { return _text; } set { _text = value ?? ""; SetVerticesDirty(); } }

        internal override string ShowText() { return UIHost.Quote(_text); }
    }
}
