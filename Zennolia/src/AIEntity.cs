/// <summary>
/// A unit driven by the CY AI; its game interface lets the game take over engines and abilities.
/// </summary>
public class AIEntity : Entity, IAIEntity
{
	public bool isMiniboss;

	private CYGameInterface _cyGameInterface;

	public CYGameInterface CYGameInterfaceComponent
	{
		get
		{
			if (!_cyGameInterface) _cyGameInterface = GetComponentInChildren<CYGameInterface>();
			return _cyGameInterface;
		}
	}
}
