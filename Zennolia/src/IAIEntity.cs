/// <summary>
/// A unit driven by the CY AI, reached through its game interface.
/// </summary>
public interface IAIEntity
{
	CYGameInterface CYGameInterfaceComponent { get; }
}
