using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The squads in combat and the ships' clear paths: a clear path is a firing lane from a ship to
/// its target that other ships of the faction are asked to leave, until it is cancelled or its
/// time runs out.
/// </summary>
public static class EncounterRoster
{
	private class ClearPath
	{
		public ShipAIBase Ship;
		public Transform Target;
		public float EndTime;
	}

	private const float _LaneWidth = 3f;
	private static readonly List<CYSoldierSquad> _squads = new List<CYSoldierSquad>();
	private static readonly List<ClearPath> _paths = new List<ClearPath>();

	public static List<CYSoldierSquad> Squads { get { return _squads; } }

	public static void AddSquad(CYSoldierSquad squad)
	{
		if (!_squads.Contains(squad))
			_squads.Add(squad);
	}

	public static void RemoveSquad(CYSoldierSquad squad)
	{
		_squads.Remove(squad);
	}

	public static void RemoveShip(ShipAIBase ship)
	{
		_paths.RemoveAll(p => p.Ship == ship);
	}

	/// <summary>
	/// Drops the paths and squads of destroyed ships and squads.
	/// </summary>
	public static void CheckForDeleted(int rank)
	{
		_paths.RemoveAll(p => p.Ship == null || p.Target == null);
		_squads.RemoveAll(s => s == null);
	}

	/// <summary>
	/// Opens a lane from the ship to the target; false when the ship already has one.
	/// </summary>
	public static bool SetClearPath(ShipAIBase ship, Transform target)
	{
		Weed();
		if (target == null || _paths.Exists(p => p.Ship == ship))
			return false;
		_paths.Add(new ClearPath { Ship = ship, Target = target, EndTime = float.MaxValue });
		return true;
	}

	/// <summary>
	/// Closes the ship's lane now, or once the time remaining has passed.
	/// </summary>
	public static void CancelClearPath(ShipAIBase ship, float timeRemaining)
	{
		if (timeRemaining <= 0f)
			RemoveShip(ship);
		else
			foreach (ClearPath p in _paths)
				if (p.Ship == ship)
					p.EndTime = Time.time + timeRemaining;
	}

	private static void Weed()
	{
		_paths.RemoveAll(p => p.Ship == null || p.Target == null || p.EndTime <= Time.time);
	}

	/// <summary>
	/// Whether the ship sits in another ship's lane of its own faction.
	/// </summary>
	public static bool ShipIsOnClearPath(ShipAIBase ship)
	{
		Weed();
		foreach (ClearPath p in _paths)
		{
			if (p.Ship == ship || p.Ship.Faction != ship.Faction)
				continue;
			Vector3 a = p.Ship.MyPosition, lane = p.Target.position - a;
			float along = Vector3.Dot(ship.MyPosition - a, lane.normalized);
			if (along > 0f && along < lane.magnitude && Vector3.Distance(a + lane.normalized * along, ship.MyPosition) < _LaneWidth)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Whether a move from the position along the vector crosses a lane.
	/// </summary>
	public static bool VectorIntersectsClearPath(Vector3 position, Vector3 vector)
	{
		Weed();
		foreach (ClearPath p in _paths)
			if (Vector3Extensions.LineSegmentsIntersect(p.Ship.MyPosition, p.Target.position - p.Ship.MyPosition, position, vector))
				return true;
		return false;
	}
}
