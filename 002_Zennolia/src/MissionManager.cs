using UnityEngine;
/// <summary>
/// Holds the mission being played; null in the menus.
/// </summary>
public class MissionManager : Singleton<MissionManager>
{
	public static bool isDogfight;

	public Mission activeMission { get; protected set; }

	public MissionStats missionStats = new MissionStats();

	public AnimatorOverrideController minibossPortraitAnims;

	/// <summary>
	/// Set when the player left the level through a warp beacon.
	/// </summary>
	public bool _isMissionCompleteWarpedOut;

	public void ActivateMission(Mission mission)
	{
		activeMission = mission;
	}
}
