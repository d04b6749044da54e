using System.Collections.Generic;

/// <summary>
/// What happened in the mission being played: kills, salvage, and who killed the player.
/// </summary>
public class MissionStats
{
	public int kills;
	public int spaceBucks;
	public string killedBy;

	/// <summary>
	/// Counts a killed unit; a killed player records the last unit that hurt it.
	/// </summary>
	public void RegisterKill(Entity entity, List<DamageRecord> damageRecords)
	{
		if (entity is PlayerEntity)
		{
			if (damageRecords != null && damageRecords.Count > 0 && damageRecords[damageRecords.Count - 1].sourceEntity) killedBy = damageRecords[damageRecords.Count - 1].sourceEntity.name;
		}
		else
		{
			kills++;
		}
	}
}
