/// <summary>
/// Base of the tuning records loaded from game data; _key is the record's name.
/// </summary>
public class GameData
{
	public string _key;
}
