/// <summary>
/// Events of the level being played.
/// </summary>
public enum LevelEvent
{
	FinishedBuilding,
}
