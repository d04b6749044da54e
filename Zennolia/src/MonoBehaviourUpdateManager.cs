/*
 * A receiver that implements several interfaces goes into each matching list once. Each list is
 * walked by index with its count read fresh, so receivers removed during a call are stepped around
 * and receivers added during a call are reached.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls UpdateManaged, FixedUpdateManaged and LateUpdateManaged on every registered receiver from
/// its own Update, FixedUpdate and LateUpdate, so the modules need no engine callbacks of their own.
/// The first registration creates it. Receivers added or removed during a pass take effect in it.
/// </summary>
public class MonoBehaviourUpdateManager : Singleton<MonoBehaviourUpdateManager>
{
	public interface IMonoBehaviourReceiverBase
	{
	}

	public interface IUpdateReceiver : IMonoBehaviourReceiverBase
	{
		void UpdateManaged();
	}

	public interface IFixedUpdateReceiver : IMonoBehaviourReceiverBase
	{
		void FixedUpdateManaged();
	}

	public interface ILateUpdateReceiver : IMonoBehaviourReceiverBase
	{
		void LateUpdateManaged();
	}

	private List<IUpdateReceiver> _updateReceivers = new List<IUpdateReceiver>();
	private List<IFixedUpdateReceiver> _fixedUpdateReceivers = new List<IFixedUpdateReceiver>();
	private List<ILateUpdateReceiver> _lateUpdateReceivers = new List<ILateUpdateReceiver>();

	/// <summary>
	/// Reading Instance creates the manager if needed. Each cast gives null for an interface the
	/// receiver lacks, and Add skips nulls and duplicates, so registering twice does no harm.
	/// </summary>
	public static void AddMonoUpdateReceiver(IMonoBehaviourReceiverBase receiver)
	{
		MonoBehaviourUpdateManager manager = Instance;
		Add(manager._updateReceivers, receiver as IUpdateReceiver);
		Add(manager._fixedUpdateReceivers, receiver as IFixedUpdateReceiver);
		Add(manager._lateUpdateReceivers, receiver as ILateUpdateReceiver);
	}

	public static void RemoveMonoUpdateReceiver(IMonoBehaviourReceiverBase receiver)
	{
		// Removal never creates the manager; when there is none, there is nothing to remove.
		if (!Exists) return;
		_instance._updateReceivers.Remove(receiver as IUpdateReceiver);
		_instance._fixedUpdateReceivers.Remove(receiver as IFixedUpdateReceiver);
		_instance._lateUpdateReceivers.Remove(receiver as ILateUpdateReceiver);
	}

	private static void Add<T>(List<T> receivers, T receiver) where T : class
	{
		if (receiver != null && !receivers.Contains(receiver)) receivers.Add(receiver);
	}

	private void Update()
	{
		for (int i = 0; i < _updateReceivers.Count; i++)
		{
			IUpdateReceiver receiver = _updateReceivers[i];
			receiver.UpdateManaged();
			// If the receiver removed itself or an earlier entry during its call, the next
			// receiver now sits at slot i, so i steps back to visit it. With A, B, C and A
			// removing itself at i = 0, B moves to slot 0, i drops to -1, and the loop's increment
			// visits B at 0.
			if (i < _updateReceivers.Count && _updateReceivers[i] != receiver) i--;
		}
	}

	private void FixedUpdate()
	{
		for (int i = 0; i < _fixedUpdateReceivers.Count; i++)
		{
			IFixedUpdateReceiver receiver = _fixedUpdateReceivers[i];
			receiver.FixedUpdateManaged();
			// Same step-back as in Update.
			if (i < _fixedUpdateReceivers.Count && _fixedUpdateReceivers[i] != receiver) i--;
		}
	}

	private void LateUpdate()
	{
		for (int i = 0; i < _lateUpdateReceivers.Count; i++)
		{
			ILateUpdateReceiver receiver = _lateUpdateReceivers[i];
			receiver.LateUpdateManaged();
			// Same step-back as in Update.
			if (i < _lateUpdateReceivers.Count && _lateUpdateReceivers[i] != receiver) i--;
		}
	}
}
