namespace Shell
{
	/// <summary>
	/// What a droid is doing: free, in the player's loadout, in another loadout, being repaired, or
	/// analysing crystals in the lab.
	/// </summary>
	public enum DroidStatus
	{
		None,
		Ready,
		Equipped,
		EquippedOther,
		Repairing,
		Analyzing,
	}
}
