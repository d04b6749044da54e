/*
 * Runs coroutines on one long-lived object and files each under an integer id and its owner, so an
 * owner can stop its own later. Each routine is wrapped so its id and owner entry are dropped when
 * it ends or is stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that may be switched off while they run (effects, pooled objects),
/// keyed by owner so an owner can stop its own.
/// </summary>
public class CoroutineManager : Singleton<CoroutineManager>
{
	private Dictionary<int, Coroutine> _coroutines = new Dictionary<int, Coroutine>();
	private Dictionary<object, List<int>> _owned = new Dictionary<object, List<int>>();
	private int _nextID;

	public int StartCoroutine(IEnumerator routine, object owner, bool stopWithOwner = true)
	{
		int id = _nextID++;
		List<int> ids;
		if (!_owned.TryGetValue(owner, out ids))
		{
			ids = new List<int>();
			_owned.Add(owner, ids);
		}
		ids.Add(id);
		_coroutines[id] = StartCoroutine(Run(id, owner, routine));
		return id;
	}

	private IEnumerator Run(int id, object owner, IEnumerator routine)
	{
		// With one argument this resolves to MonoBehaviour.StartCoroutine, not the owner overload.
		yield return StartCoroutine(routine);
		Forget(id, owner);
	}

	public void StopCoroutine(int id, object owner)
	{
		Coroutine coroutine;
		if (_coroutines.TryGetValue(id, out coroutine) && coroutine != null) StopCoroutine(coroutine);
		Forget(id, owner);
	}

	public void StopAllCoroutines(object owner)
	{
		List<int> ids;
		if (!_owned.TryGetValue(owner, out ids)) return;
		// Copied first because each stop calls Forget, which edits this list.
		foreach (int id in ids.ToArray()) StopCoroutine(id, owner);
	}

	private void Forget(int id, object owner)
	{
		_coroutines.Remove(id);
		List<int> ids;
		if (_owned.TryGetValue(owner, out ids))
		{
			ids.Remove(id);
			// An owner left with no ids is dropped, so finished owners do not pile up here.
			if (ids.Count == 0) _owned.Remove(owner);
		}
	}
}
