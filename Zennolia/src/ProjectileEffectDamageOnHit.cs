/*
 * Deals DirectDamage to whatever damage receiver a projectile hits. The shooter's stat table is
 * synchronized into the damage data when the projectile is parented. Charge state is reset on pool
 * checkout and raised by SetChargePercent, and each impact builds a DamageInfo, announces it as a
 * gameplay event, then delivers it.
 */
using UnityEngine;
using CustomExtensions;

public class ProjectileEffectDamageOnHit : ProjectileEffect
{
    public DirectDamage _damageData;
    public ProjectileScript.ChargeDamageCurveTypes _chargeDamageCurveType;

    protected AnimationCurve _chargeDamageCurve;
    protected float _curChargeCoefficient;

    private float _chargeDamageModifierValue = 1f;

    // quick non-definitive flag to turn off ARPG values, since we're only supporting one shooter type
    private bool _externalValuesSynchronized = false;

    public void Awake()
    {
        if (_externalValuesSynchronized == false)
        {
            _externalValuesSynchronized = true;
        }
    }

    /// <summary>
    /// Runs on every parenting, so a pooled projectile picks up the current shooter's stats.
    /// </summary>
    public override void OnSetParent(ProjectileScript parent)
    {
        base.OnSetParent(parent);

        IStatTable stats = parent._parentScript.entity.statTable;

        _damageData.SynchronizeValues(stats);
        _chargeDamageModifierValue = stats.GetFloat(EntityStatKeys.PrimaryChargeDamageModifier);
    }

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);

        _chargeDamageCurve = Singleton<CurvesManager>.Instance.GetProjectileChargeDamageValue(_chargeDamageCurveType);
        // Each reuse starts uncharged until SetChargePercent runs.
        _curChargeCoefficient = 1f;
    }
    
    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        if (otherDamageReceiver != null && 
            otherDamageReceiver.CanReceiveDamage(Vector3.zero))
        {
            DamageInfo dmgInfo = GenerateDamageInfo(impactPoint);

            // send a gameplay event first, so that if the other entity is dead, the thing that killed it will be this object's entity
            //  which is primarily used for stat tracking
            GameplayEventManager.SendGameplayEvent(ProjectileColliderInteractionEvent.NewObject().Init(_parentProjectile, otherDamageReceiver, dmgInfo._damageID, ProjectileColliderInteractionEvent.InteractionType.DamageSent));

            // A rejected hit returns false to stop other effect hooks.
            if (otherDamageReceiver.DealDamage(dmgInfo) == false)
            {
                return false;
            }
        }

        return true;
    }

    public override void SetChargePercent(float chargePercent, float scaleModifier)
    {
        // All or nothing: a charge percentage of 1 or more applies the full modifier (2, for
        // example), and anything below uses 1. scaleModifier is not used.
        _curChargeCoefficient = (chargePercent >= 1) ? _chargeDamageModifierValue : 1f;
    }

    private DamageInfo GenerateDamageInfo(Vector3 damagePoint)
    {
        DamageInfo dmgInfo = _damageData.GenerateStubDamageInfo(transform.forward, damagePoint, _curChargeCoefficient, _parentProjectile._knockbackScalar);

        // A modifier of 1 or less never flags the hit as charged.
        dmgInfo._isChargedAttack = _curChargeCoefficient > 1f;
        dmgInfo._damageID = gameObject.GetInstanceID();

        // attempt to determine dealing object/entity
        dmgInfo._damageDealingObject = _parentProjectile._parent;
        dmgInfo._damageDealingEntity = (_parentProjectile._parent != null) ? _parentProjectile._parent.GetComponent<Entity>() : null;

        if(_parentProjectile._parentScript)
        {
            // The recorded value already includes the scaled base damage plus flat element damage.
            _parentProjectile._parentScript.RecordDamageDealt(dmgInfo._damageValue);
        }
        
        return dmgInfo;
    }
}
