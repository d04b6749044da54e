namespace Shell
{
	/// <summary>
	/// Which droid pack a rotation entry sells.
	/// </summary>
	public enum DroidShopId
	{
		Daily,
		Premium,
		Build,
		Tutorial,
	}
}
