/// <summary>
/// Marks a Singleton manager component, so ServicesManager can track managers of any type.
/// </summary>
public interface ISingleton
{
}
