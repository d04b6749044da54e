/// <summary>
/// An engine the CY ship AI steers.
/// </summary>
public interface ICYShipEngineModule
{
}
