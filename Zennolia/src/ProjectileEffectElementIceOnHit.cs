/*
 * Turns a projectile hit into an ice hit, following the same pattern as the fire effect. When the
 * receiver exists and accepts damage, a pooled DamageInfo is built and dealt. It carries the Ice
 * type plus _damageData's types, overflow and per-tag extras, and one pooled
 * FrozenStatusEffectData with only a lifetime and an inflict chance.
 */
using UnityEngine;

public class ProjectileEffectElementIceOnHit : ProjectileEffect
{
    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        IDamageCollider _damageable = otherDamageReceiver;
        // The DamageInfo is built only for a receiver that accepts damage. False comes back only
        // when DealDamage fails; a null or refusing receiver gives true.
        if ((_damageable != null) && _damageable.CanReceiveDamage(Vector3.zero))
            if (!_damageable.DealDamage(GenerateDamageInfo(), true))
                return false;
        return true;
    }

    [SerializeField]
    public DirectDamage _damageData;

    [SerializeField]
    public float _iceEffectNormalDamage;

    [SerializeField]
    public float _iceEffectLifetime;

    [SerializeField]
    public float _inflictChance;

    /// <summary>
    /// Generate a new DamageInfo using the direct damage data plus the ice status effect
    /// </summary>
    private DamageInfo GenerateDamageInfo()
    {
        DamageInfo _damageInfo = ReusableObjectBase<DamageInfo>.NewObject();
        _damageInfo._damageID = GetInstanceID();
        _damageInfo._damageDealingObject = _parentProjectile._parent;
        _damageInfo._damageDealingEntity = _parentProjectile._parent != null ? _parentProjectile._parent.GetComponent<Entity>() : null;
        _damageInfo._pointOfDamage = transform.position;
        _damageInfo._directedDamage = true;
        //normal damage
        _damageInfo._damageValue = _iceEffectNormalDamage;
        //damage types
        _damageInfo._damageTypes.Add(DamageTypes.Ice);
        // Ice is already in the list, so _damageData's types are appended after it; the hit value
        // comes from _iceEffectNormalDamage rather than from _damageData.
        for (int i = 0; i < _damageData._damageTypes.Length; i++)
        {
            _damageInfo._damageTypes.Add(_damageData._damageTypes[i]);
        }
        _damageInfo._overflow = _damageData._overflow;
        for (int i = 0; i < _damageData._extraDamagePerTag.Length; i++)
        {
            _damageInfo._extraDamagePerTag.Add(_damageData._extraDamagePerTag[i]);
        }

        //set status effect values on frozen data
        FrozenStatusEffectData _frozenData = ReusableObjectBase<FrozenStatusEffectData>.NewObject();
        // Unlike the fire data, the frozen data gets no per-second damage, only how long it lasts
        // and the chance of it taking hold.
        _frozenData._lifetime = _iceEffectLifetime;
        _frozenData._inflictChance = _inflictChance;
        _damageInfo._statusEffects.Add(_frozenData);

        return _damageInfo;
    }
}
