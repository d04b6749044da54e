/*
 * Deals a fixed electric hit with an electrified status effect to a projectile's damage receiver.
 * It borrows only the damage types, overflow and prebuilt tag bonuses from its DirectDamage and
 * does not synchronize stats.
 */
using UnityEngine;

public class ProjectileEffectElementElecOnHit : ProjectileEffect
{

    public DirectDamage _damageData;
    public float _elecEffectNormalDamage;
    public float _elecEffectLifetime;

    public float _inflictChance;

    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        if (otherDamageReceiver != null &&
            otherDamageReceiver.CanReceiveDamage(Vector3.zero))
        {
            if (otherDamageReceiver.DealDamage(GenerateDamageInfo()) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Damage is the unscaled _elecEffectNormalDamage, with Elec listed before the configured
    /// types. _extraDamagePerTag must be assigned because its length is read.
    /// </summary>
    private DamageInfo GenerateDamageInfo()
    {
        DamageInfo dmgInfo = DamageInfo.NewObject();

        // The ID comes from this component, not from its GameObject as in
        // ProjectileEffectDamageOnHit.
        dmgInfo._damageID = GetInstanceID();

        // attempt to determine dealing object/entity
        dmgInfo._damageDealingObject = _parentProjectile._parent;
        dmgInfo._damageDealingEntity = (_parentProjectile._parent != null) ? _parentProjectile._parent.GetComponent<Entity>() : null;

        // boilerplate damage data
        dmgInfo._pointOfDamage = transform.position;
        dmgInfo._directedDamage = true;
        dmgInfo._damageValue = _elecEffectNormalDamage;
        dmgInfo._damageTypes.Add(DamageTypes.Elec);

        for(int i = 0; i < _damageData._damageTypes.Length; ++i)
        {
            dmgInfo._damageTypes.Add(_damageData._damageTypes[i]);
        }
        
        dmgInfo._overflow = _damageData._overflow;

        for (int i = 0; i < _damageData._extraDamagePerTag.Length; ++i)
        {
            dmgInfo._extraDamagePerTag.Add(_damageData._extraDamagePerTag[i]);
        }

        // Adds a single electrified effect with the configured lifetime and chance, and no
        // knockback or stat-driven effects.
        ElectrifiedStatusEffectData elecData = ElectrifiedStatusEffectData.NewObject();

        elecData._lifetime = _elecEffectLifetime;
        elecData._inflictChance = _inflictChance;

        dmgInfo._statusEffects.Add(elecData);

        return dmgInfo;
    }

}
