/// <summary>
/// A built level: its theme, its dungeon and the grid of its cells, null where the path does not
/// pass; and its mission: do missionAction to missionQuantity of missionTargetPrefab, then warp out if
/// missionEndsWithWarp.
/// </summary>
public class Level
{
	public string theme;
	public Mission.ObjectiveActionType missionAction;
	public UnityEngine.GameObject missionTargetPrefab;
	public int missionQuantity;
	public bool missionEndsWithWarp;
	public LevelCell[,] cells;
	public int width;
	public int height;
	public DungeonGenerator.DungeonDefinition dungeon;
}
