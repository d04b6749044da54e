// Stands in for the A* Pathfinding Project: the navigation graph keeps the penalties that graph
// updates add over areas (in the XZ plane), and reports a point's node with its penalty.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class GraphUpdateObject
	{
		public Bounds bounds;
		public int addPenalty;
		public bool requiresFloodFill = true;
		public bool updateErosion = true;
		public bool updatePhysics = true;

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}
	}

	public class GraphNode
	{
		public Vector3 position;
		public uint Penalty;
	}

	public struct NNInfo
	{
		public GraphNode node;
	}
}

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	readonly List<KeyValuePair<Bounds, int>> _updates = new List<KeyValuePair<Bounds, int>>();

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	/// <summary>Rebuilds the graph, dropping every update applied so far.</summary>
	public void Scan()
	{
		_updates.Clear();
	}

	/// <summary>The update is applied as it stands now; later changes to the object need another call.</summary>
	public void UpdateGraphs(Pathfinding.GraphUpdateObject ob)
	{
		_updates.Add(new KeyValuePair<Bounds, int>(ob.bounds, ob.addPenalty));
	}

	public void UpdateGraphs(Bounds bounds)
	{
		UpdateGraphs(new Pathfinding.GraphUpdateObject(bounds));
	}

	public Pathfinding.NNInfo GetNearest(Vector3 position)
	{
		int penalty = 0;
		foreach (KeyValuePair<Bounds, int> update in _updates)
		{
			Bounds b = update.Key;
			if (position.x >= b.min.x && position.x <= b.max.x && position.z >= b.min.z && position.z <= b.max.z)
			{
				penalty += update.Value;
			}
		}
		return new Pathfinding.NNInfo { node = new Pathfinding.GraphNode { position = position, Penalty = (uint)Mathf.Max(penalty, 0) } };
	}
}
