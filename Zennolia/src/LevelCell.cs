using System.Collections.Generic;
using DungeonGenerator;
using UnityEngine;

/// <summary>
/// One room of a built level: its grid slot, zone, room template and what was built for it.
/// </summary>
public class LevelCell
{
	public LevelCellData data;
	public DungeonZone zone;
	public RoomSpawnType roomSpawnType;
	public RoomTemplate template;
	public float rotAngle;
	public Rect worldRect;
	public List<GameObject> environmentPieces = new List<GameObject>();
	public List<GameObject> barricades = new List<GameObject>();
	public DungeonCellBuildState buildState;

	/// <summary>
	/// The cells reached through this cell's doors, indexed by RoomTemplate.DirectionToInt; null
	/// where there is no door or the door leads off the grid.
	/// </summary>
	public LevelCell[] edges = new LevelCell[4];

	public LevelCell(LevelCellData data)
	{
		this.data = data;
	}
}
