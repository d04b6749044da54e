/*
 * Enums that choose and steer background music: the environment, the theme, how a theme transition
 * ends, the boss fight stage, and in-game triggers.
 */
using UnityEngine;

namespace Shell {

	public enum MusicEnvironment {
		/// <summary>
		/// The empty value, none, is the first member, so it is the default.
		/// </summary>
		none,
		Menu,
		Cave,
		Hulk,
		PirateBase,
		WhiteTusk,
	}

	public enum MusicTheme {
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
		/// <summary>
		/// Unlike in MusicEnvironment, None comes last here with value 13, so a default MusicTheme
		/// is Cave.
		/// </summary>
		None,
	}

	public enum MusicThemeTransitionType {
		End,
		FadeOut,
		Duck,
		DoNothing
	}
	
	/// <summary>
	/// The four stages match, in order, the BossFightStart, BossFightIntensify, BossFightClimax and
	/// BossFightComplete triggers.
	/// </summary>
	public enum MusicBossFightProgress {
		Start,
		Intensified,
		Climax,
		Complete
	}
	
	public enum MusicTrigger {
		None,
    	ImperialsCombatStart,
		ImperialsCombatEnd,
		ImperialsOnscreen,
		ImperialsOffscreen,
		Outside,
		Inside,
		BugOnscreen,
		BugOffscreen,
		BugRoomEnter,
		BugRoomExit,
		CrystalRoomEnter,
		CrystalRoomExit,
		Escape,
		StopEscape,
		Victory,
		Intro,
		Legacy,
		MenuIntro,
		MenuMain,
		MenuShop,
		MenuBridgeIntro,
		MenuBridge,
		MenuBridgeIntense,
		PiratesOnscreen,
		PiratesOffscreen,
		PirateCombatStart,
		PirateCombatEnd,
		BossFightStart,
		BossFightIntensify,
		BossFightClimax,
		BossFightComplete,
		BugCombatStart,
		BugCombatEnd,
		Inside_PostObjective,
		Outside_PostObjective,
		LevelMusic,
		ReaperOnscreen,
		ReaperOffscreen
	};

}
