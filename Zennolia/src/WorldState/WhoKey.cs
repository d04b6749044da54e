namespace WorldState
{
	/// <summary>
	/// Names a dialogue speaker. none is 0, the default for an unset field.
	/// </summary>
	public enum WhoKey
	{
		none,
		Akamoto,
		ATak,
		Beam
	}
}
