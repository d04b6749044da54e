/// <summary>
/// Data of ShellEvent.PlayMission: the story level to play and the unique ids of the consumables
/// the player takes into it.
/// </summary>
public class PlayMissionContext
{
	public string levelId;
	public long[] consumables;

	public PlayMissionContext(string levelId, long[] consumables)
	{
		this.levelId = levelId;
		this.consumables = consumables ?? new long[0];
	}
}
