using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cover positions found along one collider, kept as runs of close points: AddSet starts a new run,
/// AddPos extends the current one. Pooled; take sets from NewCPSet and hand them back with Recycle.
/// </summary>
public class CoverPointSet : CYPoolableType
{
	private static CYObjectPool<CoverPointSet> _pool = new CYObjectPool<CoverPointSet>(10, 10, true);

	public Collider Col;
	public Vector3 LastPos;
	public List<List<Vector3>> Sets = new List<List<Vector3>>();

	// CYPoolableType interface
	public void ObjectPoolInit() { }
	public void ObjectPoolRecycle()
	{
		Col = null;
		LastPos = Vector3.zero;
		Sets.Clear();
	}

	public static CoverPointSet NewCPSet(Collider col, Vector3 pos)
	{
		CoverPointSet cps = _pool.NewObject();
		cps.Col = col;
		cps.AddSet(pos);
		return cps;
	}

	/// <summary>
	/// Recycles every set in the list and empties it.
	/// </summary>
	public static void Recycle(List<CoverPointSet> sets)
	{
		for (int i = 0; i < sets.Count; ++i)
			_pool.Recycle(sets[i]);
		sets.Clear();
	}

	public void AddSet(Vector3 pos)
	{
		Sets.Add(new List<Vector3> { pos });
		LastPos = pos;
	}

	public void AddPos(Vector3 pos)
	{
		Sets[Sets.Count - 1].Add(pos);
		LastPos = pos;
	}
}
