using System.Collections.Generic;

/// <summary>
/// Speed auras on a projectile: each aura it flies into scales its speed; when the last one is
/// gone it flies at its muzzle speed again.
/// </summary>
public class AuraModifyStatsProjectileHandler
{
	protected ProjectileScript _projectile;
	private List<float> _movementSpeedModifiers = new List<float>();

	public AuraModifyStatsProjectileHandler(ProjectileScript projectile)
	{
		_projectile = projectile;
	}

	public void AddMovementSpeedAura(float modifier)
	{
		_movementSpeedModifiers.Add(modifier);
		_projectile.OnAddMovementSpeedAura(modifier);
	}

	public void RemoveMovementSpeedAura(float modifier)
	{
		if (!_movementSpeedModifiers.Remove(modifier)) return;
		_projectile.ResetMovementSpeed();
		foreach (float remaining in _movementSpeedModifiers) _projectile.OnAddMovementSpeedAura(remaining);
	}
}
