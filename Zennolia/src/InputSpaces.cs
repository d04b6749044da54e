/// <summary>
/// Shell.InputSpaces as the global files name it: the same flags, converted by value.
/// </summary>
[System.Flags]
public enum InputSpaces
{
	None = 0,
	GameSpace = 1,
	MenuSpace = 2
}
