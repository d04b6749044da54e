/*
 * Owns one status-effect handler object per configured effect type and drives those handlers from
 * the managed update loops. Start builds each handler with Activator from the type that
 * GetTypeOfStatusEffect picks, gives it its StatusEffectProperties, and files it in the frame or
 * fixed dictionary according to IsFixed. A parallel key list is kept for each dictionary.
 * UpdateManaged and FixedUpdateManaged tick the handlers while isActive is set, passing the damage
 * module's entity. InflictStatusEffect rolls inflict and resist chances against a handler's
 * properties. ApplyStatTable refreshes those properties from the entity's stat table and runs
 * again whenever the entity signals a stat change.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageModuleStatusEffectHandler : MonoBehaviour, MonoBehaviourUpdateManager.IFixedUpdateReceiver, MonoBehaviourUpdateManager.IUpdateReceiver
{
    /// <summary>
    /// Cached once per type so ReapplyEffects can walk every enum value without calling
    /// Enum.GetValues on each call.
    /// </summary>
    private static StatusEffects[] _statusEffectsEnumValues = (StatusEffects[])System.Enum.GetValues((typeof(StatusEffects)));

    /// <summary>
    /// Configured effect list. Start builds a handler only for entries whose type
    /// GetTypeOfStatusEffect maps, and a repeated effect type would make Dictionary.Add throw.
    /// </summary>
    public StatusEffectProperties[] _handledStatusEffects;
    public bool isActive;

    private const string _kLifetimeScalarAppend = "EffectLifetimeScalar";
    private const string _kResistChanceAppend = "EffectResistChance";

    /// <summary>
    /// Keyed by the int value of StatusEffects. Frame handlers tick in UpdateManaged with
    /// Time.deltaTime and fixed handlers tick in FixedUpdateManaged with Time.fixedDeltaTime; Start
    /// puts each effect type in at most one of the two, as chosen by IsFixed.
    /// </summary>
    private Dictionary<int, IStatusEffectHandler> _activeFrameEffects = new Dictionary<int, IStatusEffectHandler>();
    private Dictionary<int, IStatusEffectHandler> _activeFixedEffects = new Dictionary<int, IStatusEffectHandler>();
    /// <summary>
    /// These key lists mirror the dictionaries so the update loops can index by position instead of
    /// enumerating a dictionary. Start is the only place that fills them.
    /// </summary>
    private List<int> _activeFrameEffectsKeys = new List<int>();
    private List<int> _activeFixedEffectsKeys = new List<int>();
    protected DamageModule _damageModule;

    /// <summary>
    /// Moves the ApplyStatTable subscription from the old entity to the new one, so only the
    /// current entity's stat-change event calls back here. A null module or entity leaves nothing
    /// subscribed.
    /// </summary>
    public DamageModule damageModule
    {
        get { return _damageModule; }
        set
        {
            if (_damageModule != null && _damageModule.entity != null)
                _damageModule.entity.onStatTableDidChange -= ApplyStatTable;

            _damageModule = value;

            if (_damageModule != null && _damageModule.entity != null)
                _damageModule.entity.onStatTableDidChange += ApplyStatTable;
        }
    }

    public MonoBehaviour receiver { get { return this; } }

    /// <summary>
    /// Registration follows the enabled state, so a disabled component gets no managed update calls
    /// at all. isActive is a separate gate checked inside those calls.
    /// </summary>
    public void OnEnable()
    {
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    /// <summary>
    /// Handlers must exist before ApplyStatTable runs, because it writes into the _properties of
    /// handlers it looks up by effect type.
    /// </summary>
    private void Start()
    {
        foreach (var property in _handledStatusEffects)
        {
            if (GetTypeOfStatusEffect(property._effectType) != null)
            {
                if (IsFixed(property._effectType))
                {
                    // The new handler is handed the configured properties entry; later writes from
                    // ApplyStatTable go through this handler's _properties.
                    _activeFixedEffects.Add((int)property._effectType, System.Activator.CreateInstance(GetTypeOfStatusEffect(property._effectType)) as IStatusEffectHandler);
                    _activeFixedEffects[(int)property._effectType]._properties = property;
                    _activeFixedEffectsKeys.Add((int)property._effectType);
                }
                else
                {
                    _activeFrameEffects.Add((int)property._effectType, System.Activator.CreateInstance(GetTypeOfStatusEffect(property._effectType)) as IStatusEffectHandler);
                    _activeFrameEffects[(int)property._effectType]._properties = property;
                    _activeFrameEffectsKeys.Add((int)property._effectType);
                }
            }
        }

        // This needs to be here to make sure that either Awake or Start is called first for any status effect handler.
        // Because of this, we specifically cannot call ApplyStatTable in Awake.
        // We have to perform this call here, prior to the ship WHICH APPLIES THE STAT TABLE IN ON AWAKE, even though Awake normally calls earlier than Start.
        ApplyStatTable();
        // Removing before adding leaves a single subscription, even if the damageModule setter has
        // already added one.
        _damageModule.entity.onStatTableDidChange -= ApplyStatTable;
        _damageModule.entity.onStatTableDidChange += ApplyStatTable;
    }

    /// <summary>
    /// Only Knockback runs on the physics step; every other type mapped by GetTypeOfStatusEffect
    /// ticks once per frame.
    /// </summary>
    private bool IsFixed(StatusEffects effectType)
    {
        switch (effectType)
        {
            case StatusEffects.Knockback:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Each frame handler receives the module's entity and Time.deltaTime, in the order the effects
    /// were listed in _handledStatusEffects.
    /// </summary>
    public void UpdateManaged()
    {
        if (!isActive)
            return;

        float deltaTime = Time.deltaTime;

        // Frame-dependent updates.
        for (var i = 0; i < _activeFrameEffectsKeys.Count; i++)
        {
            int key = _activeFrameEffectsKeys[i];
            _activeFrameEffects[key].UpdateStatusEffect(damageModule.entity, deltaTime);
        }
    }

    /// <summary>
    /// Same pattern as UpdateManaged, but only for physics-step handlers and using
    /// Time.fixedDeltaTime.
    /// </summary>
    public void FixedUpdateManaged()
    {
        if (!isActive)
            return;

        float fixedDeltaTime = Time.fixedDeltaTime;

        // Fixed updates.
        for (var i = 0; i < _activeFixedEffectsKeys.Count; i++)
        {
            int key = _activeFixedEffectsKeys[i];
            _activeFixedEffects[key].UpdateStatusEffect(damageModule.entity, fixedDeltaTime);
        }
    }

    /// <summary>
    /// Returns true only when a handler applied the effect, and in that case marks the effect data
    /// as processing; DamageInfo.ObjectPoolRecycle skips recycling data marked this way. The
    /// inflict roll fails outright while the module's invincibility toggle is on. Example: with
    /// InflictChance 0.3 and _resistChance 0.2, an inflict roll of 0.1 lands unless the separate
    /// resist roll is below 0.2. A resisted roll shows a popup, and both resisted and failed rolls
    /// trigger the droid resist effect. An effect type with no handler returns false with no
    /// feedback.
    /// </summary>
    public bool InflictStatusEffect(IStatusEffectInstanceData effect, Entity entity)
    {
        if (effect == null)
            return false;

        if (_activeFrameEffects == null)
            return false;

        // Rolled once, before the handler lookup. Random.value lies in the range 0 to 1, so an
        // InflictChance of 0 never inflicts.
        bool shouldInflict = !damageModule.IsInvincibleToggled && Random.value < effect.InflictChance;

        if (_activeFrameEffects.ContainsKey((int)effect._type))
        {
            // The resist roll is made even when shouldInflict is already false, so a resist popup
            // can appear for an effect that would not have landed anyway.
            bool resisted = Random.value < _activeFrameEffects[(int)effect._type]._properties._resistChance;

            if (shouldInflict && !resisted)
            {
                _activeFrameEffects[(int)effect._type].ApplyStatusEffect(effect, entity);
                effect.processing = true;
                return true;
            }
            else if (resisted)
            {
                Singleton<PopupNumbersManager>.Instance.CreateResistPopupText(entity.body.transform.position, effect._type);
            }


            // trigger the resist effect whenever the status effect is not applied
            DroidEffectsHandler.TriggerEffect(entity, DroidAbilityType.ResistElementEffect, entity.transform);
        }
        else if (_activeFixedEffects.ContainsKey((int)effect._type))
        {
            // Same flow as the frame branch, applied to physics-step handlers such as Knockback.
            bool resisted = Random.value < _activeFixedEffects[(int)effect._type]._properties._resistChance;

            if (shouldInflict && !resisted)
            {
                _activeFixedEffects[(int)effect._type].ApplyStatusEffect(effect, entity);
                effect.processing = true;
                return true;
            }
            else if (resisted)
            {
                Singleton<PopupNumbersManager>.Instance.CreateResistPopupText(entity.body.transform.position, effect._type);
            }

            // trigger the resist effect whenever the status effect is not applied
            DroidEffectsHandler.TriggerEffect(entity, DroidAbilityType.ResistElementEffect, entity.transform);
        }

        return false;
    }

    /// <summary>
    /// Stun is checked first. When both Stun and Shockback handlers exist, only the Stun handler is
    /// asked to remove its stun.
    /// </summary>
    public void RemoveStunStatusEffect()
    {
        if (_activeFrameEffects.ContainsKey((int)StatusEffects.Stun))
            (_activeFrameEffects[(int)StatusEffects.Stun] as StunStatusEffect).RemoveStunStatusEffect(damageModule.entity);
        else if (_activeFrameEffects.ContainsKey((int)StatusEffects.Shockback))
            (_activeFrameEffects[(int)StatusEffects.Shockback] as ShockbackStatusEffect).RemoveStunStatusEffect(damageModule.entity);
    }

    /// <summary>
    /// Revises the duration of the current stun status effect.
    /// Note that the duration can be very short which may cause the stun to wear off after the current frame causing visual issues.
    /// </summary>
    public void ReviseStunStatusEffect(float revisedDuration, bool endWeakenedState = true)
    {
        // Uses the same Stun-before-Shockback order as RemoveStunStatusEffect.
        if (_activeFrameEffects.ContainsKey((int)StatusEffects.Stun))
            (_activeFrameEffects[(int)StatusEffects.Stun] as StunStatusEffect).ReviseStunStatusEffect(damageModule.entity, revisedDuration, endWeakenedState);
        else if (_activeFrameEffects.ContainsKey((int)StatusEffects.Shockback))
            (_activeFrameEffects[(int)StatusEffects.Shockback] as ShockbackStatusEffect).ReviseStunStatusEffect(damageModule.entity, revisedDuration, endWeakenedState);
    }

    /// <summary>
    /// Walks only the frame dictionary, so fixed-step handlers such as Knockback are not asked to
    /// remove anything.
    /// </summary>
    public void RemoveAllStatusEffects(Entity entity)
    {
        foreach (var effect in _activeFrameEffects)
        {
            effect.Value.RemoveStatusEffect(entity);
        }
    }

    /// <summary>
    /// Hands an impact of this unit to every handler; each decides what it does with it.
    /// </summary>
    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
        foreach (var effect in _activeFrameEffects)
        {
            effect.Value.OnCollisionNotification(otherCollider, impactMagnitude);
        }
        foreach (var effect in _activeFixedEffects)
        {
            effect.Value.OnCollisionNotification(otherCollider, impactMagnitude);
        }
    }

    /// <summary>
    /// Unlike IsWeakened, all three handlers are checked and their answers OR-ed, so a stun from
    /// any one of Stun, Shockback or Electrified makes the unit stunned.
    /// </summary>
    public bool IsStunned()
    {
        bool stunned = _activeFrameEffects.ContainsKey((int)StatusEffects.Stun) && (_activeFrameEffects[(int)StatusEffects.Stun] as StunStatusEffect).IsStunned();
        stunned |= _activeFrameEffects.ContainsKey((int)StatusEffects.Shockback) && (_activeFrameEffects[(int)StatusEffects.Shockback] as ShockbackStatusEffect).IsStunned();
        stunned |= _activeFrameEffects.ContainsKey((int)StatusEffects.Electrified) && (_activeFrameEffects[(int)StatusEffects.Electrified] as ElectrifiedStatusEffect).IsStunned();

        return stunned;
    }

    /// <summary>
    /// Returns the Stun handler's answer whenever that handler exists, even if the answer is false.
    /// Shockback is consulted only on modules without a Stun handler.
    /// </summary>
    public bool IsWeakened()
    {
        if (_activeFrameEffects.ContainsKey((int)StatusEffects.Stun))
            return (_activeFrameEffects[(int)StatusEffects.Stun] as StunStatusEffect).IsWeakened();

        if (_activeFrameEffects.ContainsKey((int)StatusEffects.Shockback))
            return (_activeFrameEffects[(int)StatusEffects.Shockback] as ShockbackStatusEffect).IsWeakened();

        return false;
    }

    /// <summary>
    /// Having a handler is not enough. The effect counts as active only while its handler reports
    /// at least one running instance.
    /// </summary>
    public bool IsStatusEffectActive(StatusEffects effectType)
    {
        if (_activeFrameEffects.ContainsKey((int)effectType))
            return _activeFrameEffects[(int)effectType].GetActiveCount() > 0;

        if (_activeFixedEffects.ContainsKey((int)effectType))
            return _activeFixedEffects[(int)effectType].GetActiveCount() > 0;

        return false;
    }

    /// <summary>
    /// Effect types not listed here get no handler in Start, so InflictStatusEffect returns false
    /// for them.
    /// </summary>
    private System.Type GetTypeOfStatusEffect(StatusEffects effect)
    {
        switch (effect)
        {
            case StatusEffects.Gunk:
                return typeof(GunkStatusEffect);
            case StatusEffects.Knockback:
                return typeof(KnockbackStatusEffect);
            case StatusEffects.Stun:
                return typeof(StunStatusEffect);
            case StatusEffects.Fire:
                return typeof(FireStatusEffect);
            case StatusEffects.Acid:
                return typeof(AcidStatusEffect);
            case StatusEffects.Electrified:
                return typeof(ElectrifiedStatusEffect);
            case StatusEffects.Frozen:
                return typeof(FrozenStatusEffect);
            case StatusEffects.Shockback:
                return typeof(ShockbackStatusEffect);
            default:
                return null;
        }
    }

    /// <summary>
    /// Overwrites the lifetime scalar and resist chance for Fire, Frozen, Electrified and Stun with
    /// values from the entity's stat table; other configured types keep their serialized values.
    /// Runs from Start and on every onStatTableDidChange, so the handlers follow the latest table.
    /// </summary>
    protected virtual void ApplyStatTable()
    {
        if (damageModule && damageModule.entity)
        {
            foreach (var property in _handledStatusEffects)
            {
                switch (property._effectType)
                {
                    case StatusEffects.Fire:
                        _activeFrameEffects[(int)property._effectType]._properties._lifetimeScalar = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistFireEffectTimeModifier);
                        _activeFrameEffects[(int)property._effectType]._properties._resistChance = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistFireEffectChance);
                        break;
                    case StatusEffects.Frozen:
                        _activeFrameEffects[(int)property._effectType]._properties._lifetimeScalar = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistFrozenEffectTimeModifier);
                        _activeFrameEffects[(int)property._effectType]._properties._resistChance = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistFrozenEffectChance);
                        break;
                    case StatusEffects.Electrified:
                        _activeFrameEffects[(int)property._effectType]._properties._lifetimeScalar = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistElecEffectTimeModifier);
                        _activeFrameEffects[(int)property._effectType]._properties._resistChance = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistElecEffectChance);
                        break;
                    case StatusEffects.Stun:
                        _activeFrameEffects[(int)property._effectType]._properties._lifetimeScalar = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistStunEffectTimeModifier);
                        _activeFrameEffects[(int)property._effectType]._properties._resistChance = damageModule.entity.statTable.GetFloat(EntityStatKeys.ResistStunEffectChance);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Walks effect types in enum order rather than configuration order, asking each existing
    /// handler to reapply its active effects to the given entity.
    /// </summary>
    public void ReapplyEffects(Entity entity)
    {
        for (int i = 0; i < _statusEffectsEnumValues.Length; ++i)
        {
            if (_activeFrameEffects.ContainsKey((int)_statusEffectsEnumValues[i]))
                _activeFrameEffects[(int)_statusEffectsEnumValues[i]].ReapplyActiveEffects(entity);
            else if (_activeFixedEffects.ContainsKey((int)_statusEffectsEnumValues[i]))
                _activeFixedEffects[(int)_statusEffectsEnumValues[i]].ReapplyActiveEffects(entity);
        }
    }
}
