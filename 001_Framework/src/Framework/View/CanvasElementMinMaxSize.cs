/*
 * Clamps a UI element's on-screen physical size by changing its localScale rather than its
 * sizeDelta. Limits are pixels at referenceDpi, and the current size is canvas pixels at the
 * screen dpi; both are converted to one dpi-based unit and compared. Resize runs when the
 * ScreenResizeDetector on the main camera fires: OnEnable subscribes and OnDisable unsubscribes.
 */
using UnityEngine;

namespace Framework.View
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(RectTransform))]
	public class CanvasElementMinMaxSize : MonoBehaviour 
	{
		public enum ScaleMode 
		{
			PixelSize,
			PhysicalSize,
		}

		public float referenceDpi = 76;
		public ScaleMode scaleMode = ScaleMode.PhysicalSize;
		/// <summary>
		/// A value of -1 disables that limit.
		/// </summary>
		public float minWidth = -1; // dp
		public float minHeight = -1; // dp
		public float maxWidth = -1; // dp
		public float maxHeight = -1; // dp
		public bool proportionalScale = false;
		public RectTransform.Axis mainAxis;

		RectTransform _tr;
		Canvas _canvas;

		void OnEnable () 
		{
			_tr = GetComponent<RectTransform>();
			_canvas = GetComponentInParent<Canvas>();

			SubscribeToResizeEvent();
		}

		void SubscribeToResizeEvent()
		{
			// Подписываемся на ивент о смене размера экрана
			if (Camera.main)
			{
				ScreenResizeDetector detector = Camera.main.GetComponent<ScreenResizeDetector>();
				if (detector)
				{
					detector.screenResized.AddListener(Resize);
				}
			}
		}

		void UnsubscribeToResizeEvent()
		{
			// Отписываемся на ивент
			if (Camera.main)
			{
				ScreenResizeDetector detector = Camera.main.GetComponent<ScreenResizeDetector>();
				if (detector)
				{
					detector.screenResized.RemoveListener(Resize);
				}
			}
		}

		void OnDisable()
		{
			UnsubscribeToResizeEvent();
		}

		float PixelsToDpRef (float pixels) 
		{
			return pixels / referenceDpi;
		}

		float DpToPixelsRef (float dp)
		{
			return dp * referenceDpi;
		}

		float PixelsToDpScreen (float pixels) 
		{
			return pixels / Screen.dpi * _canvas.scaleFactor;
		}

		float DpToPixelsScreen (float dp) 
		{
			return dp * Screen.dpi / _canvas.scaleFactor;
		}

		public void Resize () 
		{
			float heightDp = PixelsToDpScreen(_tr.sizeDelta.y);
			float widthDp = PixelsToDpScreen(_tr.sizeDelta.x);

			bool bChangeX = false;
			bool bChangeY = false;

			// Max limits are applied before min limits, so when a min exceeds a max on the same
			// axis, the min wins.
			if (maxWidth != -1 && widthDp > PixelsToDpRef(maxWidth)) 
			{
				widthDp = PixelsToDpRef(maxWidth);
				bChangeX = true;
			} 
			if (maxHeight != -1 && heightDp > PixelsToDpRef(maxHeight)) 
			{
				heightDp = PixelsToDpRef(maxHeight);
				bChangeY = true;
			}
			if (minWidth != -1 && widthDp < PixelsToDpRef(minWidth)) 
			{
				widthDp = PixelsToDpRef(minWidth);
				bChangeX = true;
			} 
			if (minHeight != -1 && heightDp < PixelsToDpRef(minHeight)) 
			{
				heightDp = PixelsToDpRef(minHeight);
				bChangeY = true;
			}

			if (bChangeY || bChangeX)
			{
				// Example: referenceDpi 76 and maxWidth 152 give a limit of 2. With Screen.dpi
				// 152, scaleFactor 1 and width 400, widthDp 2.63 is clamped to 2, giving 304
				// pixels and a localScale.x of 0.76.
				float newWidth = bChangeX == true ? DpToPixelsScreen(widthDp) : _tr.sizeDelta.x;
				float newHeight = bChangeY == true ? DpToPixelsScreen(heightDp) : _tr.sizeDelta.y;

				SetScale(newWidth, newHeight);
			}
			else
			{
				// When no limit is hit, scale resets to 1 and undoes any earlier clamp, because
				// sizes are always read from the unscaled sizeDelta.
				_tr.localScale = Vector3.one;
			}
		}

		void SetScale(float newWidthPixels, float newHeightPixels)
		{
			// The other axis is derived from mainAxis to keep the sizeDelta aspect ratio, so both
			// scale factors end up equal.
			if (proportionalScale)
			{
				if (mainAxis == RectTransform.Axis.Horizontal)
				{
					newHeightPixels = (newWidthPixels * _tr.sizeDelta.y) / _tr.sizeDelta.x;
				}
				else
				{
					newWidthPixels = (newHeightPixels * _tr.sizeDelta.x) / _tr.sizeDelta.y;
				}
			}
			_tr.localScale = new Vector3(newWidthPixels/_tr.sizeDelta.x, newHeightPixels/_tr.sizeDelta.y, 1);
		}
	}
}
