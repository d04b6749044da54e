/*
 * Lays a Width by Depth grid of NodeSize cells on the X/Z plane, centred on the object when
 * Initialize runs, and answers path requests over it. Initialize has to run before any query,
 * since the walkable table is only made there. Each Start call queues its work and returns a
 * request number at once. The work runs on the next Update: a shortest-distance search over eight
 * neighbours from the walkable node nearest the start, turned into paths for the caller's
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valrinix;

/// <summary>
/// The squad's path finder: a grid of nodes on the X/Z plane around the squad, a node walkable
/// when no obstacle (CYTagsManager.LOSSimpleMask) lies within half a node of it. Requests are
/// worked out on the next Update and answered through their callbacks, as a threaded path finder
/// would; each returns its request number.
/// </summary>
public class CYPathFinder : MonoBehaviour, IPathFinder
{
	public float NodeSize = 5f;
	public int Width = 40, Depth = 40;

	private Vector3 _origin;
	private bool[] _walkable;
	private bool _useRaycastModifier;
	private int _requests;
	private readonly List<Action> _pending = new List<Action>();

	public bool UseRaycastModifier { set { _useRaycastModifier = value; } }

	/// <summary>
	/// Lays the grid centred on the squad and marks the walkable nodes.
	/// </summary>
	public void Initialize()
	{
		// With the defaults (40 by 40 cells of 5 units), the origin lies 100 units back on X and
		// Z, so the grid covers 100 units to each side.
		_origin = transform.position - new Vector3(Width * NodeSize * 0.5f, 0f, Depth * NodeSize * 0.5f);
		_walkable = new bool[Width * Depth];
		for (int i = 0; i < _walkable.Length; i++)
			_walkable[i] = Physics.OverlapSphere(NodePosition(i), NodeSize * 0.5f, CYTagsManager.LOSSimpleMask.value).Length == 0;
	}

	void Update()
	{
		// The list is copied and cleared before running, so a callback that queues a new request
		// runs next frame, and the list is not changed while it is walked.
		Action[] run = _pending.ToArray();
		_pending.Clear();
		foreach (Action a in run)
			a();
	}

	/// <summary>
	/// Node numbers run row by row: node = x + z * Width. With Width 40 and NodeSize 5, node 41 is
	/// x 1, z 1, whose centre is the origin plus (7.5, 0, 7.5).
	/// </summary>
	private Vector3 NodePosition(int node) { return _origin + new Vector3((node % Width + 0.5f) * NodeSize, 0f, (node / Width + 0.5f) * NodeSize); }

	private int NodeAt(Vector3 p, out int x, out int z)
	{
		x = Mathf.FloorToInt((p.x - _origin.x) / NodeSize);
		z = Mathf.FloorToInt((p.z - _origin.z) / NodeSize);
		// x and z are still set when the point is off the grid; only the return value is -1.
		return x < 0 || z < 0 || x >= Width || z >= Depth ? -1 : x + z * Width;
	}

	/// <summary>
	/// There is one graph, numbered 0; a position off the grid gets -1.
	/// </summary>
	public int GetGraphIndex(Vector3 position) { int x, z; return NodeAt(position, out x, out z) < 0 ? -1 : 0; }
	public bool OnThisGraph(Vector3 position, int graphIndex) { return graphIndex == 0 && GetGraphIndex(position) == 0; }
	public int GraphNodeWidth(int graphIndex) { return Width; }
	public int GraphNodeDepth(int graphIndex) { return Depth; }

	/// <summary>
	/// The nearest walkable node; graphIndex becomes its number, or -1 off the grid.
	/// </summary>
	public Vector3 GetNearestNodeOnGraph(Vector3 position, ref int graphIndex)
	{
		int x, z;
		return GetNearestNodeOnGraph(position, ref graphIndex, out x, out z);
	}

	public Vector3 GetNearestNodeOnGraph(Vector3 position, ref int graphIndex, out int graphX, out int graphZ)
	{
		graphIndex = Nearest(position);
		graphX = graphIndex < 0 ? -1 : graphIndex % Width;
		graphZ = graphIndex < 0 ? -1 : graphIndex / Width;
		return graphIndex < 0 ? position : NodePosition(graphIndex);
	}

	public Vector3 GetNearestWalkable(Vector3 position)
	{
		int node = Nearest(position);
		return node < 0 ? position : NodePosition(node);
	}

	private int Nearest(Vector3 position)
	{
		int x, z, node = NodeAt(position, out x, out z);
		// A node off the grid returns -1 without searching. An unwalkable one falls back to a scan
		// of every node for the walkable one nearest in a straight line, or -1 when none is
		// walkable.
		if (node < 0 || _walkable[node])
			return node;
		int best = -1;
		float bestDist = float.MaxValue;
		for (int i = 0; i < _walkable.Length; i++)
			if (_walkable[i] && Vector3.Distance(NodePosition(i), position) < bestDist)
			{
				bestDist = Vector3.Distance(NodePosition(i), position);
				best = i;
			}
		return best;
	}

	/// <summary>
	/// Path lengths from the start node to every node (8 neighbours), with the previous node of each.
	/// </summary>
	private float[] Search(int start, out int[] previous)
	{
		float[] dist = new float[_walkable.Length];
		previous = new int[_walkable.Length];
		bool[] done = new bool[_walkable.Length];
		// Nodes never reached keep float.MaxValue and previous -1, which is how callers tell they
		// are unreachable.
		for (int i = 0; i < dist.Length; i++) { dist[i] = float.MaxValue; previous[i] = -1; }
		dist[start] = 0f;
		for (int n = start; n >= 0;)
		{
			done[n] = true;
			int nx = n % Width, nz = n / Width;
			for (int dx = -1; dx <= 1; dx++)
				for (int dz = -1; dz <= 1; dz++)
				{
					int x = nx + dx, z = nz + dz, m = x + z * Width;
					if ((dx == 0 && dz == 0) || x < 0 || z < 0 || x >= Width || z >= Depth || !_walkable[m] || done[m])
						continue;
					// A diagonal step costs NodeSize times 1.4142, a straight one NodeSize: 5
					// against 7.07 with the defaults.
					float d = dist[n] + NodeSize * (dx != 0 && dz != 0 ? 1.4142f : 1f);
					if (d < dist[m]) { dist[m] = d; previous[m] = n; }
				}
			// The next node is the unfinished one with the smallest length. When none is below
			// float.MaxValue, n stays -1 and the search ends.
			n = -1;
			float best = float.MaxValue;
			for (int i = 0; i < dist.Length; i++)
				if (!done[i] && dist[i] < best) { best = dist[i]; n = i; }
		}
		return dist;
	}

	private List<Vector3> PathTo(int node, int[] previous, Vector3 start)
	{
		List<Vector3> path = new List<Vector3>();
		for (int n = node; n >= 0; n = previous[n])
			path.Insert(0, NodePosition(n));
		// The first entry is the start node's centre, so it is replaced with the exact start
		// position.
		path[0] = start;
		return path;
	}

	private bool Clear(Vector3 a, Vector3 b) { return !Physics.Raycast(a, b - a, Vector3.Distance(a, b), CYTagsManager.LOSSimpleMask.value); }

	/// <summary>
	/// The number is counted up when the work is queued, before it runs.
	/// </summary>
	private int Queue(Action a) { _pending.Add(a); return ++_requests; }

	public int StartPathCalc(Vector3 start, Vector3 goal, PathCompleteDelegate callback)
	{
		return StartShortestPathCalc(start, new[] { goal }, (p, nearest, error) => callback(p, error));
	}

	/// <summary>
	/// A path from the start to the reachable node farthest from goal whose length is within
	/// cost / 1000 units.
	/// </summary>
	public int StartAwayPathCalc(Vector3 start, Vector3 goal, int cost, PathCompleteDelegate callback)
	{
		return Queue(() =>
		{
			int from = Nearest(start), best = -1;
			if (from < 0) { callback(null, true); return; }
			int[] previous;
			float[] dist = Search(from, out previous);
			float far = -1f;
			// The budget is in thousandths: cost 30000 allows 30 units, six straight steps of 5.
			// The start node has length 0, so it qualifies whenever cost is not negative.
			for (int i = 0; i < dist.Length; i++)
				if (dist[i] <= cost / 1000f && Vector3.Distance(NodePosition(i), goal) > far)
				{
					far = Vector3.Distance(NodePosition(i), goal);
					best = i;
				}
			callback(PathTo(best, previous, start), false);
		});
	}

	public int StartDistancesCalc(Vector3 start, Vector3[] goals, DistancesCompleteDelegate callback)
	{
		return Queue(() =>
		{
			int from = Nearest(start);
			if (from < 0) { callback(null, true); return; }
			int[] previous;
			float[] dist = Search(from, out previous);
			List<Vector3>[] paths = new List<Vector3>[goals.Length];
			bool error = false;
			for (int g = 0; g < goals.Length; g++)
			{
				int to = Nearest(goals[g]);
				if (to < 0 || dist[to] == float.MaxValue) { error = true; continue; }
				// With the raycast modifier, a goal in clear line from the start gets a direct
				// path. Unreachable goals leave a null entry and set error, while the other goals
				// still get paths.
				paths[g] = _useRaycastModifier && Clear(start, goals[g]) ? new List<Vector3> { start } : PathTo(to, previous, start);
				paths[g].Add(goals[g]);
			}
			callback(paths, error);
		});
	}

	public int StartShortestPathCalc(Vector3 start, Vector3[] goals, ShortestCompleteDelegate callback)
	{
		return StartDistancesCalc(start, goals, (paths, error) =>
		{
			int nearest = -1;
			float best = float.MaxValue;
			// Each path's length is summed segment by segment. Null entries are skipped, and with
			// no path at all nearest stays -1, so the callback gets null and an error.
			for (int g = 0; paths != null && g < paths.Length; g++)
			{
				float length = 0f;
				for (int i = 1; paths[g] != null && i < paths[g].Count; i++)
					length += Vector3.Distance(paths[g][i - 1], paths[g][i]);
				if (paths[g] != null && length < best) { best = length; nearest = g; }
			}
			callback(nearest < 0 ? null : paths[nearest], nearest, nearest < 0);
		});
	}
}
