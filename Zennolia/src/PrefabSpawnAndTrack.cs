using UnityEngine;

/// <summary>
/// Polls the last spawn once a second. When it is gone, it schedules another spawn after
/// _timeBetweenSpawns.
/// </summary>
public class PrefabSpawnAndTrack : PrefabSpawnOverTime
{
    private GameObject _curSpawn;

    private float _timeBetweenSpawnAliveCheck = 1f;

    // One spawn at a time: the next is scheduled only once the current one is gone
    protected override void Setup()
    {
        Invoke("Spawn", _firstSpawnDelay);
    }

    // Override the spawn function to track when the spawned prefab has died
    protected override GameObject Spawn()
    {
        // Store the current spawn
        _curSpawn = base.Spawn();

        // If the GameObject wasn't null then we have something to check
        if (_curSpawn != null)
        {
            // Invoke a check to see if the current spawn is null
            InvokeRepeating("CheckIfSpawnAlive", _timeBetweenSpawnAliveCheck, _timeBetweenSpawnAliveCheck);
            // Invoke calls these by method name, so renaming CheckIfSpawnAlive or Spawn silently
            // stops them.
            return _curSpawn;
        }

        return null;
    }

    private void CheckIfSpawnAlive()
    {
        // If the spawn has been destroyed / nulled then then cancel the check and wait for another spawn
        if (_curSpawn == null)
        {
            CancelInvoke("CheckIfSpawnAlive");
            Invoke("Spawn", _timeBetweenSpawns); // Invoke instead of invoke repeating because we want the next spawn to happen after a delay
        }
    }
}
