/// <summary>
/// Keys of the player's achievement stats that the code sets.
/// </summary>
public static class AchievementStatKeys
{
	public const string MissionsCompleted = "missions-completed";
	public const string BoltonsUsed = "boltons-used";
	public const string HighestMechLevel = "highest-mech-level";
	public const string HighestFighterLevel = "highest-fighter-level";
}
