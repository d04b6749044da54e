using System.Collections.Generic;

/// <summary>
/// What happened in the mission being played: kills, salvage, the blue crystal, time, the player's
/// health, and who killed the player.
/// </summary>
public class MissionStats
{
	public List<KillRecord> kills = new List<KillRecord>();
	public int spaceBucks;
	public bool blueCrystalCollected;
	public float duration;
	public float playerHealth;
	public string killedBy;

	/// <summary>
	/// Counts a killed unit by its prefab name; a killed player records the last unit that hurt it.
	/// </summary>
	public void RegisterKill(Entity entity, List<DamageRecord> damageRecords)
	{
		if (entity is PlayerEntity)
		{
			if (damageRecords != null && damageRecords.Count > 0 && damageRecords[damageRecords.Count - 1].sourceEntity) killedBy = damageRecords[damageRecords.Count - 1].sourceEntity.name;
		}
		else
		{
			kills.Add(new KillRecord(entity.name.Replace("(Clone)", string.Empty)));
		}
	}
}
