namespace Shell
{
	/// <summary>
	/// The input spaces that InputManager stacks: whose controls take the player's input. Flags,
	/// so a control can belong to several.
	/// </summary>
	[System.Flags]
	public enum InputSpaces
	{
		None = 0,
		GameSpace = 1,
		MenuSpace = 2
	}
}
