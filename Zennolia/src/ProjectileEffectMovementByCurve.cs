/*
 * Drives a projectile's speed from a pair of shared velocity curves while keeping its direction.
 * On each pool enable it scales the object randomly per axis, rolls one random blend value and
 * fetches the curves for its curve type. FixedUpdate then sets the Rigidbody speed from those
 * curves at the elapsed time.
 */
using System;
using Valrinix;
using UnityEngine;

public class ProjectileEffectMovementByCurve : ProjectileEffect
{
    public ProjectileMovementCurveType _movementCurveType;
    public Vector3 _sizeRandomScalarMin;
    public Vector3 _sizeRandomScalarMax;
    private AnimationCurve[] _velocityOverLifetime;
    private float _startTime;
    private float _velocityRandom;
    public override void OnPoolEnable(ProjectileScript parent)
    {
        _startTime = Time.time;
        base.OnPoolEnable(parent);
        // Each axis of the current local scale is multiplied by its own random factor between the
        // min and max vectors.
        transform.localScale = new Vector3(transform.localScale.x*UnityEngine.Random.Range(_sizeRandomScalarMin.x, _sizeRandomScalarMax.x), transform.localScale.y * UnityEngine.Random.Range(_sizeRandomScalarMin.y, _sizeRandomScalarMax.y), transform.localScale.z * UnityEngine.Random.Range(_sizeRandomScalarMin.z, _sizeRandomScalarMax.z));
        _velocityRandom = UnityEngine.Random.value;
        _velocityOverLifetime = CurvesManager.Instance.GetProjectileMovementCurveValue(_movementCurveType);
    }

    public enum ProjectileMovementCurveType
    {
        PlayerShotgun,
        PlayerShotgunLongRange,
        PlayerBlastMachineGun,
        PirateShotgun,
    }

    void FixedUpdate()
    {
        UpdateShot();
    }

    void UpdateShot()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            // The speed is a blend between curve 0 and curve 1 at the shot's age, using the
            // per-shot random value; if they give 10 and 20 and the roll was 0.25, the speed
            // becomes 12.5. The array must hold at least two curves.
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized * Mathf.Lerp(_velocityOverLifetime[0].Evaluate(Time.time - _startTime), _velocityOverLifetime[1].Evaluate(Time.time - _startTime), _velocityRandom);
        }
    }
}
