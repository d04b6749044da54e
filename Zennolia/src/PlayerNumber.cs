/// <summary>
/// Player slot numbers, with NONE standing for no player.
/// </summary>
public enum PlayerNumber
{
	NONE,
	ONE
}
