// Stand-in for Unity's canvas: Canvas (a root screen-space canvas is sized to the screen), CanvasGroup, RectTransformUtility, and UnityEngine.UI.CanvasScaler.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        RenderMode _renderMode;
        float _scaleFactor = 1f;

        public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; Refresh(); } }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get { return _scaleFactor; } set { _scaleFactor = value; Refresh(); } }

        internal override void OnAttached()
        {
            gameObject.MakeRectTransform();
            Refresh();
        }

        // As Unity drives a root screen-space canvas: sizeDelta = screen / scaleFactor; an overlay one (or a camera one
        // without camera) sits at the screen's centre scaled by scaleFactor, so its world units are screen pixels.
        internal void Refresh()
        {
            if (_renderMode == RenderMode.WorldSpace) return;
            if (transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null) return;
            var rt = (RectTransform)transform;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / _scaleFactor;
            if (_renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null) return;
            rt.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one * _scaleFactor;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        ScaleMode _uiScaleMode;
        Vector2 _referenceResolution = new Vector2(800, 600);
        float _matchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return _uiScaleMode; } set { _uiScaleMode = value; Handle(); } }
        public Vector2 referenceResolution { get { return _referenceResolution; } set { _referenceResolution = value; Handle(); } }
        public float matchWidthOrHeight { get { return _matchWidthOrHeight; } set { _matchWidthOrHeight = value; Handle(); } }

        void OnEnable() { Handle(); }

        // Sets the canvas's scaleFactor as Unity's ScaleWithScreenSize does (match blends the width and height ratios
        // in log2 space); the other modes keep 1.
        internal void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            float scale = 1f;
            if (_uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / _referenceResolution.x, h = Screen.height / _referenceResolution.y;
                scale = (float)Math.Pow(2, Mathf.Lerp((float)Math.Log(w, 2), (float)Math.Log(h, 2), _matchWidthOrHeight));
            }
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
        }
    }
}
