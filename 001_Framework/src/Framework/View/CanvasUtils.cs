using UnityEngine;

namespace Framework.View
{
	public class CanvasUtils 
	{
		/// <summary>
		/// Overlay canvases and camera canvases without a camera lie in screen space, so the input
		/// is returned unchanged as a Vector3. Otherwise it is projected onto the canvas plane.
		/// </summary>
		public static Vector3 CanvasPositionToWorld(Canvas canvas, Camera camera, Vector2 position) 
		{

			Vector3 v = position;
			if (!(canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))) 
			{
				RectTransform canvasRect = canvas.transform as RectTransform;
				
				Ray ray = RectTransformUtility.ScreenPointToRay(camera, position);
				Plane plane = new Plane(canvasRect.rotation * Vector3.back, canvasRect.position);
				float d;
				
				// If the ray is parallel to the canvas plane, the raw position is returned.
				if (plane.Raycast(ray, out d))
				{
					v = ray.GetPoint(d);
				}
			}

			return v;
		}

		/// <summary>
		/// The result is relative to the canvas pivot. With a 1000-wide canvas and pivot 0.5,
		/// viewport x 0.75 gives 250.
		/// </summary>
		public static Vector2 WorldToCanvasPosition(Canvas canvas, Camera camera, Vector3 position)
		{
			RectTransform canvasRect = canvas.transform as RectTransform;

			Vector2 pos = camera.WorldToViewportPoint(position);

			pos.x *= canvasRect.sizeDelta.x;
			pos.y *= canvasRect.sizeDelta.y;

			pos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
			pos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

			return pos;
		}
	}
}
