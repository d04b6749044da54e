/*
 * Turns a projectile hit into a fire hit. When the struck receiver exists and accepts damage,
 * OnImpact builds a new pooled DamageInfo through GenerateDamageInfo and passes it to DealDamage.
 * That DamageInfo carries the inspector-set hit value and the Fire type, followed by the types,
 * overflow and per-tag extras copied from _damageData. It also carries one pooled
 * FireStatusEffectData with burn rate, lifetime and inflict chance.
 */
using UnityEngine;

public class ProjectileEffectElementFireOnHit : ProjectileEffect
{
    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        IDamageCollider _damageable = otherDamageReceiver;
        // GenerateDamageInfo runs only after the receiver accepts damage, so misses take nothing
        // from the pools. The method returns false only when DealDamage reports failure; a null or
        // refusing receiver still gives true.
        if ((_damageable != null) && _damageable.CanReceiveDamage(Vector3.zero))
            if (!_damageable.DealDamage(GenerateDamageInfo(), true))
                return false;

        return true;
    }

    [SerializeField]
    public DirectDamage _damageData;

    [SerializeField]
    public float _fireEffectNormalDamage;

    [SerializeField]
    public float _fireEffectLifetime;

    [SerializeField]
    public float _fireEffectDamagePerSecond;

    [SerializeField]
    public float _inflictChance;

    /// <summary>
    /// Generate a new DamageInfo using the direct damage data plus the fire status effect
    /// </summary>
    private DamageInfo GenerateDamageInfo()
    {
        DamageInfo _damageInfo = ReusableObjectBase<DamageInfo>.NewObject();
        _damageInfo._damageID = GetInstanceID();
        _damageInfo._damageDealingObject = _parentProjectile._parent;
        _damageInfo._damageDealingEntity = _parentProjectile._parent != null ? _parentProjectile._parent.GetComponent<Entity>() : null;
        // The recorded point of damage is this effect's own position, not the impactPoint passed
        // to OnImpact.
        _damageInfo._pointOfDamage = transform.position;
        _damageInfo._directedDamage = true;
        //normal damage
        _damageInfo._damageValue = _fireEffectNormalDamage;
        //damage types
        _damageInfo._damageTypes.Add(DamageTypes.Fire);
        // Fire is added first, so if _damageData lists two types the list ends up with three, Fire
        // leading; the hit value above comes from _fireEffectNormalDamage, not from _damageData.
        for (int i = 0; i < _damageData._damageTypes.Length; i++)
        {
            _damageInfo._damageTypes.Add(_damageData._damageTypes[i]);
        }

        _damageInfo._overflow = _damageData._overflow;

        for (int i = 0; i < _damageData._extraDamagePerTag.Length; i++)
        {
            _damageInfo._extraDamagePerTag.Add(_damageData._extraDamagePerTag[i]);
        }
        //set status effect values on fire data
        FireStatusEffectData _fireData = ReusableObjectBase<FireStatusEffectData>.NewObject();
        // _fireEffectDamagePerSecond goes into the field named for percent-of-health damage; how
        // it is applied is decided by whatever reads the status data.
        _fireData._percentHealthDamagePerSecond = _fireEffectDamagePerSecond;
        _fireData._lifetime = _fireEffectLifetime;
        _fireData._inflictChance = _inflictChance;
        _damageInfo._statusEffects.Add(_fireData);

        return _damageInfo;
    }



}
