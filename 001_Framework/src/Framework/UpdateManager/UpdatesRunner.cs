using System.Collections.Generic;
using UnityEngine;

namespace Framework.UpdateManager
{
	/// <summary>
	/// Calls the registered updateables' Pre hook from its own FixedUpdate, which runs before every
	/// other script's; PostUpdatesRunner on the same object does the Post hooks last. Created on
	/// the first registration and kept across scene loads.
	/// </summary>
	[DefaultExecutionOrder(-32000)]
	public class UpdatesRunner : MonoBehaviour
	{
		private static UpdatesRunner _instance;
		// Each list is kept sorted by its priority; equal priorities keep registration order.
		private static readonly List<UpdateableMonoBeahaviour> _preOrder = new List<UpdateableMonoBeahaviour>();
		private static readonly List<UpdateableMonoBeahaviour> _postOrder = new List<UpdateableMonoBeahaviour>();

		internal static void Register(UpdateableMonoBeahaviour item)
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("UpdatesRunner");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<UpdatesRunner>();
				go.AddComponent<PostUpdatesRunner>();
			}

			Insert(_preOrder, item, item._prePriority, true);
			Insert(_postOrder, item, item._postPriority, false);
		}

		internal static void Unregister(UpdateableMonoBeahaviour item)
		{
			_preOrder.Remove(item);
			_postOrder.Remove(item);
		}

		private static void Insert(List<UpdateableMonoBeahaviour> list, UpdateableMonoBeahaviour item, int priority, bool pre)
		{
			int index = list.Count;
			while (index > 0 && (pre ? list[index - 1]._prePriority : list[index - 1]._postPriority) > priority)
			{
				--index;
			}
			list.Insert(index, item);
		}

		// Hooks may enable or disable updateables, so each pass walks a copy and skips the ones
		// that left meanwhile.
		internal static void RunPostFixedUpdate()
		{
			foreach (var item in _postOrder.ToArray())
			{
				if (item && item.isActiveAndEnabled) item.PostFixedUpdate();
			}
		}

		internal static void RunPostLateUpdate()
		{
			foreach (var item in _postOrder.ToArray())
			{
				if (item && item.isActiveAndEnabled) item.PostLateUpdate();
			}
		}

		private void FixedUpdate()
		{
			foreach (var item in _preOrder.ToArray())
			{
				if (item && item.isActiveAndEnabled) item.PreFixedUpdate();
			}
		}
	}

	/// <summary>
	/// Runs the Post hooks after every other script's FixedUpdate and LateUpdate.
	/// </summary>
	[DefaultExecutionOrder(32000)]
	public class PostUpdatesRunner : MonoBehaviour
	{
		private void FixedUpdate()
		{
			UpdatesRunner.RunPostFixedUpdate();
		}

		private void LateUpdate()
		{
			UpdatesRunner.RunPostLateUpdate();
		}
	}
}
