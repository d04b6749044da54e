/// <summary>
/// The player's brain: the entity the player steers, and the one enemies target.
/// </summary>
public class PlayerBrain : Brain
{
	public override bool IsPlayerTarget()
	{
		return true;
	}
}
