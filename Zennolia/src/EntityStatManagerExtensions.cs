/// <summary>
/// Lets callers that hold the manager as Singleton&lt;EntityStatManager&gt; create stat tables.
/// </summary>
public static class EntityStatManagerExtensions
{
	public static ModifiedStatTable CreateModifiableStatTable(this Singleton<EntityStatManager> manager, string entityStatKey)
	{
		return ((EntityStatManager)manager).CreateModifiableStatTable(entityStatKey);
	}
}
