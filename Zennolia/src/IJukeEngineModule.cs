/// <summary>
/// An engine that can juke (a quick sideways dash).
/// </summary>
public interface IJukeEngineModule
{
}
