/// <summary>
/// A built level: its theme and the grid of its cells, null where the path does not pass.
/// </summary>
public class Level
{
	public string theme;
	public LevelCell[,] cells;
	public int width;
	public int height;
}
