/// <summary>
/// One shield visual, removed when the shield effects are killed.
/// </summary>
public interface IShieldEffect
{
	void DestroyShieldEffect();
}
