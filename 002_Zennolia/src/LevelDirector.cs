using UnityEngine;

/// <summary>
/// Runs the level being played: knows its player, and whether the player has been hurt.
/// </summary>
public class LevelDirector : Singleton<LevelDirector>
{
	public bool playerTookDamage;

	private Entity _player;

	private void OnEnable()
	{
		PlayerEntity.OnPlayerCreated += SetPlayer;
	}

	private void OnDisable()
	{
		PlayerEntity.OnPlayerCreated -= SetPlayer;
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
