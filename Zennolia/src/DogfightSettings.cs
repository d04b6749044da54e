/// <summary>
/// What a dogfight is started with: the arena level.
/// </summary>
public class DogfightSettings
{
	public string levelId;
}
