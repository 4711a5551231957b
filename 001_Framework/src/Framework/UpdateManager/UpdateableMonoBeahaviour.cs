using UnityEngine;

namespace Framework.UpdateManager
{
	/// <summary>
	/// A behaviour whose Pre hook runs before every other script's FixedUpdate and whose Post hooks
	/// run after every FixedUpdate or LateUpdate, while it is enabled. Among updateables, lower
	/// priority runs first; set the priorities in Awake, before the object registers in OnEnable.
	/// </summary>
	public class UpdateableMonoBeahaviour : MonoBehaviour
	{
		protected internal int _prePriority;
		protected internal int _postPriority;

		protected virtual void OnEnable()
		{
			UpdatesRunner.Register(this);
		}

		protected virtual void OnDisable()
		{
			UpdatesRunner.Unregister(this);
		}

		public virtual void PreFixedUpdate() {}
		public virtual void PostFixedUpdate() {}
		public virtual void PostLateUpdate() {}
	}
}
