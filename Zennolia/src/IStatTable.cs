/// <summary>
/// Read access to an entity's stats by EntityStatKeys key. Missing stats read as 0 or false.
/// </summary>
public interface IStatTable
{
	float GetFloat(string statKey);
	int GetInt(string statKey);
	bool GetBool(string statKey);
}
