using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message between game objects: sounds, movement, damage, status. Without a receiver it goes to
/// every listener within Radius of Location (everywhere when Radius is 0).
/// </summary>
public class CYEvent
{
	/// <summary>
	/// An event type, one shared instance per name.
	/// </summary>
	public class EventType
	{
		private static readonly Dictionary<string, EventType> _types = new Dictionary<string, EventType>();
		public readonly string Name;

		private EventType(string name) { Name = name; }

		public static EventType Get(string name)
		{
			EventType t;
			if (!_types.TryGetValue(name, out t))
				_types[name] = t = new EventType(name);
			return t;
		}
	}

	public EventType Type;
	public Vector3 Location;
	public GameObject Sender, Receiver;
	public object Content;
	public float Delay, Radius;
	public float TimeStamp;

	public CYEvent(string type, Vector3 location, GameObject sender, GameObject receiver, object content = null, float delay = 0f, float radius = 0f)
	{
		Type = EventType.Get(type);
		Location = location;
		Sender = sender;
		Receiver = receiver;
		Content = content;
		Delay = delay;
		Radius = radius;
		TimeStamp = Time.time;
	}

	private CYEvent(CYEvent e) : this(e.Type.Name, e.Location, e.Sender, e.Receiver, e.Content, e.Delay, e.Radius)
	{
	}

	/// <summary>
	/// A listener's own copy of a broadcast event.
	/// </summary>
	internal CYEvent Copy() { return new CYEvent(this); }

	/// <summary>
	/// Releases a handled event's references.
	/// </summary>
	public static void Recycle(CYEvent e)
	{
		e.Sender = e.Receiver = null;
		e.Content = null;
	}
}
