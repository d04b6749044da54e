using UnityEngine;

/// <summary>
/// Runs the level being played: holds the built level with its mission, brings the player's ship
/// in at the entrance, knows its player, and whether the player has been hurt.
/// </summary>
public class LevelDirector : Singleton<LevelDirector>
{
	public bool playerTookDamage;

	public Level level;

	/// <summary>
	/// The player's ship, spawned at the entrance of each level.
	/// </summary>
	public GameObject playerPrefab;

	private Entity _player;

	private void OnEnable()
	{
		PlayerEntity.OnPlayerCreated += SetPlayer;
	}

	private void OnDisable()
	{
		PlayerEntity.OnPlayerCreated -= SetPlayer;
	}

	/// <summary>
	/// Takes a built level: its mission comes from the first objective and the warp objective of
	/// the level data's mission, and the player's ship is spawned at the level's entrance.
	/// </summary>
	public void StartLevel(Level builtLevel, MissionData mission, Vector3 entrance)
	{
		level = builtLevel;
		playerTookDamage = false;
		_player = null;
		if (mission != null && mission.objectives.Count > 0)
		{
			level.missionAction = mission.objectives[0].actionType;
			level.missionTargetPrefab = mission.objectives[0].targetPrefab;
			level.missionQuantity = mission.objectives[0].quantity;
			level.missionEndsWithWarp = mission.warpObjective != null;
		}
		if (playerPrefab)
		{
			Instantiate(playerPrefab, entrance, Quaternion.identity).SetActive(true);
		}
	}

	private void SetPlayer(Entity player)
	{
		_player = player;
	}

	/// <summary>
	/// The player entity, found in the scene when none was created since the level started.
	/// </summary>
	public Entity GetPlayer()
	{
		if (!_player) _player = FindObjectOfType<PlayerEntity>();
		return _player;
	}
}
