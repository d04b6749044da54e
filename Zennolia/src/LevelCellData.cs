/// <summary>
/// Where a cell sits on the level's grid.
/// </summary>
public class LevelCellData
{
	public int x;
	public int y;

	public LevelCellData(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
