/*
 * Keeps the sibling TileScroller's Width and Height equal to the zoomed screen size read from
 * CameraEx.Get. It resizes once in Start when resizeOnStart is set, and again whenever a
 * ScreenResizeDetector on CameraEx.Camera raises screenResized. The listener is added in OnEnable
 * and removed in OnDisable, so a disabled resizer stops following the screen.
 */
using UnityEngine;
using UnityEngine.Events;
using Framework.View;

namespace Framework.Graphics {
    [RequireComponent(typeof(TileScroller))]
    public class TileScrollerResizer : MonoBehaviour {
        public bool matchScreenWidth = true;
        public bool matchScreenHeight = true;
        public bool resizeOnStart = true;

        TileScroller _tileScroller;

        void Awake() {
            _tileScroller = GetComponent<TileScroller>();
        }

        void Start() {
            if (resizeOnStart) {
                Resize();
            }
        }

        void OnEnable() {
            if (CameraEx.Get) {
                var comp = CameraEx.Camera.GetComponent<ScreenResizeDetector>();
                if (comp != null) {
                    comp.screenResized.AddListener(Resize);
                }
            }
        }

        void OnDisable() {
            if (CameraEx.Get) {
                var comp = CameraEx.Camera.GetComponent<ScreenResizeDetector>();
                if (comp != null) {
                    comp.screenResized.RemoveListener(Resize);
                }
            }
        }

        /// <summary>
        /// TileScroller ignores an unchanged size and only flags a changed one, so the rebuild
        /// happens in its next LateUpdate.
        /// </summary>
        public void Resize() {
            if (matchScreenWidth) {
                _tileScroller.Width = CameraEx.Get.ScreenWidthZoomed;
            }
            if (matchScreenHeight) {
                _tileScroller.Height = CameraEx.Get.ScreenHeightZoomed;
            }
        }
    }
}
