/// <summary>
/// Plays the level and menu music. The theme names are those of Shell.MusicTheme.
/// </summary>
public class MusicManager : Singleton<MusicManager>
{
	public enum MusicThemes
	{
		Cave,
		Hulk,
		PirateBase,
		WhiteTusk,
		MechBoss,
		Reaper,
		PirateKing,
		Baron,
		Objective,
		Shop,
		CIC,
		TitleScreen,
		Void,
		None,
	}
}
