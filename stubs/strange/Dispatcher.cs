// Stands in for StrangeIoC: the event dispatcher (strange.extensions.dispatcher.api, .eventdispatcher.api/impl).
using System;
using System.Collections.Generic;
using strange.extensions.dispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.api;

namespace strange.extensions.dispatcher.api
{
	public interface IDispatcher
	{
		void Dispatch(object eventType);
		void Dispatch(object eventType, object data);
	}

	/// <summary>
	/// Something a dispatcher hands every event to before its listeners (a command binder, another
	/// dispatcher). Returning false stops the dispatch.
	/// </summary>
	public interface ITriggerable
	{
		bool Trigger(object key, object data);
	}

	public interface ITriggerProvider
	{
		void AddTriggerable(ITriggerable target);
		void RemoveTriggerable(ITriggerable target);
	}
}

namespace strange.extensions.dispatcher.eventdispatcher.api
{
	public delegate void EventCallback(IEvent payload);
	public delegate void EmptyCallback();

	public interface IEvent
	{
		object type { get; set; }
		object target { get; set; }
		object data { get; set; }
	}

	public interface IEventDispatcher : IDispatcher
	{
		void AddListener(object evt, EventCallback callback);
		void AddListener(object evt, EmptyCallback callback);
		void RemoveListener(object evt, EventCallback callback);
		void RemoveListener(object evt, EmptyCallback callback);
		void UpdateListener(bool toAdd, object evt, EventCallback callback);
		void UpdateListener(bool toAdd, object evt, EmptyCallback callback);
		bool HasListener(object evt, EventCallback callback);
		bool HasListener(object evt, EmptyCallback callback);
	}
}

namespace strange.extensions.dispatcher.eventdispatcher.impl
{
	public class TmEvent : IEvent
	{
		public TmEvent(object type, IEventDispatcher target, object data)
		{
			this.type = type;
			this.target = target;
			this.data = data;
		}

		public object type { get; set; }
		public object target { get; set; }
		public object data { get; set; }
	}

	/// <summary>
	/// Dispatches an event to its triggerables first (the command binder), then to a snapshot of its
	/// listeners; a listener removed during the dispatch is not called.
	/// </summary>
	public class EventDispatcher : IEventDispatcher, ITriggerProvider, ITriggerable
	{
		readonly Dictionary<object, List<Delegate>> _listeners = new Dictionary<object, List<Delegate>>();
		readonly List<ITriggerable> _triggerables = new List<ITriggerable>();

		public void Dispatch(object eventType)
		{
			Dispatch(eventType, null);
		}

		public void Dispatch(object eventType, object data)
		{
			if (eventType == null)
			{
				// A null event type raises ArgumentNullException in this stub, whereas
				// StrangeIoC's EventDispatcher throws its own EventDispatcherException.
				throw new ArgumentNullException("eventType");
			}
			// This stub makes a new TmEvent on every dispatch, whereas StrangeIoC takes its events
			// from a pool and returns them when the dispatch ends.
			IEvent evt = eventType as IEvent ?? data as IEvent ?? new TmEvent(eventType, this, data);
			foreach (ITriggerable triggerable in _triggerables.ToArray())
			{
				if (!triggerable.Trigger(evt.type, evt))
				{
					return;
				}
			}
			List<Delegate> listeners;
			if (!_listeners.TryGetValue(evt.type, out listeners))
			{
				return;
			}
			foreach (Delegate callback in listeners.ToArray())
			{
				if (!listeners.Contains(callback))
				{
					continue;
				}
				if (callback is EventCallback)
				{
					((EventCallback)callback)(evt);
				}
				else
				{
					((EmptyCallback)callback)();
				}
			}
		}

		/// <summary>
		/// Passes on an event from another dispatcher, unless it started here.
		/// </summary>
		public bool Trigger(object key, object data)
		{
			IEvent evt = data as IEvent;
			if (evt == null || evt.target != this)
			{
				Dispatch(key, data);
			}
			return true;
		}

		public void AddTriggerable(ITriggerable target)
		{
			if (!_triggerables.Contains(target))
			{
				_triggerables.Add(target);
			}
		}

		public void RemoveTriggerable(ITriggerable target)
		{
			_triggerables.Remove(target);
		}

		public void AddListener(object evt, EventCallback callback)
		{
			Update(true, evt, callback);
		}

		public void AddListener(object evt, EmptyCallback callback)
		{
			Update(true, evt, callback);
		}

		public void RemoveListener(object evt, EventCallback callback)
		{
			Update(false, evt, callback);
		}

		public void RemoveListener(object evt, EmptyCallback callback)
		{
			Update(false, evt, callback);
		}

		public void UpdateListener(bool toAdd, object evt, EventCallback callback)
		{
			Update(toAdd, evt, callback);
		}

		public void UpdateListener(bool toAdd, object evt, EmptyCallback callback)
		{
			Update(toAdd, evt, callback);
		}

		public bool HasListener(object evt, EventCallback callback)
		{
			return Has(evt, callback);
		}

		public bool HasListener(object evt, EmptyCallback callback)
		{
			return Has(evt, callback);
		}

		void Update(bool toAdd, object evt, Delegate callback)
		{
			List<Delegate> listeners;
			if (!_listeners.TryGetValue(evt, out listeners))
			{
				_listeners[evt] = listeners = new List<Delegate>();
			}
			if (!toAdd)
			{
				listeners.Remove(callback);
			}
			else if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}

		bool Has(object evt, Delegate callback)
		{
			List<Delegate> listeners;
			return _listeners.TryGetValue(evt, out listeners) && listeners.Contains(callback);
		}
	}
}
