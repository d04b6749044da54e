namespace Shell
{
	/// <summary>
	/// A droid's class, which decides the stat modifiers that it gives.
	/// </summary>
	public enum DroidClass
	{
		None,
		Attack,
		Defense,
		Support,
	}
}
