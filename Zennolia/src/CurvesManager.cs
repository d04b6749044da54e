/*
 * Holds shared tuning AnimationCurves, with the charge, overheat and movement ones in arrays
 * indexed by enum types. Each getter clamps the index so that a type past the array's end gets the
 * last entry. An empty array leaves no valid index.
 */
using UnityEngine;

/// <summary>
/// Shared tuning curves: the body flash, the prism refraction spread, and how projectiles grow with
/// charge and overheat.
/// </summary>
public class CurvesManager : Singleton<CurvesManager>
{
	public AnimationCurve _bodyFlashColorCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	/// <summary>
	/// Evaluates from −30 at 0 through 0 at 0.5 to 30 at 1.
	/// </summary>
	public AnimationCurve _bulletRefractCurve = AnimationCurve.Linear(0f, -30f, 1f, 30f);
	public AnimationCurve[] _projectileChargeScaleCurves = { AnimationCurve.Linear(0f, 1f, 1f, 2f) };
	public AnimationCurve[] _projectileOverheatScaleCurves = { AnimationCurve.Linear(0f, 1f, 1f, 1f) };
	public AnimationCurve[] _projectileChargeDamageCurves = { AnimationCurve.Linear(0f, 1f, 1f, 2f) };

	/// <summary>
	/// Two speed-over-lifetime curves per movement type; a shot blends between them.
	/// </summary>
	public AnimationCurve[] _projectileMovementCurves = { AnimationCurve.Linear(0f, 50f, 1f, 10f), AnimationCurve.Linear(0f, 60f, 1f, 20f) };

	public AnimationCurve GetProjectileChargeDamageValue(ProjectileScript.ChargeDamageCurveTypes type)
	{
		return _projectileChargeDamageCurves[Mathf.Min((int)type, _projectileChargeDamageCurves.Length - 1)];
	}

	public AnimationCurve[] GetProjectileMovementCurveValue(ProjectileEffectMovementByCurve.ProjectileMovementCurveType type)
	{
		// Movement curves come in pairs, so type 2 takes entries 4 and 5. With the two default
		// curves, first is min(2·type, 0) = 0, so every type gets the one pair. The array needs at
		// least two curves.
		int first = Mathf.Min((int)type * 2, _projectileMovementCurves.Length - 2);
		// A new array on each call, holding the shared curve objects.
		return new[] { _projectileMovementCurves[first], _projectileMovementCurves[first + 1] };
	}

	public AnimationCurve GetProjectileChargeScaleValue(ProjectileScript.ChargeScaleCurveTypes type)
	{
		return _projectileChargeScaleCurves[Mathf.Min((int)type, _projectileChargeScaleCurves.Length - 1)];
	}

	public AnimationCurve GetProjectileOverheatScaleValue(ProjectileWeaponModule.ProjectileOverheatCurveTypes type)
	{
		return _projectileOverheatScaleCurves[Mathf.Min((int)type, _projectileOverheatScaleCurves.Length - 1)];
	}
}
