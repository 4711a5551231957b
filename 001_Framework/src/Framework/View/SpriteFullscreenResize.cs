/*
 * Sizes a sprite to the camera's zoomed screen area once on Awake. In play mode it resizes again
 * on every screenResized event from the detector on the CameraEx object.
 */
using UnityEngine;

namespace Framework.View
{
	[ExecuteInEditMode]
	public class SpriteFullscreenResize : MonoBehaviour 
	{
		SpriteRenderer _sprite;

		public SpriteResizeType resizeType;

		void Awake()
		{
			_sprite = GetComponent<SpriteRenderer>();
			OnResize();
		}

		void OnEnable()
		{
			if (Application.isPlaying)
			{
				if (CameraEx.Get)
					CameraEx.Get.GetComponent<ScreenResizeDetector>().screenResized.AddListener(OnResize);
			}
		}
	
		void OnDisable()
		{
			if (Application.isPlaying)
			{
				if(CameraEx.Get)
					CameraEx.Get.GetComponent<ScreenResizeDetector>().screenResized.RemoveListener(OnResize);
			}
		}

		public void OnResize()
		{
			if (_sprite)
			{
				if (resizeType == SpriteResizeType.Stretch)
				{
					_sprite.SetWidthHeight(CameraEx.Get.ScreenWidthZoomed, CameraEx.Get.ScreenHeightZoomed);
				}
				else if (resizeType == SpriteResizeType.Proportional)
				{
					// Keeps the sprite's aspect ratio. With 4×2 bounds (aspect 2) and a 10×6
					// screen, width wins and the size is 10×5; on a 6×10 screen, height wins,
					// giving 20×10.
					float originalWidth = _sprite.sprite.bounds.size.x;
					float originalHeight = _sprite.sprite.bounds.size.y;
					float originalAspectRatio = originalWidth/originalHeight;

					if (CameraEx.Get.ScreenWidthZoomed > CameraEx.Get.ScreenHeightZoomed )
					{
						_sprite.SetWidthHeight(CameraEx.Get.ScreenWidthZoomed, CameraEx.Get.ScreenWidthZoomed/originalAspectRatio);
					}
					else
					{
						_sprite.SetWidthHeight(CameraEx.Get.ScreenHeightZoomed * originalAspectRatio, CameraEx.Get.ScreenHeightZoomed);
					}
				}
			}
		}
	}
}
