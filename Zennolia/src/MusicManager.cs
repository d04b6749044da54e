using UnityEngine;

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

	/// <summary>
	/// Changes within the playing theme, sent as the fight goes.
	/// </summary>
	public enum MusicTrigger
	{
		BossFightStart,
		BossFightIntensify,
		BossFightComplete,
		Victory,
	}

	public enum ThemeTransitionType
	{
		FadeOut,
	}

	/// <summary>
	/// Seconds a queued theme waits for the playing one to finish.
	/// </summary>
	public float _themeFadeTime = 2f;

	public MusicThemes _curMusicTheme = MusicThemes.None;

	public MusicTrigger? _curProgram;

	private MusicThemes _queuedMusicTheme = MusicThemes.None;

	private float _queuedThemeTime;

	public void SetMusicTheme(MusicThemes theme, ThemeTransitionType transition)
	{
		_curMusicTheme = theme;
		_curProgram = null;
		_queuedMusicTheme = MusicThemes.None;
	}

	/// <summary>
	/// Plays the theme once the playing one has faded out.
	/// </summary>
	public void QueueMusicTheme(MusicThemes theme)
	{
		_queuedMusicTheme = theme;
		_queuedThemeTime = Time.time + _themeFadeTime;
	}

	public void SendProgramChange(MusicTrigger trigger, bool otherObjectsInTrigger = true)
	{
		_curProgram = trigger;
	}

	private void Update()
	{
		if (_queuedMusicTheme != MusicThemes.None && Time.time >= _queuedThemeTime)
		{
			SetMusicTheme(_queuedMusicTheme, ThemeTransitionType.FadeOut);
		}
	}
}
