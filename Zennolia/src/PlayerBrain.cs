/// <summary>
/// The player's brain: the entity the player steers, and the one enemies target.
/// </summary>
public class PlayerBrain : Brain
{
	public override bool IsPlayerTarget()
	{
		return true;
	}

	private int _hidingCount;

	/// <summary>
	/// True while the player is inside at least one hiding place.
	/// </summary>
	public bool isHiding
	{
		get { return _hidingCount > 0; }
	}

	public void EnterHiding()
	{
		_hidingCount++;
	}

	public void ExitHiding()
	{
		if (_hidingCount > 0) _hidingCount--;
	}
}
