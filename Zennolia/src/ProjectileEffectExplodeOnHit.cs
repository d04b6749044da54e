/*
 * Makes a projectile explode whenever it hits something, with a cooldown so that several hits
 * close together give one blast. OnPoolEnable tags the explosion with this object's ID and resets
 * the charge coefficient, which SetChargePercent later takes from the charge curve. Each accepted
 * impact syncs stats from the shooter, records the time and calls GenerateExplosion.
 * GenerateExplosion scales the shared explosion properties, fires them and restores the base
 * values.
 */
using CustomExtensions;
using UnityEngine;

public class ProjectileEffectExplodeOnHit : ProjectileEffect
{
    public DamageExplosionBase _explosionProperties;

    /// <summary>
    /// Effect object (!!make sure this is in the ProjectileEffects folder of game data resources)
    /// </summary>
    public GameObjectReference _explosionEffectObj;

    public ProjectileScript.ChargeDamageCurveTypes _chargeDamageCurveType;
    private AnimationCurve _chargeDamageCurve;
    private float _curChargeCoefficient;

    /// <summary>
    /// Cooldown in seconds: with 0.25, an impact 0.2 s after the last explosion is turned away and
    /// one 0.3 s after it explodes.
    /// </summary>
    public float minTimeBetweenExplosions = 0.25f;

    // explode scaling
    private float _explosionScalar = 1;

    /// <summary>
    /// Starting at float.MinValue makes the first impact of the first life always pass the cooldown
    /// check.
    /// </summary>
    private float _lastExplodeTime = float.MinValue;

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);
        _explosionProperties._explosionID = gameObject.GetInstanceID();

        _chargeDamageCurve = CurvesManager.Instance.GetProjectileChargeDamageValue(_chargeDamageCurveType);
        _curChargeCoefficient = 1;
    }

    public override void OnPoolDisable()
    {
        _explosionScalar = 1;
    }

    public override void SetChargePercent(float chargePercent, float scaleModifier)
    {
        _curChargeCoefficient = _chargeDamageCurve.Evaluate(chargePercent);
        _explosionScalar *= scaleModifier;
    }

    public override void SetOverheatPercent(float overheatPercent, float scaleModifier)
    {
        _explosionScalar *= scaleModifier;
    }

    /// <summary>
    /// Whenever the projectile explodes, it will generate an explosion!
    /// </summary>
    /// <param name="impactPoint"></param>
    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // Returns true when an explosion was made and false when the impact fell inside the
        // cooldown.
        if ((Time.time - _lastExplodeTime) > minTimeBetweenExplosions)
        {
            _explosionProperties.SynchronizeValues(_parentProjectile._parentScript.entity.statTable);
            _lastExplodeTime = Time.time;
            GenerateExplosion();
            return true;
        }
        return false;
    }

    private void GenerateExplosion()
    {
        // The unscaled values are saved first, so that the charge-scaled damage and the
        // knockback-scaled push written below last for this single explosion only.
        float _minDamage = _explosionProperties._minDamage;
        float _maxDamage = _explosionProperties._maxDamage;
        float _pushForce = _explosionProperties._pushForceAtEpicenter;

        if (!string.IsNullOrEmpty(_explosionEffectObj.contentID))
            gameObject.InstantiatePooled(_explosionEffectObj, transform.position, Quaternion.identity);
        else
            DebugLogWrapper.Break();
        
        _explosionProperties._damageSource = _parentProjectile.gameObject;
        _explosionProperties._damageDealer = _parentProjectile._parent;

        // Rounded up after scaling, for example max 7 with coefficient 1.5 gives 10.5, stored as
        // 11.
        _explosionProperties._minDamage = Mathf.CeilToInt(_explosionProperties._minDamage * _curChargeCoefficient);
        _explosionProperties._maxDamage = Mathf.CeilToInt(_explosionProperties._maxDamage * _curChargeCoefficient);
        _explosionProperties._pushForceAtEpicenter *= _parentProjectile._knockbackScalar;

        if(_parentProjectile._parent)
        {
            _explosionProperties._damageDealerEntity = _parentProjectile._parent.GetComponent<Entity>();
        }

        // Unlike the on-death variant, this one hands its own GameObject to the explosion as
        // parentObject.
        _explosionProperties.parentObject = gameObject;
        _explosionProperties.GenerateExplosion(transform.position, true);

        _explosionProperties._minDamage = _minDamage;
        _explosionProperties._maxDamage = _maxDamage;
        _explosionProperties._pushForceAtEpicenter = _pushForce;
    }
}
