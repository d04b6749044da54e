/// <summary>
/// Keys of the tutorials that the code runs.
/// </summary>
public static class TutorialKeys
{
	public const string FirstCrystalUnboxing = "tut-shell-first-crystal-unboxing";
	public const string MissionCompleteTutorial = "tut-shell-mission-complete";
	public const string DroidPackPurchase = "tut-shell-droid-pack-purchase";
}
