/*
 * Event object holding a type string, an optional payload and its dispatcher, with a static stack
 * shared by every FEvent for reuse. FromPool pops and refills one, or constructs a new one. ToPool
 * clears only the payload before pushing, so the dispatcher stays set until it is assigned again.
 */
using System.Collections.Generic;

namespace Framework.Events
{
    public class FEvent
	{
		protected static Stack<FEvent> _pool = new Stack<FEvent> ();

		protected string _type;
		protected object _data;
		protected FEventDispatcher _dispatcher;
		
		public FEvent (string type = "", object data = null)
		{
			// Only the constructor replaces an empty type with the runtime class name; Reset and
			// FromPool keep an empty type as given.
			if (type == string.Empty) {
				_type = GetType().Name;
			} else {
				_type = type;
			}		
			_data = data;
		}

		public string Type {
			get {
				return _type;
			}
			internal set {
				_type = value;
			}
		}
		
		public object Data {
			get {
				return _data;
			}
			internal set {
				_data = value;
			}
		}
		
		public FEventDispatcher Dispatcher {
			get {
				return _dispatcher;
			}
			internal set {
				_dispatcher = value;
			}
		}

		public FEvent Reset(string type, object data = null)
		{
			_type = type;
			_data = data;
			return this;
		}

		internal static FEvent FromPool(string type, object data = null)
		{
			if (_pool.Count > 0) {
				return _pool.Pop().Reset(type, data);
			} else {
				return new FEvent(type, data);
			}
		}

		internal static void ToPool(FEvent e)
		{
			e._data = null;
			_pool.Push(e);
		}
    }
}
