/*
 * Eases CameraEx.Zoom each tick so the targets of the sibling CameraFollow fit inside the unzoomed
 * half screen minus a margin, following CameraFollow's updateMethod. It finds the largest world x
 * and y distance of any live target from the camera. It computes the zoom that would put that
 * distance at the margin and clamps it between the limits. Separate rates are used for zooming in
 * and zooming out.
 */
using UnityEngine;

namespace Framework.View
{
	[RequireComponent(typeof(CameraEx))]
	[RequireComponent(typeof(CameraFollow))]
	public class CameraZoomToFitTargets : MonoBehaviour
	{
		public float offsetFromBoundPercent = 0.1f;
		public float maxZoom = 1.0f;
		public float minZoom = 1.0f;
		public float zoomInSmoothness = 0.05f;
		public float zoomOutSmoothness = 0.05f;

		private CameraEx _cameraEx;
		private CameraFollow _cameraFollow;
		
		private void Awake()
		{
			_cameraEx = GetComponent<CameraEx>();
			_cameraFollow = GetComponent<CameraFollow>();
		}

		private void InternalUpdate(float dt)
		{
			if(_cameraFollow._targets.Count > 0)
			{
				Vector3 camPos = transform.position;
				float maxDistanceX = -1;
				float maxDistanceY = -1;
				foreach(CameraTarget target in _cameraFollow._targets)
				{
					if(target.target == null) continue;
					Vector3 targetPos = target.target.position;
					Vector3 pos = targetPos - camPos;
					// Distances are measured along world x and y, whatever the CameraEx axis.
					float d = Mathf.Abs(Vector3.Dot(pos, Vector3.right));
					float d2 = Mathf.Abs(Vector3.Dot(pos, Vector3.up));
					if(d > maxDistanceX)
					{
						maxDistanceX = d;
					}
					if(d2 > maxDistanceY)
					{
						maxDistanceY = d2;
					}
				}
				float offsetFactor = 1.0f - offsetFromBoundPercent;
				// For example, half width 6.4 with a 0.1 margin gives 5.76, and a farthest target
				// at 3 gives hX 1.92. The zoomed half width 6.4 / 1.92 = 3.33 then puts the target
				// at 90% of it.
				float hX = _cameraEx.HalfScreenWidth * offsetFactor / maxDistanceX;
				float hY = _cameraEx.HalfScreenHeight * offsetFactor / maxDistanceY;
				// Clamped to maxZoom and then raised to minZoom, so minZoom wins if the limits
				// cross; the default 1 and 1 keep the zoom fixed.
				float targetZoom = Mathf.Max(Mathf.Min(Mathf.Min(hX, hY), maxZoom), minZoom);
				
				// Each tick closes a fixed fraction of the gap, independent of dt, and each
				// assignment goes through the Zoom setter, which resizes or refits the camera.
				if(targetZoom > _cameraEx.Zoom)
				{
					_cameraEx.Zoom += (targetZoom - _cameraEx.Zoom) * this.zoomInSmoothness;
				}
				else
				{
					_cameraEx.Zoom += (targetZoom - _cameraEx.Zoom) * this.zoomOutSmoothness;
				}
			}
		}
		
		private void FixedUpdate()
		{
			if(_cameraFollow.updateMethod == UpdateMethod.FixedUpdate)
			{
				InternalUpdate(Time.fixedDeltaTime);
			}
		}
		private void LateUpdate()
		{
			if(_cameraFollow.updateMethod == UpdateMethod.LateUpdate)
			{
				InternalUpdate(Time.deltaTime);
			}
		}
	}
}
