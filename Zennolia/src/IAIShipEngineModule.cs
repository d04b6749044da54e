/// <summary>
/// An engine driven by AI commands.
/// </summary>
public interface IAIShipEngineModule
{
}
