/// <summary>
/// Names shared by the CY AI and the game; the weapon modules alias its interface type.
/// </summary>
public static class CYDefinitions
{
	public class Interface
	{
	}
}
