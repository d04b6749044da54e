/// <summary>
/// A melee charge ability; its attack runs while the ability is active.
/// </summary>
public class CrashSwordModule : AbilityModule
{
	public bool IsAttackActive
	{
		get { return _abilityActive; }
	}
}
