/// <summary>
/// What every module, the dummy ones included, answers to.
/// </summary>
public interface IModule
{
	void ApplyStatTable();
}
