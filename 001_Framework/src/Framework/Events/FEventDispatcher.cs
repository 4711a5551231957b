using System;
using System.Collections.Generic;

namespace Framework.Events
{
	/// <summary>
	/// Keeps listeners per event name and calls them in the order they were added. Listeners may
	/// dispatch, add or remove listeners from inside a handler: each dispatch works on a copy of the
	/// list taken when it starts.
	/// </summary>
	public class FEventDispatcher
	{
		private class Listener
		{
			public Delegate original;
			public Action<FEvent> invoke;
		}

		private readonly Dictionary<string, List<Listener>> _listeners = new Dictionary<string, List<Listener>> ();

		public void AddListener<T> (string type, Action<T> listener) where T : FEvent
		{
			List<Listener> list;
			if (!_listeners.TryGetValue(type, out list)) {
				list = new List<Listener> ();
				_listeners[type] = list;
			}
			list.Add(new Listener { original = listener, invoke = e => listener((T)e) });
		}

		/// <summary>
		/// Removes the first registration equal to listener; a listener that is not registered is
		/// ignored.
		/// </summary>
		public void RemoveListener<T> (string type, Action<T> listener) where T : FEvent
		{
			List<Listener> list;
			if (_listeners.TryGetValue(type, out list)) {
				int index = list.FindIndex(l => l.original.Equals(listener));
				if (index != -1) {
					list.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Sends a pooled event with the data to every listener of type, then returns the event to
		/// the pool, so handlers must not keep it.
		/// </summary>
		public void DispatchWith (string type, object data = null)
		{
			List<Listener> list;
			if (!_listeners.TryGetValue(type, out list) || list.Count == 0) {
				return;
			}

			Listener[] listeners = list.ToArray();
			FEvent e = FEvent.FromPool(type, data);
			e.Dispatcher = this;
			foreach (Listener listener in listeners) {
				listener.invoke(e);
			}
			FEvent.ToPool(e);
		}
	}
}
