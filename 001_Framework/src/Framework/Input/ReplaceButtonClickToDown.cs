using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Framework.Input
{
	/// <summary>
	/// On mobile devices, nobody likes tap-listeners, they so 2000-*.
	/// This component replaces button's callbacks from "click-based" to "pointer-down-based".
	/// The button MUST have image component (because this monobehavior inherits IPointerDownHandler)
	/// </summary>
	[RequireComponent(typeof(Button))]
	[DisallowMultipleComponent]
	public class ReplaceButtonClickToDown : MonoBehaviour, IPointerDownHandler
	{
		private List<Callback> _callbacks;

		/// <summary>
		/// Only persistent listeners set in the Inspector are copied. Listeners added by code are
		/// dropped by RemoveAllListeners and are never replayed.
		/// </summary>
		private void Start()
		{
			var button = GetComponent<Button>();
			var count = button.onClick.GetPersistentEventCount();
			if (count > 0)
			{
				_callbacks = new List<Callback>(count);
				for (int i = 0; i < count; i++)
				{
					var target = button.onClick.GetPersistentTarget(i);
					var methodName = button.onClick.GetPersistentMethodName(i);
					_callbacks.Add(new Callback(target, methodName));
					// RemoveAllListeners does not remove persistent listeners, so they are
					// switched off here to stop them firing on click as well.
					button.onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
				}
				// remove them because we will "fake" call them from PointerDown instead
				button.onClick.RemoveAllListeners();
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// As with a click, a press on a button that is not interactable runs nothing.
			if (_callbacks != null && GetComponent<Button>().IsInteractable())
			{
				foreach (var callback in _callbacks)
				{
					if (callback.target != null)
					{
						// The method is looked up by name and called with no arguments. Only
						// parameterless methods on the target are invoked, and an argument set in
						// the Inspector is not passed: a method taking one is not found and skipped.
						var method = callback.target.GetType().GetMethod(callback.method, System.Type.EmptyTypes);
						if (method != null)
						{
							method.Invoke(callback.target, null);
						}
					}
				}
			}
		}

		private class Callback
		{
			public Object target;
			public string method;

			public Callback(Object target, string method)
			{
				this.target = target;
				this.method = method;
			}
		}
	}
}
