/*
 * Makes a projectile explode when it dies, reusing one DamageExplosionBase for every life of the
 * pooled object. OnPoolEnable resets the charge coefficient and tags the explosion with this
 * object's ID, and SetChargePercent later picks the coefficient from the charge curve. When the
 * projectile dies, OnDeath syncs the explosion with the shooter's stats and undoes the
 * thrown-object collision setup. It then explodes and raises OnExplode. GenerateExplosion scales
 * damage and push temporarily and restores the base values afterwards, so one life's charge never
 * carries into the next.
 */
using CustomExtensions;
using Valrinix;
using UnityEngine;

public class ProjectileEffectExplodeOnDeath : ProjectileEffectDamageOnHit
{
    public DamageExplosionBase _explosionProperties;

    /// <summary>
    /// Effect object (!!make sure this is in the ProjectileEffects folder of game data resources)
    /// </summary>
    public GameObjectReference _explosionEffectObj;

    /// <summary>
    /// sound to play on explode
    /// </summary>
    public AudioClipReference _explosionSound;

    // explode scaling
    private float _explosionScalar = 1;

    /// <summary>
    /// Event triggered at the end of explosion's life
    /// </summary>
    public event System.Action<ProjectileEffectExplodeOnDeath> OnExplode;

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);
        // Every explosion from this object shares its GameObject instance ID, set anew on each
        // pool enable.
        _explosionProperties._explosionID = gameObject.GetInstanceID();

        // The curve, coefficient and curve type are inherited fields; resetting the coefficient to
        // 1 means an uncharged shot deals the base min and max damage.
        _chargeDamageCurve = CurvesManager.Instance.GetProjectileChargeDamageValue(_chargeDamageCurveType);
        _curChargeCoefficient = 1;
    }

    public override void OnPoolDisable()
    {
        // The scalar is multiplied by every charge or overheat modifier during a life, for example
        // 1.5 then 2 gives 3, and is only put back to 1 here.
        _explosionScalar = 1;
    }

    private GameObject _throwObj;

    public void RegisterThrowParent(GameObject throwObj)
    {
        _throwObj = throwObj;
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
    public override float OnDeath()
    {
        // With no explosion properties nothing happens and 0 is returned, the same value as after
        // a real explosion.
        if (_explosionProperties == null)
            return 0;

        // Stats are synced from the shooter's stat table before each explosion, so stat changes
        // made since the last one are picked up.
        _explosionProperties.SynchronizeValues(_parentProjectile._parentScript.entity.statTable);

        // Set through RegisterThrowParent: collisions between the shooter's body and every
        // collider under the thrown object are restored before exploding.
        if (_throwObj != null)
        {
            Collider[] _colliders = _throwObj.GetComponentsInChildren<Collider>();

            foreach (Collider col in _colliders)
                _parentProjectile._parentScript.entity.body.RestoreCollisionWithBody(col); 
        }

        // Clears the shooter's record of the last entity it threw.
        _parentProjectile._parentScript.entity.damage.LastThrownByEntity = null;

        GenerateExplosion();

        // Listeners hear of the explosion only after GenerateExplosion has applied the damage.
        if (OnExplode != null)
            OnExplode(this);
        return 0;
    }

    private void GenerateExplosion()
    {
        // Sound is optional: only a reference with its key set is played.
        if (_explosionSound != null && _explosionSound.keySet)
            AudioSourceManager.PlayClipAtPoint(_explosionSound,transform.position, -1f, false, true, 0); 

        if (!string.IsNullOrEmpty(_explosionEffectObj.contentID))
            gameObject.InstantiatePooled(_explosionEffectObj, transform.position, Quaternion.identity);
        else
            DebugLogWrapper.Break();

        _explosionProperties._damageSource = _parentProjectile.gameObject;
        _explosionProperties._damageDealer = _parentProjectile._parent;

        // The base values are saved because the scaling below writes into the shared properties;
        // they are restored once the explosion has fired.
        var baseMinDamage = _explosionProperties._minDamage;
        var baseMaxDamage = _explosionProperties._maxDamage;
        var basePushForce = _explosionProperties._pushForceAtEpicenter;
        // Damage is rounded up after scaling: min 10 with a coefficient of 1.25 gives 12.5, stored
        // as 13.
        _explosionProperties._minDamage = Mathf.CeilToInt(_explosionProperties._minDamage * _curChargeCoefficient);
        _explosionProperties._maxDamage = Mathf.CeilToInt(_explosionProperties._maxDamage * _curChargeCoefficient);
        // Push force is multiplied by the parent projectile's knockback scalar rather than by the
        // charge coefficient.
        _explosionProperties._pushForceAtEpicenter *= _parentProjectile._knockbackScalar;

        if(_parentProjectile._parent)
        {
            _explosionProperties._damageDealerEntity = _parentProjectile._parent.GetComponent<Entity>();
        }

        _explosionProperties.GenerateExplosion(transform.position, true);

        _explosionProperties._minDamage = baseMinDamage;
        _explosionProperties._maxDamage = baseMaxDamage;
        _explosionProperties._pushForceAtEpicenter = basePushForce;
    }
}
