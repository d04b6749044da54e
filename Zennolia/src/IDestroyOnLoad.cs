/// <summary>
/// A manager that returns false stays out of the "Managers" container.
/// </summary>
public interface IDestroyOnLoad
{
	bool DestroyOnLoad { get; }
}
