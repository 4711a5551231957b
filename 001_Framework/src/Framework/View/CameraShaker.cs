/*
 * Shakes the camera by adding a random offset in the CameraEx plane every fixed step. The
 * amplitude falls linearly from the given power to zero over the given time. One instance is kept.
 * Shake starts or restarts a shake, ShakeFromPoint scales the power by distance from a point, and
 * Stop ends it. Stop can restore the position saved when the shake began.
 */
using Framework.UpdateManager;
using UnityEngine;

namespace Framework.View
{
	[RequireComponent(typeof(CameraEx))]
	public class CameraShaker : UpdateableMonoBeahaviour
	{
		private CameraEx _camera;
		private Vector3 _offset;
		
		private float _power;
		private float _timeLeft;
		private float _duration;

		[Tooltip("Restore saved, in Shake method, camera position when shaking is finished")]
		public bool restorePositionWhenFinished = false;
		private Vector3 _savedCameraPosition;
		
		private bool _active;
		private static CameraShaker _instance = null;
		public static CameraShaker Get
		{
			get
			{
				return _instance;
			}
		}
		
		protected void Awake()
		{

			// A later duplicate destroys its whole GameObject, including the camera on it.
			if(_instance != null && _instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
			_instance = this;
			_postPriority = 100;
			_prePriority = -100;

			_camera = GetComponent<CameraEx>();
		}

		public void Shake(float power, float time)
		{
			if(_active)
			{
				// Stopping first restores the earlier saved position (when enabled) before a new
				// one is saved, so a restart does not save an already shaken position.
				Stop();
			}
			_active = true;
			_savedCameraPosition = transform.position;
			this._power = power;
			this._timeLeft = _duration = time;
		}
		
		public void ShakeFromPoint(Vector3 point, float radius, float maxPower, float time)
		{

			Vector2 pos = new Vector2(this._camera.PositionHorizontal, this._camera.PositionVertical);
			Vector2 pos2 = new Vector2();
			if(this._camera.axis == CameraAxis.YZ)
			{
				pos.x = transform.position.y;
				pos2.x = point.y;
			}
			else
			{
				pos.x = transform.position.x;
				pos2.x = point.x;
			}
			if(this._camera.axis == CameraAxis.XY)
			{
				pos.y = transform.position.y;
				pos2.y = point.y;
			}
			else
			{
				pos.y = transform.position.z;
				pos2.y = point.z;
			}
			pos -= pos2;
			float m = pos.magnitude;
			// Linear falloff: radius 10, maxPower 2 and distance 4 give (10 - 4) / 10 * 2 = 1.2.
			// At or beyond the radius, nothing shakes.
			if(m < radius)
			{
				m = (radius - m) / radius * maxPower;
				Shake(m, time);
			}
		}
		
		public void Stop()
		{
			if(_active)
			{
				_active = false;
				if(this.restorePositionWhenFinished)
				{
					transform.position = _savedCameraPosition;
				}
			}
		}
		
		public override void PostFixedUpdate()
		{
			if(!_active) return;
			if(_timeLeft > 0)
			{
				float randomAngle = UnityEngine.Random.value * Mathf.PI * 2;
				// Remaining time over duration scales the power, so 0.5 of 1 second at power 2
				// gives amplitude 1. A duration of 0 never reaches here, because timeLeft is
				// already 0.
				float amplitude = _timeLeft / _duration * _power;
				float x = Mathf.Cos(randomAngle) * amplitude;
				float y = Mathf.Sin(randomAngle) * amplitude;
				_offset.Set(0, 0, 0);
				if(this._camera.axis == CameraAxis.YZ)
				{
					_offset.y = x;
				}
				else
				{
					_offset.x = x;
				}
				if(this._camera.axis == CameraAxis.XY)
				{
					_offset.y = y;
				}
				else
				{
					_offset.z = y;
				}
				_timeLeft -= Time.fixedDeltaTime;
				// Offsets accumulate on the transform rather than being undone each step;
				// restorePositionWhenFinished returns to the saved position at the end.
				transform.position += _offset;
			}
			else
			{
				Stop();
			}
		}
	}
}
