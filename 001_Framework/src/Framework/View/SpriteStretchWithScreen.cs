/*
 * Grows a sprite by a fraction of how far the camera's visible area exceeds the design size. The
 * size is recomputed on each screenResized event in play mode.
 */
using UnityEngine;

namespace Framework.View
{
	[RequireComponent(typeof(SpriteRenderer)), ExecuteInEditMode]
	public class SpriteStretchWithScreen : MonoBehaviour 
	{
		SpriteRenderer _sprite;

		[Space]
		public float defaultWidth = 2;
		public float defaultHeight = 2;
		public float xAxisStretch;
		public float yAxisStretch;

		void Awake()
		{
			_sprite = GetComponent<SpriteRenderer>();
		}

		void OnEnable()
		{
			if (Application.isPlaying)
			{
				CameraEx.Get.camera.GetComponent<ScreenResizeDetector>().screenResized.AddListener(Stretch);
			}
		}

		void OnDisable()
		{
			if (Application.isPlaying)
			{
				if(CameraEx.Get)
					CameraEx.Get.camera.GetComponent<ScreenResizeDetector>().screenResized.RemoveListener(Stretch);
			}
		}

		void Stretch()
		{
			if (CameraEx.Get == null) return;

			CameraEx camera = CameraEx.Get;

			// Design size is in pixels and is divided by pixelsPerUnit: 1280 / 100 = 12.8. A
			// screen 14.8 wide gives a delta of 2, and xAxisStretch 0.5 with defaultWidth 2 yields
			// a width of 3.
			float screenWidthDelta = camera.ScreenWidth - camera.designSize.x/camera.pixelsPerUnit;
			float screenHeightDelta = camera.ScreenHeight - camera.designSize.y/camera.pixelsPerUnit;

			_sprite.SetWidthHeight(defaultWidth + screenWidthDelta * xAxisStretch, defaultHeight + screenHeightDelta * yAxisStretch);
		}
	}
}
