/*
 * Applies a sticky gunk status effect to whatever a projectile hits. The effect degree comes from
 * a base stat table found by _lookupKey. A StatusEffectScript on the hit object is used first;
 * failing that, the hit object's Entity damage component takes the effect.
 */
using UnityEngine;

public class ProjectileEffectGunkStatusEffectOnHit : ProjectileEffect
{
    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // The key is lower-cased before the lookup, so table keys must be stored in lower case;
        // the stat is read on every impact.
        var vacBonus = Singleton<EntityStatManager>.Instance.BaseStatTables[_lookupKey.ToLower()].GetFloat(EntityStatKeys.SecondaryMakesStickySporesDrag);

        StatusEffectScript _statusEffects = otherObjParent.GetComponent<StatusEffectScript>();
        
        if (_statusEffects != null)
        {
            GunkStatusEffectData _gunkData = ReusableObjectBase<GunkStatusEffectData>.NewObject();
            _gunkData._lifetime = _statusEffectDuration;
            _gunkData._effectDegree = vacBonus;
            _gunkData._gunkFadeCurve = _dragFadeCurve;
            _gunkData._gunkType = GunkTypes.Glob;

            // When the effect is not accepted, the pooled data is handed back to its pool.
            if (!_statusEffects.InflictStatusEffect(_gunkData))
                ReusableObjectBase<GunkStatusEffectData>.Recycle(_gunkData);

            return true;
        }

        // Reached only when the hit object has no StatusEffectScript; the gunk data is built the
        // same way and sent through the entity's damage component.
        Entity otherEntity = otherObjParent.GetComponent<Entity>();
        if (otherEntity != null)
        {
            GunkStatusEffectData _gunkData = ReusableObjectBase<GunkStatusEffectData>.NewObject();
            _gunkData._lifetime = _statusEffectDuration;
            _gunkData._effectDegree = vacBonus;
            _gunkData._gunkFadeCurve = _dragFadeCurve;
            _gunkData._gunkType = GunkTypes.Glob;

            if(!otherEntity.damage.InflictStatusEffect(_gunkData))
                ReusableObjectBase<GunkStatusEffectData>.Recycle(_gunkData);

            return true;
        }

        // Every path returns true, whether or not anything received gunk.
        return true;
    }

    /// <summary>
    /// Key to look up base value.  Vacuum up bonus
    /// </summary>
    public string _lookupKey;

    public AnimationCurve _dragFadeCurve;

    /// <summary>
    /// How long will this gunk last?
    /// </summary>
    public float _statusEffectDuration;
}
