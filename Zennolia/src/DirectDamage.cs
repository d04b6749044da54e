/*
 * Turns a stat table into a damage template and stamps out per-hit DamageInfo objects from it.
 * SynchronizeValues uses _statLookupAttackCategory to pick the base damage and to choose between
 * the primary and secondary stat keys. It rebuilds the list of StatusEffectDamageData entries from
 * scratch and clears the cache that LookupStatusEffect fills. GenerateStubDamageInfo then copies
 * the template's damage types, tag bonuses, flags and modifiers into a fresh DamageInfo, scales
 * base damage and knockback per hit, and has each status entry and ElementEffect produce its
 * runtime effect data through GenerateStatusEffectData. Stat-driven effects and modifiers appear
 * only after a successful synchronization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Stores;



/// <summary>
/// Damage logic for attacks on non-Material, non-Projectile entities:
/// Sphere attacks, power attack, direct melee, etc
/// </summary>
[Serializable]
public class DirectDamage
{
    /// <summary>
    /// This defines where specific data will be lookup up at runtime
    /// </summary>
    public AttackCategories _statLookupAttackCategory;

    /// <summary>
    /// Base damage per hit. SynchronizeValues overwrites it for every category except Grapple and
    /// the default case, and each generated DamageInfo multiplies it by the per-hit damage scalar.
    /// </summary>
    public float _damageValue;
    public bool _overflow;

    /// <summary>
    /// Copied in order into every generated DamageInfo, ahead of the types added by element
    /// effects. GenerateStubDamageInfo reads its length, so it has to be assigned.
    /// </summary>
    public DamageTypes[] _damageTypes;
    public bool _stuns;

    /// <summary>
    /// Paired by index with _addedDamageValues: tag i gets extra damage _addedDamageValues[i], so
    /// the values array needs at least as many entries as the tags array. A null tags array skips
    /// the step.
    /// </summary>
    public string[] _addedDamageTags;
    public int[] _addedDamageValues;
    /// <summary>
    /// Prebuilt tag bonuses. GenerateStubDamageInfo does not read these, while
    /// ProjectileEffectElementElecOnHit copies them directly.
    /// </summary>
    public DamageInfo.ExtraDamagePerTag[] _extraDamagePerTag;

    public bool _popShields;
    public bool _popFrontShields;

    public bool _isChargedAttack;

    /// <summary>
    /// Forcibly set to always work against friendlies, overriding any stat checks
    /// </summary>
    public bool _overrideFriendlyFire;

    [NonSerialized]
    public float _damageRate = 1f;

    // =========================================================================
    // Status Effects
    // =========================================================================
    private List<StatusEffectDamageData> _statusEffects = new List<StatusEffectDamageData>();
    /// <summary>
    /// Unlike _statusEffects, these survive SynchronizeValues and add flat damage that the per-hit
    /// damage scalar does not touch.
    /// </summary>
    public List<ElementEffect> _elementEffects = new List<ElementEffect>();

    /// <summary>
    /// Keyed by the integer value of the effect type. It holds the first matching entry or null,
    /// and is emptied together with _statusEffects on every synchronization that gets a table.
    /// </summary>
    private Dictionary<int, StatusEffectDamageData> _cachedStatusEffectLookups = new Dictionary<int, StatusEffectDamageData>();

    public bool _dealsKnockback
    {
        get { return false; }
    }

    // =========================================================================
    // Backing stats
    // =========================================================================
    public float _shieldDamageModifier;
    /// <summary>
    /// These three come from the primary stat keys for Ranged, Melee and Area and from the
    /// secondary keys for Missile; Grapple leaves them as they were. They are copied unchanged into
    /// every DamageInfo.
    /// </summary>
    public float _bodyDamageModifier;
    public float _bugDamageModifier;

    // Not a typical scalar on the stat table. Used to distribute pellet damage
    public float _distributedDamageDivider = 1f;

    // =========================================================================
    // Text lookups
    // =========================================================================
    public void SynchronizeValues(IStatTable data)
    {
        // A null table leaves the values, the status list and the cache untouched.
        if(data == null)
        {
            return;
        }

        // Entries are rebuilt from scratch on each call, so repeated synchronization doesn't stack
        // duplicates. The cache is cleared with them so LookupStatusEffect can't return entries
        // that are no longer in the list.
        _statusEffects.Clear();
        _cachedStatusEffectLookups.Clear();

        switch(_statLookupAttackCategory)
        {
            case AttackCategories.Ranged:
                // Splits primary damage across pellets: 30 primary damage with a divider of 6
                // gives 5 per hit. A divider of 0 yields 0 damage instead of dividing by zero.
                _damageValue = _distributedDamageDivider != 0f ? data.GetFloat(EntityStatKeys.PrimaryDamage) / _distributedDamageDivider : 0;
                CreateNewKnockbackStatusEffect(data.GetFloat(EntityStatKeys.RangedKnockback));
                SetPrimaryDamageProperties(data);
                break;

            case AttackCategories.Melee:
                _damageValue = data.GetFloat(EntityStatKeys.PrimaryDamage);
                // Charged melee gets a zero-lifetime knockback so the impact is instantaneous;
                // SetChargedMeleeKnockback can later replace its force.
                CreateNewKnockbackStatusEffect(data.GetFloat(EntityStatKeys.MeleeKnockback), _isChargedAttack);
                SetPrimaryDamageProperties(data);
                break;

            case AttackCategories.Missile:
                // Missile reads the secondary stat block, and its helper adds its own knockback
                // entry.
                _damageValue = data.GetFloat(EntityStatKeys.SecondaryDamage);                
                SetSecondaryDamageProperties(data);
                break;

            case AttackCategories.Grapple:
                // Grapple doesn't touch _damageValue or the three damage modifiers, so they keep
                // earlier or serialized values. Its stun uses a fixed chance of 1 and no damage
                // over time.
                CreateNewKnockbackStatusEffect(data.GetFloat(EntityStatKeys.GrappleThrowForce));
                CreateNewStatusEffect(StatusEffects.Stun,
                    data.GetFloat(EntityStatKeys.GrappleThrowStunTime),
                    1f,
                    0f);
                break;

            case AttackCategories.Area:
                _damageValue = data.GetFloat(EntityStatKeys.AreaDamage);
                CreateNewKnockbackStatusEffect(data.GetFloat(EntityStatKeys.AreaKnockback));
                SetPrimaryDamageProperties(data);
                break;

            // Unknown categories end with an empty status list.
            default: break;
        }
    }

    /// <summary>
    /// Each call only adds an entry when both its chance and its lifetime are positive, so a stat
    /// table with zeros for an element produces no entry for that element.
    /// </summary>
    void SetPrimaryDamageProperties(IStatTable data)
    {
        CreateNewStatusEffect(StatusEffects.Stun,
                    data.GetFloat(EntityStatKeys.PrimaryStunTime),
                    data.GetFloat(EntityStatKeys.PrimaryStunChance),
                    0f);
        CreateNewStatusEffect(StatusEffects.Fire,
            data.GetFloat(EntityStatKeys.PrimaryFireElementFireTime),
            data.GetFloat(EntityStatKeys.PrimaryFireElementChance),
            data.GetFloat(EntityStatKeys.PrimaryFireElementDamage));
        // Frozen also carries movement, rotation and attack-rate multipliers, which are stored on
        // the entry after it is created.
        CreateNewStatusEffect(StatusEffects.Frozen,
            data.GetFloat(EntityStatKeys.PrimaryFrozenElementFreezeTime),
            data.GetFloat(EntityStatKeys.PrimaryFrozenElementChance),
            0,
            data.GetFloat(EntityStatKeys.PrimaryFrozenElementMovementSpeedModifier),
            data.GetFloat(EntityStatKeys.PrimaryFrozenElementRotationSpeedModifier),
            data.GetFloat(EntityStatKeys.PrimaryFrozenElementPrimaryAttackRateModifier));
        CreateNewStatusEffect(StatusEffects.Electrified,
            data.GetFloat(EntityStatKeys.PrimaryElecElementStunTime),
            data.GetFloat(EntityStatKeys.PrimaryElecElementChance),
            0f);

        _shieldDamageModifier = data.GetFloat(EntityStatKeys.PrimaryShieldDamageModifier);
        _bodyDamageModifier = data.GetFloat(EntityStatKeys.PrimaryBodyDamageModifier);
        _bugDamageModifier = data.GetFloat(EntityStatKeys.PrimaryBugDamageModifier);
    }

    /// <summary>
    /// Mirrors SetPrimaryDamageProperties with the secondary stat keys, plus a knockback entry with
    /// the normal short lifetime.
    /// </summary>
    void SetSecondaryDamageProperties(IStatTable data)
    {
        CreateNewKnockbackStatusEffect(data.GetFloat(EntityStatKeys.SecondaryKnockback));
        CreateNewStatusEffect(StatusEffects.Stun,
                    data.GetFloat(EntityStatKeys.SecondaryStunTime),
                    data.GetFloat(EntityStatKeys.SecondaryStunChance),
                    0f);
        CreateNewStatusEffect(StatusEffects.Fire,
            data.GetFloat(EntityStatKeys.SecondaryFireElementFireTime),
            data.GetFloat(EntityStatKeys.SecondaryFireElementChance),
            data.GetFloat(EntityStatKeys.SecondaryFireElementDamage));
        CreateNewStatusEffect(StatusEffects.Frozen,
            data.GetFloat(EntityStatKeys.SecondaryFrozenElementFreezeTime),
            data.GetFloat(EntityStatKeys.SecondaryFrozenElementChance),
            0,
            data.GetFloat(EntityStatKeys.SecondaryFrozenElementMovementSpeedModifier),
            data.GetFloat(EntityStatKeys.SecondaryFrozenElementRotationSpeedModifier),
            data.GetFloat(EntityStatKeys.SecondaryFrozenElementPrimaryAttackRateModifier));
        CreateNewStatusEffect(StatusEffects.Electrified,
            data.GetFloat(EntityStatKeys.SecondaryElecElementStunTime),
            data.GetFloat(EntityStatKeys.SecondaryElecElementChance),
            0f);

        _shieldDamageModifier = data.GetFloat(EntityStatKeys.SecondaryShieldDamageModifier);
        _bodyDamageModifier = data.GetFloat(EntityStatKeys.SecondaryBodyDamageModifier);
        _bugDamageModifier = data.GetFloat(EntityStatKeys.SecondaryBugDamageModifier);
    }

    public void SynchronizeValues(string key)
    {
        // Tables are indexed by the lower-cased key, so mixed-case keys reach the same table. A
        // null table aborts without changing anything.
        if (Singleton<EntityStatManager>.Instance.BaseStatTables[key.ToLower()] == null)
        {
            return;
        }

        SynchronizeValues(Singleton<EntityStatManager>.Instance.BaseStatTables[key.ToLower()]);
    }

    /// <summary>
    /// Only rewrites the force of existing knockback entries; if the melee knockback stat was zero,
    /// no entry exists and this does nothing. The next SynchronizeValues discards the change.
    /// </summary>
    public void SetChargedMeleeKnockback(IStatTable data)
    {
        foreach (StatusEffectDamageData statusData in _statusEffects)
        {
            if (statusData._effectType == StatusEffects.Knockback)
            {
                statusData._knockbackForce = data.GetFloat(EntityStatKeys.MeleeChargedAttackKnockback);
            }
        }
    }

    void CreateNewKnockbackStatusEffect(float knockbackForce, bool useZeroLifetime = false)
    {
        // Non-positive forces add nothing, so no knockback data is generated for them.
        if (knockbackForce > 0)
        {
            // most times knockback will require a brief lifetime to apply
            //  but melee charge attacks need it to be instantaneous, using no lifetime results in an instantaneous impact
            float effectLifetime = useZeroLifetime ? 0f : 0.1f;
            // Knockback always lands: inflict chance 1 and no damage over time.
            StatusEffectDamageData data = new StatusEffectDamageData(StatusEffects.Knockback,
                knockbackForce,
                effectLifetime,
                1,
                0);
            _statusEffects.Add(data);
        }
    }

    void CreateNewStatusEffect(StatusEffects effect, 
        float effectLifetime, 
        float inflictChance,
        float damagePerSecond,
        float movementSpeedModifier = 1f,
        float rotationSpeedModifier = 1f,
        float attackSpeedModifier = 1f)
    {
        // Both conditions must hold: a 2-second stun with 0 chance adds nothing, and neither does
        // a 50% chance with 0 lifetime.
        if (inflictChance > 0f && effectLifetime > 0f)
        {
            StatusEffectDamageData data = new StatusEffectDamageData(effect,
                0f,
                effectLifetime,
                inflictChance,
                damagePerSecond);
            _statusEffects.Add(data);

            // The entry is a reference already stored in the list, so setting the modifiers after
            // Add still reaches it. Non-Frozen effects ignore the modifier arguments.
            if (effect == StatusEffects.Frozen)
            {
                data.ApplyFrozenModifiers(movementSpeedModifier, rotationSpeedModifier, attackSpeedModifier);
            }
        }
    }

    /// <summary>
    /// Entries with zero chance don't count. Entries built by this class always have a positive
    /// chance, so this amounts to a presence check over the synchronized list; _elementEffects are
    /// not searched.
    /// </summary>
    public bool DamageDataHasStatusEffect(StatusEffects effect)
    {
        foreach (StatusEffectDamageData data in _statusEffects)
        {
            if (data._effectType == effect &&
                data._inflictChance > 0)
            {
                return true;
            }
        }

        return false;
    }

    public DamageInfo GenerateStubDamageInfo(
        Vector3 forward,
        Vector3 impactPoint,
        float damageScalar = 1f,
        float knockbackScalar = 1f)
    {
        DamageInfo generatedDamageInfo = DamageInfo.NewObject();

        // Normalized once here because knockback is built as direction times force, so an
        // unnormalized forward would scale the push.
        forward.Normalize();

        // Damage Ids are set within the damage collider, which is more efficient
        // since each collider can intake one DirectDamage object for multiple types
        // of colliders

        generatedDamageInfo._pointOfDamage = impactPoint;
        generatedDamageInfo._directedDamage = true;
        generatedDamageInfo._incomingDamageDirection = forward;

        for (int i = 0; i < _damageTypes.Length; ++i)
        {
            generatedDamageInfo._damageTypes.Add(_damageTypes[i]);
        }

        if (_addedDamageTags != null)
        {
            for (int i = 0; i < _addedDamageTags.Length; ++i)
            {
                DamageInfo.ExtraDamagePerTag extraDamage = new DamageInfo.ExtraDamagePerTag();

                extraDamage._tag = _addedDamageTags[i];
                extraDamage._extraDamageValue = _addedDamageValues[i];

                generatedDamageInfo._extraDamagePerTag.Add(extraDamage);
            }
        }

        // Only the base value is scaled; element damage added below is flat. Base 10, scalar 1.5
        // and one element adding 2 give 10 × 1.5 + 2 = 17.
        generatedDamageInfo._damageValue = _damageValue * damageScalar;

        generatedDamageInfo._distributedDamageModifier = _distributedDamageDivider;

        generatedDamageInfo._overflow = _overflow;
        generatedDamageInfo._popShields = _popShields;
        generatedDamageInfo._popFrontShields = _popFrontShields;
        generatedDamageInfo._isChargedAttack = _isChargedAttack;

        // Each element effect contributes its status data at scalar 1, its flat damage, and a
        // damage type appended after the template's own types.
        for (int i = 0; i < _elementEffects.Count; ++i)
        {
            generatedDamageInfo._statusEffects.Add(_elementEffects[i]._statusEffectToInflict.GenerateStatusEffectData(forward));
            generatedDamageInfo._damageValue += _elementEffects[i]._addedDamageValue;
            generatedDamageInfo._damageTypes.Add(_elementEffects[i]._effectDamageType);
        }

        for (int i = 0; i < _statusEffects.Count; ++i)
        {
            // Only knockback entries take the per-hit knockback scalar; every other effect is
            // generated with 1.
            generatedDamageInfo._statusEffects.Add(_statusEffects[i].GenerateStatusEffectData(forward, (_statusEffects[i]._effectType == StatusEffects.Knockback) ? knockbackScalar : 1f));
        }

        generatedDamageInfo._shieldDamageModifier = _shieldDamageModifier;
        generatedDamageInfo._bodyDamageModifier = _bodyDamageModifier;
        generatedDamageInfo._bugDamageModifier = _bugDamageModifier;

        return generatedDamageInfo;
    }

    /// <summary>
    /// The first lookup of an effect scans the list and caches the first matching entry, or null
    /// when none matches. Later calls for the same effect, hit or miss, are a dictionary read. Only
    /// _statusEffects are searched.
    /// </summary>
    public StatusEffectDamageData LookupStatusEffect(StatusEffects effect)
    {
        if(_cachedStatusEffectLookups.ContainsKey((int)effect) == false)
        {
            // The null placeholder goes in before the scan so that a miss is remembered too.
            _cachedStatusEffectLookups.Add((int)effect, null);

            for(int i = 0; i < _statusEffects.Count; ++i)
            {
                if(_statusEffects[i]._effectType == effect)
                {
                    _cachedStatusEffectLookups[(int)effect] = _statusEffects[i];
                    break;
                }
            }
        }

        return _cachedStatusEffectLookups[(int)effect];
    }
}

/// <summary>
/// A designer-configured extra on a DirectDamage. When a DamageInfo is generated, its status entry
/// becomes effect data, its flat damage is added unscaled and its damage type is appended.
/// </summary>
[Serializable]
public class ElementEffect
{
    public float _addedDamageValue;
    public StatusEffectDamageData _statusEffectToInflict;
    public DamageTypes _effectDamageType;
}

/// <summary>
/// Serializable description of one status effect, which GenerateStatusEffectData turns into a
/// per-hit effect object of the matching type.
/// </summary>
[Serializable]
public class StatusEffectDamageData
{
    public string _lookupName;

    public StatusEffects _effectType;
    public float _effectLifetime;
    public float _inflictChance;

    // Used by some effects
    public float _percentHealthDamagePerSecond;
    /// <summary>
    /// Scalar magnitude; it becomes a vector only when it is multiplied by the hit direction during
    /// generation.
    /// </summary>
    public float _knockbackForce;

    /// <summary>
    /// Paired by index with _addedImpactValues; both must be non-null for any tag impacts to be
    /// produced.
    /// </summary>
    public string[] _addedImpactTags;
    public float[] _addedImpactValues;

    /// <summary>
    /// Only the Frozen output reads these three multipliers. CreateNewStatusEffect defaults them to
    /// 1, while entries made by the constructor alone leave them at 0 until ApplyFrozenModifiers
    /// runs.
    /// </summary>
    public float _moveSpeedModifier;
    public float _rotationSpeedModifier;
    public float _attackSpeedModifier;

    public StatusEffectDamageData() { }

    public StatusEffectDamageData(StatusEffects effect,
        float knockbackForce,
        float effectLifetime,
        float inflictChance,
        float damagePerSecond = 0f)
    {
        _effectType = effect;
        _knockbackForce = knockbackForce;
        _effectLifetime = effectLifetime;
        _inflictChance = inflictChance;
        _percentHealthDamagePerSecond = damagePerSecond;
    }

    public void ApplyFrozenModifiers(
        float moveSpeedModifier,
        float rotationSpeedModifier,
        float attackSpeedModifier)
    {
        _moveSpeedModifier = moveSpeedModifier;
        _rotationSpeedModifier = rotationSpeedModifier;
        _attackSpeedModifier = attackSpeedModifier;
    }

    /// <summary>
    /// impactScalar scales fire damage per second, the acid and gunk effect degree and the
    /// knockback vector; lifetimes and inflict chances are copied unscaled.
    /// </summary>
    public IStatusEffectInstanceData GenerateStatusEffectData(Vector3 normalizedDirection, float impactScalar = 1f)
    {
        List<StatusEffectImpactPerTag> tagImpacts = new List<StatusEffectImpactPerTag>();

        // Tag impacts are built once and shared by whichever output type is chosen, looping over
        // the length of the tags array.
        if(_addedImpactTags != null &&
            _addedImpactValues != null)
        {
            for(int i = 0; i < _addedImpactTags.Length; ++i)
            {
                StatusEffectImpactPerTag tagImpact = new StatusEffectImpactPerTag();
                tagImpact._tag = _addedImpactTags[i];
                tagImpact._addedImpactValue = _addedImpactValues[i];

                tagImpacts.Add(tagImpact);
            }
        }

        switch(_effectType)
        {
            // Lava, like any type without a case below, produces no effect data.
            case StatusEffects.Lava:
                return null;

            case StatusEffects.Fire:
                FireStatusEffectData fireData = FireStatusEffectData.NewObject();

                fireData._lifetime = _effectLifetime;
                fireData._percentHealthDamagePerSecond = _percentHealthDamagePerSecond * impactScalar;
                fireData._inflictChance = _inflictChance;
                fireData._statusEffectImpactsPerTag = tagImpacts;

                return fireData;

            case StatusEffects.Acid:
                AcidStatusEffectData acidData = AcidStatusEffectData.NewObject();

                acidData._lifetime = _effectLifetime;
                // Acid and gunk both use the glob gunk type, and they reuse the percentage-damage
                // field as their effect degree.
                acidData._gunkType = GunkTypes.Glob;
                acidData._effectDegree = _percentHealthDamagePerSecond * impactScalar;
                acidData._inflictChance = _inflictChance;
                acidData._statusEffectImpactsPerTag = tagImpacts;

                return acidData;

            case StatusEffects.Gunk:

                GunkStatusEffectData data = GunkStatusEffectData.NewObject();

                data._lifetime = _effectLifetime;
                data._gunkType = GunkTypes.Glob;
                data._effectDegree = _percentHealthDamagePerSecond * impactScalar;
                data._inflictChance = _inflictChance;
                data._statusEffectImpactsPerTag = tagImpacts;

                return data;

            case StatusEffects.Knockback:
                KnockbackStatusEffectData knockbackData = KnockbackStatusEffectData.NewObject();

                knockbackData._lifetime = _effectLifetime;
                // Direction (0, 0, 1), force 5 and impactScalar 2 give a knockback vector of (0,
                // 0, 10). Knockback sets no inflict chance.
                knockbackData._knockbackForce = (normalizedDirection * _knockbackForce) * impactScalar;
                knockbackData._statusEffectImpactsPerTag = tagImpacts;

                return knockbackData;

            case StatusEffects.Electrified:
                ElectrifiedStatusEffectData elecData = ElectrifiedStatusEffectData.NewObject();

                elecData._lifetime = _effectLifetime;
                elecData._inflictChance = _inflictChance;
                elecData._statusEffectImpactsPerTag = tagImpacts;

                return elecData;

            case StatusEffects.Frozen:
                FrozenStatusEffectData frozenData = FrozenStatusEffectData.NewObject();

                frozenData._lifetime = _effectLifetime;
                frozenData._inflictChance = _inflictChance;
                frozenData._statusEffectImpactsPerTag = tagImpacts;

                frozenData._moveSpeedModifier = _moveSpeedModifier;
                frozenData._rotationSpeedModifier = _rotationSpeedModifier;
                frozenData._attackSpeedModifier = _attackSpeedModifier;

                return frozenData;

            case StatusEffects.Stun:
                StunStatusEffectData stunData = StunStatusEffectData.NewObject();

                stunData._lifetime = _effectLifetime;
                stunData._inflictChance = _inflictChance;
                stunData._statusEffectImpactsPerTag = tagImpacts;

                return stunData;
        }

        return null;
    }
}
