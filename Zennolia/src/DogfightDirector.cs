using System.Collections.Generic;
using Shell;
using UnityEngine;

/// <summary>
/// Runs the dogfights: which kind is about to start, and the arenas that a loadout test is flown in
/// (the levels whose ids start with kTestArenaPrefix).
/// </summary>
public class DogfightDirector : Singleton<DogfightDirector>
{
	public const string kTestArenaPrefix = "test_arena";

	public DogfightType dogfightType;

	/// <summary>
	/// Null when the game data has no test arena.
	/// </summary>
	public string GetRandomTestArena()
	{
		var arenas = new List<string>();
		foreach (LevelData level in ServicesManager.gameDataService.GetLevels())
		{
			if (level.id.StartsWith(kTestArenaPrefix))
			{
				arenas.Add(level.id);
			}
		}
		return arenas.Count > 0 ? arenas[Random.Range(0, arenas.Count)] : null;
	}
}
