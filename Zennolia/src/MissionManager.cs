using System;
using UnityEngine;
/// <summary>
/// Holds the mission being played; null in the menus. While a mission is active it counts its
/// time and the player's health, advances the objectives from the kills and the warp-out, and ends
/// the mission: completed once every objective is done, failed when the player dies first.
/// </summary>
public class MissionManager : Singleton<MissionManager>
{
	public static bool isDogfight;

	public Mission activeMission { get; protected set; }

	public MissionStats missionStats = new MissionStats();

	public AnimatorOverrideController minibossPortraitAnims;

	/// <summary>
	/// The target of a mission's closing warp objective.
	/// </summary>
	public GameObject warpBeacon;

	/// <summary>
	/// Set when the player left the level through a warp beacon.
	/// </summary>
	public bool _isMissionCompleteWarpedOut;

	public event Action<Mission> OnMissionCompleted;
	public event Action<Mission> OnMissionFailed;

	private Entity _player;

	/// <summary>
	/// Starts a mission with fresh stats.
	/// </summary>
	public void ActivateMission(Mission mission)
	{
		activeMission = mission;
		_player = null;
		missionStats = new MissionStats();
		_isMissionCompleteWarpedOut = false;
	}

	private void Update()
	{
		if (activeMission == null) return;
		missionStats.duration += Time.deltaTime;
		Entity player = LevelDirector.Instance.GetPlayer();
		if (player) _player = player;
		if (_player) missionStats.playerHealth = _player.damage.currentEffectiveHealth;
		foreach (Mission.Objective objective in activeMission.objectives)
		{
			if (objective.isCompleted || objective.data == null) continue;
			if (objective.data.actionType == Mission.ObjectiveActionType.Warp)
			{
				objective.progress = _isMissionCompleteWarpedOut ? 1 : 0;
			}
			else
			{
				string target = objective.data.targetPrefab ? objective.data.targetPrefab.name : null;
				objective.progress = missionStats.kills.FindAll(kill => target == null || kill.entityId == target).Count;
			}
			if (objective.progress >= objective.data.quantity) objective.Complete();
		}
		Mission mission = activeMission;
		if (mission.isCompleted)
		{
			activeMission = null;
			if (OnMissionCompleted != null) OnMissionCompleted(mission);
		}
		else if ((object)_player != null && (!_player || !_player.isAlive))
		{
			activeMission = null;
			if (OnMissionFailed != null) OnMissionFailed(mission);
		}
	}
}
