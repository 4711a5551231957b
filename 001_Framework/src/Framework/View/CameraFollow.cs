/*
 * Moves the camera toward the average of its targets within the CameraEx plane, once per
 * update-manager tick. FollowTargets maps each live target onto the plane's two axes, and CalcMove
 * applies that target's offset and influence. It then averages the results and adds the follower's
 * own offsets. The camera moves a fraction smoothness·dt of the remaining distance, clamped to 1.
 * The depth coordinate and any axis with following off keep the camera's current value. Start
 * (when enabled) and UpdateImmediate snap fully instead.
 */
using System;
using System.Collections.Generic;
using Framework.UpdateManager;
using UnityEngine;

namespace Framework.View
{
	[RequireComponent(typeof(CameraEx))]
	public class CameraFollow : UpdateableMonoBeahaviour
	{
		
		public bool centerTargetsOnStart = false;
		public bool followHorizontal = true;
		public bool followVertical = true;
		public float offsetHorizontal = 0.0f;
		public float offsetVertical = 0.0f;
		
		/// <summary>
		/// Internal so CameraZoomToFitTargets can read the list directly; serialized so targets can
		/// be set in the editor.
		/// </summary>
		[SerializeField]
		internal List<CameraTarget> _targets = new List<CameraTarget>();
		
		/// <summary>
		/// Multiplied by dt and clamped to 0..1: 5 at dt 0.02 closes 10% of the gap per tick, and
		/// any value of 50 or more at that dt snaps.
		/// </summary>
		public float smoothness = 1.0f;
		public UpdateMethod updateMethod = UpdateMethod.LateUpdate;

		private Vector3 _camPos = new Vector3();
		/// <summary>
		/// Reused scratch holding one target's two plane coordinates.
		/// </summary>
		private Vector2 _fixedTargetPos = new Vector2();

		public int NumTargets { get { return _targets.Count; } }

		public void ClearTargets()
		{
			_targets.Clear();
		}

		public void AddTarget(Transform target, float offsetHorizontal = 0.0f, float offsetVertical = 0.0f, float influenceHorizontal = 1.0f, float influenceVertical = 1.0f)
		{
			CameraTarget ct = new CameraTarget();
			ct.target = target;
			ct.offsetHorizontal = offsetHorizontal;
			ct.offsetVertical = offsetVertical;
			ct.influenceHor = influenceHorizontal;
			ct.influenceVer = influenceVertical;
			AddTarget(ct);
		}

		public void AddTarget(CameraTarget target)
		{
			_targets.Add(target);
		}

		public CameraTarget GetTarget(int index)
		{
			return _targets[index];
		}

		public void RemoveTarget(int index)
		{
			_targets.RemoveAt(index);
		}

		private void Start()
		{
			if(centerTargetsOnStart)
			{
				// A smoothness of 1 with dt 1 gives fraction 1, so the camera lands on the targets
				// at once.
				FollowTargets(1.0f, 1.0f);
			}
		}

		public void UpdateImmediate()
		{
			FollowTargets(1.0f, 1.0f);
		}

		/// <summary>
		/// targetPos is instance field for performance reasons
		/// </summary>
		private void FollowTargets(float smoothness, float dt)
		{
			if(_targets.Count > 0)
			{
				Vector3 camPos = transform.position;

				// The depth component is overwritten after averaging, so whatever accumulates
				// there has no effect.
				_camPos.Set(0, 0, 0);

				CameraAxis axis = CameraEx.Get.axis;
				if(axis == CameraAxis.XY)
				{
					_camPos.z = camPos.z;
				}
				else if(axis == CameraAxis.XZ)
				{
					_camPos.y = camPos.y;
				}
				else
				{
					_camPos.x = camPos.x;
				}

				int numTargets = 0;
				
				foreach(CameraTarget target in _targets)
				{
					// Missing targets are neither summed nor counted; if every target is missing,
					// the camera stays put.
					if(target.target == null) continue;
					
					numTargets++;

					Vector3 targetPos = target.target.position;
					
					if(axis == CameraAxis.XY)
					{
						_fixedTargetPos.x = targetPos.x;
						_fixedTargetPos.y = targetPos.y;
						CalcMove(target, ref _fixedTargetPos);
						// Converting the Vector2 to a Vector3 sets z to 0, which only touches the
						// discarded depth sum.
						targetPos = _fixedTargetPos;
					}
					else if(axis == CameraAxis.XZ)
					{
						_fixedTargetPos.x = targetPos.x;
						_fixedTargetPos.y = targetPos.z;
						CalcMove(target, ref _fixedTargetPos);
						targetPos.x = _fixedTargetPos.x;
						targetPos.z = _fixedTargetPos.y;
					}
					else
					{
						_fixedTargetPos.x = targetPos.y;
						_fixedTargetPos.y = targetPos.z;
						CalcMove(target, ref _fixedTargetPos);
						targetPos.y = _fixedTargetPos.x;
						targetPos.z = _fixedTargetPos.y;
					}

					// Each target is weighted by its influence before averaging: targets at x 0
					// and x 10 with influence 0.5 on the second average to 2.5.
					_camPos += targetPos;
				}
				if(numTargets > 0)
				{

					_camPos /= numTargets;

					if(axis == CameraAxis.XY)
					{
						_camPos.z = camPos.z;
						_camPos.x = followHorizontal ? _camPos.x + offsetHorizontal : camPos.x;
						_camPos.y = followVertical ? _camPos.y + offsetVertical : camPos.y;
					}
					else if(axis == CameraAxis.XZ)
					{
						_camPos.y = camPos.y;
						_camPos.x = followHorizontal ? _camPos.x + offsetHorizontal : camPos.x;
						_camPos.z = followVertical ? _camPos.z + offsetVertical : camPos.z;
					}
					else
					{
						_camPos.x = camPos.x;
						_camPos.y = followHorizontal ? _camPos.y + offsetHorizontal : camPos.y;
						_camPos.z = followVertical ? _camPos.z + offsetVertical : camPos.z;
					}

					smoothness *= dt;
					smoothness = Mathf.Clamp01(smoothness);
					// Lerps from the current position by the clamped fraction, so a value of 0
					// leaves the camera where it is.
					transform.position = camPos + (_camPos - camPos) * smoothness;
				}
			}
		}

		/// <summary>
		/// Offset is applied before influence, so influence scales both. A disabled axis
		/// contributes 0; FollowTargets then keeps the camera's own position on it.
		/// </summary>
		private void CalcMove(CameraTarget target, ref Vector2 targetPos)
		{
			if(followHorizontal)
			{
				// For example, x 4 with offset 1 and influence 0.5 becomes 2.5.
				targetPos.x += target.offsetHorizontal;
				targetPos.x *= target.influenceHor;
			}
			else
			{
				targetPos.x = 0;
			}
			if(followVertical)
			{
				targetPos.y += target.offsetVertical;
				targetPos.y *= target.influenceVer;
			}
			else
			{
				targetPos.y = 0;
			}
		}

		private void InternalUpdate(float dt)
		{
			FollowTargets(this.smoothness, dt);
		}

		/// <summary>
		/// Runs only in FixedUpdate mode, using the fixed timestep as dt.
		/// </summary>
		public override void PreFixedUpdate()
		{
			if(updateMethod == UpdateMethod.FixedUpdate)
			{
				InternalUpdate(UnityEngine.Time.fixedDeltaTime);
			}
		}

		/// <summary>
		/// Runs only in LateUpdate mode, using the frame delta as dt.
		/// </summary>
		public override void PostLateUpdate()
		{
			if(updateMethod == UpdateMethod.LateUpdate)
			{
				InternalUpdate(UnityEngine.Time.deltaTime);
			}
		}
	}

    /// <summary>
    /// Per-target data read by CameraFollow: plane offsets, added before the influence factors
    /// scale each axis.
    /// </summary>
    [Serializable]
	public class CameraTarget
	{
		public Transform target;
		public float offsetHorizontal = 0.0f;
		public float offsetVertical = 0.0f;
		public float influenceHor = 1.0f;
		public float influenceVer = 1.0f;
	}
}
