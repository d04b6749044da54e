/// <summary>
/// One unit the player killed in the mission; entityId is the unit's prefab name.
/// </summary>
public class KillRecord
{
	public string entityId;

	public KillRecord(string entityId)
	{
		this.entityId = entityId;
	}
}
