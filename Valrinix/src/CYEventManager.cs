using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event queue of one listening object, and the dispatcher that fills the queues. A listener
/// registers once and drains its queue with Remove; events queue in the order sent.
/// </summary>
public class CYEventManager
{
	private static readonly Dictionary<GameObject, CYEventManager> _listeners = new Dictionary<GameObject, CYEventManager>();

	private readonly GameObject _owner;
	private readonly Queue<CYEvent> _queue = new Queue<CYEvent>();

	private CYEventManager(GameObject owner) { _owner = owner; }

	public int Count { get { return _queue.Count; } }

	public CYEvent Remove() { return _queue.Dequeue(); }

	public static CYEventManager Register(GameObject obj)
	{
		CYEventManager m;
		if (!_listeners.TryGetValue(obj, out m))
			_listeners[obj] = m = new CYEventManager(obj);
		return m;
	}

	public static void DeRegister(GameObject obj)
	{
		_listeners.Remove(obj);
	}

	/// <summary>
	/// Queues the event for its receiver, or, without one, for every listener in range except the
	/// sender and the one named.
	/// </summary>
	public static void Send(CYEvent e, GameObject except)
	{
		CYEventManager m;
		if (e.Receiver != null)
		{
			if (_listeners.TryGetValue(e.Receiver, out m))
				m._queue.Enqueue(e);
			return;
		}
		List<GameObject> dead = null;
		foreach (KeyValuePair<GameObject, CYEventManager> kv in _listeners)
		{
			if (kv.Key == null)
			{
				(dead ?? (dead = new List<GameObject>())).Add(kv.Key);
				continue;
			}
			if (kv.Key == e.Sender || kv.Key == except || (e.Radius > 0f && Vector3.Distance(kv.Key.transform.position, e.Location) > e.Radius))
				continue;
			kv.Value._queue.Enqueue(e.Copy());
		}
		if (dead != null)
			foreach (GameObject go in dead)
				_listeners.Remove(go);
	}
}
