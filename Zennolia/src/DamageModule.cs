/*
 * Tracks an entity's health, queues incoming hits and applies them once per late update, then
 * reports the results to shields, HUD, camera, rumble, audio and gameplay events. Callers hand
 * DamageInfo objects to DealDamage, which stores one per damage ID. LateUpdateManaged drains that
 * store through ApplyDamageInfos, which scales each hit by resistances, splits it between shields
 * and health, applies status effects and recycles it. Any change to health ends in CheckHealth. It
 * either hands death to the death system's TryContinue, which calls back into
 * CheckHealthNoContinue, or clamps health and switches the threshold-based damage-state particles.
 * Attach, Detach and the Background module state add or remove the damage colliders, the pickup
 * registration and the status effect handler together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using CustomExtensions;
using Valrinix;

/// <summary>
/// Because it implements the late-update receiver, all queued damage is applied in one batch per
/// frame rather than at the moment each hit arrives, as long as OnEnable has registered it with the
/// update manager.
/// </summary>
public class DamageModule : Module, IDamageModule, ICollisionEnterDetailed, IPickupReceiver, IStunnedProperties, MonoBehaviourUpdateManager.ILateUpdateReceiver
{
    /// <summary>
    /// One visual damage stage. When health falls past its threshold, CheckDamageState activates
    /// it, which spawns its particles and plays its sound. When health climbs back above the
    /// threshold, the stage is deactivated and its tracked particles are removed.
    /// </summary>
    [Serializable]
    public class DamageEffects
    {
        /// <summary>
        /// Set and cleared only by CheckDamageState and AddModuleState. While it is true,
        /// CheckDamageState does not re-enter the stage, so its particles are not spawned a second
        /// time.
        /// </summary>
        [HideInInspector()] public bool _activated;
        /// <summary>
        /// Read as a fraction in percentage mode and as raw health in absolute mode. In percentage
        /// mode a value of 0.5 matches at 49 of 100 health but not at 50, because the test is
        /// strictly less-than. In absolute mode a value of 50 already matches at exactly 50,
        /// because that test is less-or-equal.
        /// </summary>
        public float _healthPercent;
        /// <summary>
        /// Spawned at random mount points only when the stage is entered with createInitialEffect
        /// true. RemoveModuleState and Detach re-enter stages with it false, so these are skipped
        /// there.
        /// </summary>
        public GameObject[] _initialDamageParticles;
        /// <summary>
        /// Each prefab goes to the damaged collider's own damage points when that collider has any.
        /// Otherwise it goes to a random DamagePoint socket of the body. Instances placed on the
        /// collider are not added to _curParticles.
        /// </summary>
        public GameObject[] _healthDamageParticles;
        /// <summary>
        /// Holds the instances that AddDamageEffect spawned for this stage.
        /// EndCurrentParticlesGracefully returns them to the pool and empties the list.
        /// </summary>
        [HideInInspector()] public List<GameObject> _curParticles;
        /// <summary>
        /// Played when the stage is entered and stopped when it is left.
        /// </summary>
        public AudioSourceClipReference _healthDamageSound;
    }

    /// <summary>
    /// Selects how DamageEffects._healthPercent is compared: against healthPercentage, or against
    /// currentEffectiveHealth in health points.
    /// </summary>
    public enum DamageStateModes
    {
        percentage = 0,
        absolute = 1,
    }

    /// <summary>
    /// A single static DummyDamageModule instance held in a field shared by every DamageModule.
    /// </summary>
    public static IDamageModule dummyModule = new DummyDamageModule();
    /// <summary>
    /// True only between ToggleInvincible(true) and ToggleInvincible(false). While it is set,
    /// SetInvincible(false) returns early and mercy expiry is skipped.
    /// </summary>
    public bool IsInvincibleToggled { get { return _isInvincibleToggled; } }
    /// <summary>
    /// OnCollisionEnter ignores collisions with this entity's damage colliders, so something thrown
    /// does not take collision damage from the one who threw it.
    /// </summary>
    public Entity LastThrownByEntity
    {
        get => _lastThrownByEntity;
        set => _lastThrownByEntity = value;
    }

    /// <summary>
    /// Fraction of max health below which CheckHealth calls the passives controller's
    /// OnReachLowHealth. With 0.3 and 100 max health, it fires at 29 health but not at 30. It also
    /// fires at exactly 1 health whatever the fraction.
    /// </summary>
    public float lowLifeInvincibleHealthThreshold = 0.3f;
    /// <summary>
    /// When false, a lethal hit that asks for self-destruct goes straight to the normal death path
    /// instead of starting SelfDestructSequence.
    /// </summary>
    public bool selfDestructable = true;
    /// <summary>
    /// When false, ProcessFriendlyFire sets to zero any damage whose dealing object carries the
    /// same faction as this entity.
    /// </summary>
    public bool allowFriendlyFire = true;

    protected bool _isInvincibleToggled;
    /// <summary>
    /// Loaded from the stat table by ApplyStatTable. While it is true, SetInvincible forces
    /// invincible to true and ignores the requested state.
    /// </summary>
    protected bool _isStatTableInvincible;
    public Entity _lastThrownByEntity;

    #region INSPECTOR_FIELDS
    #region DAMAGE FIELDS
    /// <summary>
    /// Seconds of invincibility granted after a hit when invincibleAfterHit is set. The expiry time
    /// is stored in _mercyInvincibilityExpireTime, and UpdateInvincibleStatus lifts it.
    /// </summary>
    public float mercyInvincibleDuration;
    public bool invincibleAfterHit;
    public float lastChanceHitPointActivationPercent;
    /// <summary>
    /// When set, any DamageInfo flagged as a charged attack drains all remaining health in
    /// DealDamageToHealth, as an instant kill does.
    /// </summary>
    public bool _canBeDestroyedByChargedAttack;

    /// <summary>
    /// Overwritten from the stat table by every ApplyStatTable call, so values set in the inspector
    /// only last until then. ApplyDamageResistances maps Impact damage to melee, Laser to
    /// projectile, Explosion to missile and Bug to bug. Each value is a fraction subtracted from 1.
    /// </summary>
    public float _meleeAttackResistance;
    public float _projectileAttackResistance;
    public float _missileAttackResistance;
    public float _bugAttackResistance;

    /// <summary>
    /// When set, ValidKnockbackTypes passes only DamageInfos that carry at least one of
    /// validKnockbackTypes. ApplyDamageInfos recycles every status effect instance of a DamageInfo
    /// that fails this check.
    /// </summary>
    public bool limitKnockbackByDamageType;
    public DamageTypes[] validKnockbackTypes;

    /// <summary>
    /// Camera shake is added only for non-Sustained hits to health. Intensity is the min and max
    /// values blended by cameraShakeIntensityCurve at damage divided by maxHealth. The result is
    /// then scaled by lowHealthShakeScalar, blended by scalarCurve at the remaining health
    /// fraction.
    /// </summary>
    public bool enableCameraShake;
    public float minHealthDamageCameraShake;
    public float maxHealthDamageCameraShake;
    public AnimationCurve cameraShakeIntensityCurve;
    public float healthDamageShakeDuration;
    /// <summary>
    /// The same blend of 1 to this value also multiplies healthDamageShakeDuration. A curve that
    /// rises at low health fractions therefore makes shakes both stronger and longer.
    /// </summary>
    public float lowHealthShakeScalar;
    public AnimationCurve scalarCurve;

    /// <summary>
    /// When set, UpdateDamageNumbers and IncreaseHealth create popup numbers. _inertDamageNumbers
    /// switches health-damage popups from the NormalDamage type to the EnemyTakeDamage type.
    /// </summary>
    public bool _showDamageNumbers;
    public bool _inertDamageNumbers;

    /// <summary>
    /// Rumble mirrors the camera shake formula, using the min and max rumble values,
    /// rumbleIntensityCurve and rumbleScalarCurve. Unlike the shake, it is not skipped for
    /// Sustained damage.
    /// </summary>
    public bool enableControllerRumble;
    public float minHealthDamageRumble;
    public float maxHealthDamageRumble;
    public AnimationCurve rumbleIntensityCurve;
    public float healthDamageRumbleDuration;
    public float lowHealthRumbleScalar;
    public AnimationCurve rumbleScalarCurve;

    public DamageStateModes damageStateMode;

    /// <summary>
    /// CheckDamageState walks this array in order and stops at the first stage whose threshold is
    /// met. Later stages are neither entered nor cleared. In percentage mode, listing the lowest
    /// thresholds first makes the most severe matching stage win.
    /// </summary>
    [SharedComponentMember()] public DamageEffects[] _damageStates = new DamageEffects[0];
    /// <summary>
    /// The stage entered most recently. CheckDamageState deactivates it before entering another,
    /// and AddModuleState clears its _activated flag when the module goes to the background.
    /// </summary>
    [HideInInspector()] public DamageEffects _curDamageEffect;
    /// <summary>
    /// Played by DealDamageToHealth for Laser, Impact or Bug damage, at most once per
    /// _minTimeBetweenDamageSounds.
    /// </summary>
    public AudioClipReference _laserDamageSound;

    /// <summary>
    /// Sampled by SelfDestructSequence at the fraction of time remaining. Together with the time
    /// left, it sets how long the model stays visible between blinks.
    /// </summary>
    public AnimationCurve selfDestructBlinkCurve;
    public DamageExplosionBase selfDestructExplosion;
    public GameObject selfDestructEffect;
    public GameObject selfDestructExplosionEffect;
    #endregion

    #endregion
    #region INTERNAL_FIELDS
    /// <summary>
    /// Found on the same GameObject in Awake. CheckHealth, OnCollisionEnter and
    /// SelfDestructSequence call it without a null check.
    /// </summary>
    protected UnitDeathBase _deathSystem;
    private CollisionDamageHandler _collisionHandler;
    private DamageModuleStatusEffectHandler _statusEffectHandler;
    /// <summary>
    /// True while ApplyDamageInfos is enumerating _currentDamageInfos. DealDamage then appends to
    /// _pendingDamageInfos, because adding to a Dictionary during its foreach would throw an
    /// InvalidOperationException.
    /// </summary>
    protected bool _processingDamage;
    protected ShipShields _shipShields;
    #endregion
    #region PROTECTED_FIELDS
    /// <summary>
    /// Keyed by _damageID, so one DamageInfo per ID is applied per late update. A repeat ID is
    /// recycled unless it is preprocessed and the stored one is not, in which case it replaces the
    /// stored one.
    /// </summary>
    protected Dictionary<int, DamageInfo> _currentDamageInfos = new Dictionary<int, DamageInfo>();
    /// <summary>
    /// Hits that arrived while ApplyDamageInfos was running. LateUpdateManaged feeds them back
    /// through DealDamage after the pass.
    /// </summary>
    protected List<DamageInfo> _pendingDamageInfos = new List<DamageInfo>();
    protected bool _alive = true;
    /// <summary>
    /// Starts at MaxValue so UpdateInvincibleStatus never expires invincibility before a mercy hit
    /// has set a real expiry time.
    /// </summary>
    protected float _mercyInvincibilityExpireTime = float.MaxValue;
    protected float _lowLifeInvincibleCooldownExpireTime = float.MinValue;
    /// <summary>
    /// Armor parts registered by RegisterShieldCollider. A hit with _popShields turns their
    /// colliders off. The ones operating as ship shields also feed shieldPercentage.
    /// </summary>
    public HashSet<ArmorBase> _shieldColliders = new HashSet<ArmorBase>();
    /// <summary>
    /// Multiplier per damage type, equal to 1 minus the sum of all source amounts for that type.
    /// ProcessDamage applies it before the stat-table resistances.
    /// </summary>
    private Dictionary<DamageTypes, float> _damageResistances = new Dictionary<DamageTypes, float>();
    /// <summary>
    /// Source amounts per damage type, keyed by source name. AddDamageResistance ignores a second
    /// amount for a source key that is already present.
    /// </summary>
    private Dictionary<DamageTypes, Dictionary<string, float>> _damageResistanceSources = new Dictionary<DamageTypes, Dictionary<string, float>>();
    /// <summary>
    /// Rebuilt from the DamagePoint sockets by SetupSocketConnections. When it is empty,
    /// AddDamageEffect spawns nothing.
    /// </summary>
    private List<Transform> _damageMountPoints = new List<Transform>();
    /// <summary>
    /// Picked in order from the hit's originator, then its dealing entity, then the Entity
    /// component on its dealing object. On death, this entity's passives receive OnKillEntity and
    /// its brain is told about the destroyed object.
    /// </summary>
    [HideInInspector()] public Entity lastEntityToDealDamage;
    /// <summary>
    /// Cleared at the start of every LateUpdateManaged and set by DealDamageToHealth. It therefore
    /// holds the point of the last health hit from the latest batch, or null when that batch hit
    /// nothing.
    /// </summary>
    public Vector3? lastPointOfDamage;
    /// <summary>
    /// When true, CheckHealth never starts death handling, even though curHealth may drop to zero
    /// or below.
    /// </summary>
    protected bool _unkillable;
    /// <summary>
    /// These three flags and _greatestFrameDamage cover one damage-number window. They are set by
    /// ApplyDamageInfos and cleared by UpdateDamageNumbers once the window is older than
    /// _delayDamageNumberInterval.
    /// </summary>
    protected bool _tookDamage;
    protected bool _tookHealthDamage;
    protected bool _tookShieldDamage;
    /// <summary>
    /// Largest total damage from a single DamageInfo in the current window. Only that hit's
    /// direction is kept for the popup.
    /// </summary>
    protected float _greatestFrameDamage;
    protected Vector3 _incomingDamageDirection;
    /// <summary>
    /// Set when the first hit of a window lands, while _tookDamage is still false. Later hits in
    /// the same window leave it unchanged.
    /// </summary>
    protected float _timeOfDamageStart;
    /// <summary>
    /// Preferred target of the Damaged trigger. The plain Animation on the same socket is looked up
    /// only when no sequencer is found.
    /// </summary>
    private BodyAnimationSequencer _animationSequencer;
    private Animation _simpleAnimator;
    /// <summary>
    /// Each hit overwrites these values instead of adding to them. The popup therefore shows the
    /// last hit of the window, not the window's total.
    /// </summary>
    protected float _damageDealtToShields;
    protected float _damageDealtToHealth;
    protected bool _criticalHitReceived;

    /// <summary>
    /// Starts at MinValue so the first qualifying hit always passes the sound throttle.
    /// </summary>
    private float _lastDamageSoundPlaytime = float.MinValue;
    public float _minTimeBetweenDamageSounds = 0.15f;
    /// <summary>
    /// Seconds a damage window stays open before UpdateDamageNumbers shows one popup and clears the
    /// window flags.
    /// </summary>
    protected float _delayDamageNumberInterval = 0.1f;
    #endregion
    protected float curHealth;
    protected float maxHealth;
    [HideInInspector()] public float maxShields;

    /// <summary>
    /// IsInvincible combines these two with OR. SetInvincible and the mercy timer change only
    /// invincible, so forcedInvincible stays as set from outside.
    /// </summary>
    public bool invincible;
    public bool forcedInvincible;

    /// <summary>
    /// One record per health hit, from RecordDamage. The list is handed to mission stats when the
    /// entity is killed and cleared by ResetModule.
    /// </summary>
    protected List<DamageRecord> damageRecords = new List<DamageRecord>();

    /// <summary>
    /// Links the sibling shield and status-effect components back to this module. Their own methods
    /// rely on that reference.
    /// </summary>
    protected virtual void Awake()
    {
        _deathSystem = GetComponent<UnitDeathBase>();
        _collisionHandler = GetComponent<CollisionDamageHandler>();
        _shipShields = GetComponent<ShipShields>();
        if (_shipShields)
        {
            _shipShields.damageModule = this;
        }
        _statusEffectHandler = GetComponent<DamageModuleStatusEffectHandler>();
        if (_statusEffectHandler)
        {
            _statusEffectHandler.damageModule = this;
        }
    }
    public override void OnDestroy()
    {
        base.OnDestroy();

        if (_quit == true)
        {
            return;
        }
    }

    /// <summary>
    /// Health is set after ResetModule and before ApplyStatTable. A player resumes with its stored
    /// ship health, while others start full. With a whole-number MaxHealth stat, ApplyStatTable
    /// finds a difference of zero and keeps that stored value. A fractional stat such as 99.5
    /// rounds to 100, which gives a positive difference and refills health to 100.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        ResetModule();
        maxHealth = entity.statTable.GetFloat(EntityStatKeys.MaxHealth);
        curHealth = entity is PlayerEntity ? Shell.ServicesManager.playerDataService.GetCurrentShipHealth() : maxHealth;
        ApplyStatTable();

        if (ObjectInfoManager.LogInfo == true)
        {
            SetupObjectInfo();
        }
    }

    /// <summary>
    /// Adds a debug info item whose text UpdateHealthInfo refreshes with health and shield values.
    /// </summary>
    public void SetupObjectInfo()
    {
        ObjectInfoItem healthItem = new ObjectInfoItem();
        healthItem.UpdateItemCallback += UpdateHealthInfo;
        Singleton<ObjectInfoManager>.Instance.AddInfoItem(entity.gameObject, healthItem);
    }

    protected virtual void UpdateHealthInfo(ObjectInfoItem healthInfo)
    {
        healthInfo.itemText = $"H: {currentEffectiveHealth} / S: {currentShields}";
    }

    /// <summary>
    /// Attach and Initialize both run ResetModule, so colliders, pickups and status effects are
    /// wired again on either path.
    /// </summary>
    public override void Attach()
    {
        base.Attach();
        ResetModule();
    }

    /// <summary>
    /// Revives the module: it registers for health pickups, raises OnEnableEffects, wires the
    /// sockets, marks the entity alive, re-enables status effects and clears the damage history.
    /// </summary>
    protected virtual void ResetModule()
    {
        entity.brain.RegisterPickupReceiver(this, PickupType.health);
        if (OnEnableEffects != null)
        {
            OnEnableEffects();
        }

        SetupSocketConnections();

        _alive = true;

        if (_statusEffectHandler)
        {
            _statusEffectHandler.isActive = true;
        }

        damageRecords.Clear();
    }
    /// <summary>
    /// Enables and registers each DamageCollider socket so its collisions reach OnCollisionEnter.
    /// It finds the animators for the Damaged reaction and refreshes the particle mount points. It
    /// finally asks the collision handler to initialise and attach its effects.
    /// </summary>
    private void SetupSocketConnections()
    {
        foreach (Socket damageSocket in entity.body.GetSockets(Socket.InputType.DamageCollider))
        {
            damageSocket.GetComponent<DamageCollider>().colliderEnabled = true;
            entity.RegisterCollider(damageSocket.GetComponent<Collider>(), this, Entity.CollisionType.OnEnter);
        }

        var sockets = entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer);
        if (sockets.Count > 0)
        {
            // Only the first BodyAnimationSequencer socket is used. If it has no sequencer
            // component, the Animation on that same socket is tried instead.
            _animationSequencer = sockets[0].GetComponent<BodyAnimationSequencer>();
            if (_animationSequencer == null)
            {
                _simpleAnimator = sockets[0].GetComponent<Animation>();
            }
        }

        _damageMountPoints.Clear();
        foreach (Socket damageMountSocket in entity.body.GetSockets(Socket.InputType.DamagePoint))
        {
            _damageMountPoints.Add(damageMountSocket.transform);
        }

        if (_collisionHandler)
        {
            _collisionHandler.Init();
            _collisionHandler.AttachCollisionEffects();
        }
    }
    /// <summary>
    /// Undoes ResetModule and SetupSocketConnections. It also stops every coroutine on this
    /// component, which includes a running self-destruct or throttled voice line. Health is then
    /// reset to max and the damage stages rechecked, so the module holds full health when attached
    /// again.
    /// </summary>
    public override void Detach()
    {
        base.Detach();
        entity.brain.DeregisterPickupReceiver(this, PickupType.health);
        if (_collisionHandler)
        {
            _collisionHandler.DetachCollisionEffects();
        }
        if (_statusEffectHandler)
        {
            _statusEffectHandler.isActive = false;
        }
        foreach (Socket damageSocket in entity.body.GetSockets(Socket.InputType.DamageCollider))
        {
            damageSocket.GetComponent<DamageCollider>().colliderEnabled = false;
            entity.UnregisterCollider(damageSocket.GetComponent<Collider>(), this);
        }

        if (_shieldColliders.Count > 0)
        {
            _shieldColliders.Clear();
        }

        if (OnDisableEffects != null)
        {
            OnDisableEffects();
        }
        _animationSequencer = null;
        StopAllCoroutines();
        SetCurHealth(maxHealth);
        CheckDamageState(false, null);
    }

    /// <summary>
    /// Registration with the update manager is what makes LateUpdateManaged run. While the
    /// component is disabled, queued damage is not applied.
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
    /// Refreshes health and resistances from the stat table. New max health is rounded half away
    /// from zero, so 99.5 becomes 100. When max health rises, the gain is stored as
    /// overchargedHealth and health refills to max, unless an aura is changing stats. Going from
    /// 100 to 120 gives an overcharge of 20 and 120 health. When max health falls, health is only
    /// clamped and overchargedHealth keeps its old value.
    /// </summary>
    public override void ApplyStatTable()
    {
        if (entity)
        {
            float newMaxHealth = (float)System.Math.Round(entity.statTable.GetFloat(EntityStatKeys.MaxHealth), MidpointRounding.AwayFromZero);
            float difference = newMaxHealth - maxHealth;

            maxHealth = newMaxHealth;
            if (curHealth > maxHealth)
            {
                curHealth = maxHealth;
            }

            if (difference > 0)
            {
                overchargedHealth = difference;

                if (entity._statsBeingModifiedByAura == false)
                {
                    SetCurHealth(maxHealth);
                }
            }

            _meleeAttackResistance = entity.statTable.GetFloat(EntityStatKeys.ResistMeleeAttack);
            _projectileAttackResistance = entity.statTable.GetFloat(EntityStatKeys.ResistProjectileAttack);
            _missileAttackResistance = entity.statTable.GetFloat(EntityStatKeys.ResistMissileAttack);
            _bugAttackResistance = entity.statTable.GetFloat(EntityStatKeys.ResistBugAttack);

            _isStatTableInvincible = entity.statTable.GetBool(EntityStatKeys.Invincible);
            // Resets invincible to the stat-table value on every call. Any mercy or toggled
            // invincibility in effect is therefore dropped here.
            invincible = _isStatTableInvincible;

            if (_shipShields && !_entity._statsBeingModifiedByAura)
            {
                _shipShields.InitializeShields();
            }
        }
    }

    /// <summary>
    /// Background first checks that no module of the entity is Locked. This module becomes Locked
    /// on death, so a dead entity never goes to the background. Going to the background unregisters
    /// colliders and pickups, pauses status effects, clears the current stage flag and calls
    /// SetInvincible(false). That call keeps invincibility only when the stat table or a toggle
    /// holds it.
    /// </summary>
    public override void AddModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if ((moduleState & state) == 0 && entity.GetModulesWithState(ModuleStates.Locked).Count == 0)
                {
                    moduleState |= state;

                    entity.brain.DeregisterPickupReceiver(this, PickupType.health);
                    foreach (Socket damageSocket in entity.body.GetSockets(Socket.InputType.DamageCollider))
                    {
                        damageSocket.GetComponent<DamageCollider>().colliderEnabled = false;
                        entity.UnregisterCollider(damageSocket.GetComponent<Collider>(), this);
                    }
                    if (_statusEffectHandler)
                    {
                        _statusEffectHandler.isActive = false;
                    }
                    // The stage's particles are not ended here. Only its flag is cleared, so
                    // CheckDamageState re-enters it when the module returns from the background.
                    _curDamageEffect._activated = false;

                    if (OnDisableEffects != null)
                    {
                        OnDisableEffects();
                    }
                    SetInvincible(false);
                }
                break;

            case ModuleStates.RigidbodyOverride:
                if ((moduleState & state) == 0)
                {
                    moduleState |= state;
                }
                break;
        }
    }
    /// <summary>
    /// Reverses Background. CheckDamageState(false) runs while the current stage flag is clear, so
    /// it ends the stage's old particles and re-enters it with only its health-damage particles,
    /// not the initial burst. Invincibility is reapplied only if it survived the
    /// SetInvincible(false) call in AddModuleState.
    /// </summary>
    public override void RemoveModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if ((moduleState & state) != 0)
                {
                    moduleState &= ~state;

                    entity.brain.RegisterPickupReceiver(this, PickupType.health);
                    SetupSocketConnections();
                    CheckDamageState(false, null);
                    if (_shipShields)
                    {
                        _shipShields.ResetShieldEffects();
                    }
                    if (OnEnableEffects != null)
                    {
                        OnEnableEffects();
                    }

                    if (this.invincible)
                    {
                        SetInvincible(true);
                    }

                    if (_statusEffectHandler)
                    {
                        _statusEffectHandler.isActive = true;
                        _statusEffectHandler.ReapplyEffects(entity);
                    }
                }
                break;

            case ModuleStates.RigidbodyOverride:
                if ((moduleState & state) != 0)
                {
                    moduleState &= ~state;
                }
                break;
        }
    }

    public void RegisterShieldCollider(ArmorBase shieldCollider)
    {
        if (!_shieldColliders.Contains(shieldCollider))
        {
            _shieldColliders.Add(shieldCollider);
        }
    }
    public void DeregisterShieldCollider(ArmorBase shieldCollider)
    {
        if (_shieldColliders.Contains(shieldCollider))
        {
            _shieldColliders.Remove(shieldCollider);
        }
    }

    public float CurrentHealth => curHealth;
    public float MaxHealth => maxHealth;
    public float overchargedHealth { get; protected set; }
    public event Action OnTakeDamage;

    #region IDamageModule
    #region HEALTH/SHIELDS
    public float currentEffectiveHealth => curHealth;
    public float maximumHealth => maxHealth;
    /// <summary>
    /// Health missing from max. CheckHealth clamps overheal, so after a check this value is not
    /// negative.
    /// </summary>
    public float healthDamage => maximumHealth - curHealth;
    /// <summary>
    /// Float division, so a max health of zero yields NaN or infinity rather than an exception.
    /// </summary>
    public float healthPercentage => currentEffectiveHealth / maximumHealth;
    /// <summary>
    /// The base module never reports low health. Subclasses can override it.
    /// </summary>
    public virtual bool isLowHealth => false;

    public float currentShields => _shipShields != null ? _shipShields._curShield : 0f;
    public float maximumShields => _shipShields != null ? _shipShields.EffectiveMaxShields : 0f;
    public float maxShieldsSansOvercharged => _shipShields != null ? _shipShields._maxShield : 0f;
    /// <summary>
    /// Effective max shields minus base max shields.
    /// </summary>
    public float overchargedShieldsAmount => _shipShields != null ? _shipShields.EffectiveMaxShields - _shipShields._maxShield : 0f;
    /// <summary>
    /// Returns the higher of the ship shield fraction and the fraction of any armor operating as
    /// ship shields. With ship shields at 0.2 and such an armor at 0.6, it reports 0.6. With
    /// neither present, it reports 0.
    /// </summary>
    public float shieldPercentage
    {
        get
        {
            float percentage = 0f;
            if (_shipShields != null)
            {
                percentage = _shipShields.shieldPercentage;
            }

            foreach (ArmorBase armor in _shieldColliders)
            {
                if (armor.operateAsShipShields)
                {
                    percentage = Mathf.Max(percentage, armor.currentArmorPercent);
                }
            }

            return percentage;
        }
    }
    #endregion

    public event Action OnEnableEffects;
    public event Action OnDisableEffects;
    public event Action<Collision, Entity> OnCollisionEnterEvent;

    /// <summary>
    /// These toggle only colliderEnabled. The colliders stay registered with the entity, unlike
    /// Detach and Background, which also unregister them.
    /// </summary>
    public virtual void DisableDamageColliders()
    {
        foreach (Socket damageSocket in this.entity.body.GetSockets(Socket.InputType.DamageCollider))
        {
            damageSocket.GetComponent<DamageCollider>().colliderEnabled = false;
        }
    }
    public virtual void EnableDamageColliders()
    {
        foreach (Socket damageSocket in this.entity.body.GetSockets(Socket.InputType.DamageCollider))
        {
            damageSocket.GetComponent<DamageCollider>().colliderEnabled = true;
        }
    }

    /// <summary>
    /// Ignores null and only queues the hit; the numbers are applied later in LateUpdateManaged. A
    /// hit on an entity the player is grabbing is credited to the player. Two hits with ID 7 in one
    /// frame apply once: the second is recycled unless it is preprocessed and the first is not, in
    /// which case the first is recycled and replaced.
    /// </summary>
    public virtual void DealDamage(DamageInfo damage)
    {
        if (damage == null)
        {
            return;
        }

        Entity player = Singleton<LevelDirector>.Instance.GetPlayer();
        if (player && entity.IsGrabbedBy(player.gameObject))
        {
            damage._damageDealingEntity = player;
        }

        if (_processingDamage)
        {
            _pendingDamageInfos.Add(damage);
            return;
        }
        if (!_currentDamageInfos.ContainsKey(damage._damageID))
        {
            _currentDamageInfos.Add(damage._damageID, damage);
        }
        else if (damage._preProcessed && !_currentDamageInfos[damage._damageID]._preProcessed)
        {
            _currentDamageInfos[damage._damageID].Recycle();
            _currentDamageInfos[damage._damageID] = damage;
        }
        else 
        { 
            damage.Recycle();
        }
    }


    /// <summary>
    /// Uses only the first contact to find which of this body's damage colliders was hit.
    /// Collisions with the entity recorded in _lastThrownByEntity are skipped. Once the entity is
    /// dead, every collision goes to the death system instead, and only when a collision handler
    /// exists.
    /// </summary>
    public virtual void OnCollisionEnter(Collision collisionInfo)
    {
        if (_collisionHandler != null)
        {
            DamageCollider damageCollider = entity.body.FindDamageCollider(collisionInfo.contacts[0].thisCollider);

            if (damageCollider && _alive)
            {
                DamageCollider otherDamageCollider = collisionInfo.collider.GetComponent<DamageCollider>();
                // Resolves the other body's entity through its DamageCollider socket chain. The
                // result is null whenever any link is missing, for example when hitting plain
                // scenery.
                Entity damageCollidingEntity = otherDamageCollider != null && otherDamageCollider.socket != null && otherDamageCollider.socket.bodyModule != null && otherDamageCollider.socket.bodyModule.entity != null ? otherDamageCollider.socket.bodyModule.entity : null;

                if (_lastThrownByEntity == null || (_lastThrownByEntity && _lastThrownByEntity != damageCollidingEntity))
                {
                    _collisionHandler.ProcessCollision(collisionInfo, damageCollider, otherDamageCollider, damageCollidingEntity);

                    if (OnCollisionEnterEvent != null)
                    {
                        OnCollisionEnterEvent(collisionInfo, entity);
                    }
                }
            }

            if (_alive == false)
            {
                _deathSystem.OnCollision(collisionInfo);
            }
        }
    }
    public virtual void HandleDamageTriggerCollision(DamageCollider damageCollider, Collider otherCollider, GameObject otherObject)
    {
        if (_collisionHandler != null)
        {
            _collisionHandler.ProcessTriggerCollision(damageCollider, otherCollider, otherObject);
        }
    }
    /// <summary>
    /// Returns false with no status effect handler. Otherwise it returns what the handler reports,
    /// which ApplyDamageInfos uses to decide whether to keep or recycle the effect data.
    /// </summary>
    public virtual bool InflictStatusEffect(IStatusEffectInstanceData instanceData)
    {
        if (_statusEffectHandler)
        {
            return _statusEffectHandler.InflictStatusEffect(instanceData, entity);
        }
        return false;
    }

    public bool StatusEffectActive(StatusEffects statusEffect)
    {
        if (_statusEffectHandler != null)
        {
            return _statusEffectHandler.IsStatusEffectActive(statusEffect);
        }
        return false;
    }

    /// <summary>
    /// Adds the change without clamping first. CheckHealth then clamps anything above max, or
    /// starts death at zero or below.
    /// </summary>
    public virtual void UpdateHealth(float healthChange)
    {
        curHealth += healthChange;
        CheckHealth();
    }

    public virtual void SetUnkillable(bool state)
    {
        _unkillable = state;
    }
    #endregion

    #region IDamageModule_StunProperties
    public virtual bool IsStunned()
    {
        return _statusEffectHandler != null ? _statusEffectHandler.IsStunned() : false;
    }
    public virtual bool IsWeakened()
    {
        return _statusEffectHandler != null ? _statusEffectHandler.IsWeakened() : false;
    }
    /// <summary>
    /// Non-null only while stunned or weakened and while some entity was recorded as the last one
    /// to deal damage.
    /// </summary>
    public GameObject stunInflicter
    {
        get
        {
            if (this.IsWeakened() || this.IsStunned())
            {
                if (lastEntityToDealDamage)
                {
                    return lastEntityToDealDamage.gameObject;
                }
            }
            return null;
        }
    }
    public void ReleaseStun()
    {

    }
    #endregion

    /// <summary>
    /// Removes the spawned particles of every stage but leaves their _activated flags set.
    /// CheckDamageState does not respawn them while health stays past the same thresholds.
    /// </summary>
    public void EndDamageParticles()
    {
        for (int i = 0; i < _damageStates.Length; i++)
        {
            EndCurrentParticlesGracefully(_damageStates[i]);
        }
    }

    #region IDamageModule_PrivateGetters
    public ShipShields GetShields()
    {
        return _shipShields;
    }
    public UnitDeathBase GetUnitDeath()
    {
        return _deathSystem;
    }
    #endregion

    #region MonoBehaviourUpdateManager_ILateUpdateReceiver
    /// <summary>
    /// Runs at most two passes, so damage caused by damage settles within a frame. Pass one applies
    /// the queued hits. Hits queued during it are re-added through DealDamage, which files them
    /// normally because _processingDamage is false again. Pass two applies those. Hits queued
    /// during pass two are moved into the dictionary, left over when the loop ends, and recycled
    /// below without being applied.
    /// </summary>
    public virtual void LateUpdateManaged()
    {
        lastPointOfDamage = null;

        PassivesController pController = entity.brain.GetPassivesController();

        // Expiring mercy invincibility before applying the batch means a hit arriving in the frame
        // the timer runs out already counts.
        UpdateInvincibleStatus();

        int damageCalcLoopCount = 0;
        while (_currentDamageInfos.Count > 0 && damageCalcLoopCount < 2)
        {
            ApplyDamageInfos(pController);

            if (_currentDamageInfos.Count > 0)
            {
                // ApplyDamageInfos has recycled every entry by now, so clearing only drops the
                // stale references before pending hits are added.
                _currentDamageInfos.Clear();
            }
            if (_pendingDamageInfos.Count > 0)
            {
                foreach (DamageInfo info in _pendingDamageInfos)
                {
                    DealDamage(info);
                }
            }
            _pendingDamageInfos.Clear();
            ++damageCalcLoopCount;
        }

        UpdateDamageNumbers();

        // Recycle here in case pending damage from mission kills player
        if (_currentDamageInfos.Count > 0)
        {
            foreach (var pair in _currentDamageInfos)
            {
                pair.Value.Recycle();
            }
            _currentDamageInfos.Clear();
        }
    }
    /// <summary>
    /// Waits until the window opened by the first hit is older than _delayDamageNumberInterval. It
    /// then shows one popup, for health damage if any was taken, otherwise for shields. The flags
    /// are reset even when no popup is shown. A dead entity with health at or below zero passes the
    /// check without _tookDamage.
    /// </summary>
    private void UpdateDamageNumbers()
    {
        if (Time.time - _timeOfDamageStart > _delayDamageNumberInterval)
        {
            if (_tookDamage || curHealth <= 0)
            {
                if (_showDamageNumbers)
                {
                    if (_tookHealthDamage)
                    {
                        Singleton<PopupNumbersManager>.Instance.CreateDamageNumber(entity.body.position, _damageDealtToHealth, _inertDamageNumbers ? DamageNumberTypes.EnemyTakeDamage : DamageNumberTypes.NormalDamage, _incomingDamageDirection, this is PlayerDamageModule, healthPercentage, _criticalHitReceived);
                    }
                    else if (_tookShieldDamage)
                    {
                        Singleton<PopupNumbersManager>.Instance.CreateDamageNumber(entity.body.position, _damageDealtToShields, DamageNumberTypes.Shields, _incomingDamageDirection, this is PlayerDamageModule, shieldPercentage, _criticalHitReceived);
                    }
                }
            }

            _tookDamage = false;
            _tookHealthDamage = false;
            _tookShieldDamage = false;
            _greatestFrameDamage = 0f;
        }
    }
    /// <summary>
    /// Runs each queued hit through modifiers, shields, health, HUD feedback and status effects,
    /// then recycles it. _processingDamage brackets the loop so re-entrant DealDamage calls go to
    /// the pending list.
    /// </summary>
    private void ApplyDamageInfos(PassivesController pController)
    {
        _processingDamage = true;

        foreach (var damagePair in _currentDamageInfos)
        {
            DamageInfo damage = damagePair.Value;

            if (damage == null) continue;

            // Applies source resistances, tag bonuses and stat resistances to _damageValue before
            // invincibility or friendly fire is checked.
            ProcessDamage(damage);

            float anyDamageDealt = 0f;

            // Comes after ProcessDamage. The minimum of 1 set by ApplyDamageResistances does not
            // undo a friendly-fire zero.
            ProcessFriendlyFire(damage);
            // Proceed with damage dealing
            if (!IsInvincible() || damage._killInstantly)
            {
                // Mercy invincibility starts only for positive, non-secondary hits and only when
                // both the flag and a positive duration are set. Hits later in the same batch are
                // then blocked unless they kill instantly.
                if (invincibleAfterHit && mercyInvincibleDuration > 0 && damage._damageValue > 0 && !damage._ignoreSecondaryGaugeCharge)
                {
                    SetInvincible(true);
                    _mercyInvincibilityExpireTime = Time.time + mercyInvincibleDuration;
                }

                if (damage._popShields)
                {
                    foreach (ArmorBase shieldCollider in _shieldColliders)
                    {
                        shieldCollider.colliderEnabled = false;
                    }
                }

                float shieldDamageDealt = 0f;
                // Deal damage to shields
                if (_shipShields != null && damage._bypassShields == false)
                {
                    _tookShieldDamage = true;

                    if (damage._damageOriginator)
                    {
                        lastEntityToDealDamage = damage._damageOriginator;
                    }
                    else if (damage._damageDealingEntity)
                    {
                        lastEntityToDealDamage = damage._damageDealingEntity;
                    }
                    else if (damage._damageDealingObject)
                    {
                        lastEntityToDealDamage = damage._damageDealingObject.GetComponent<Entity>();
                    }

                    if (_shipShields._curShield > 0)
                    {
                        damage._damageValue *= (1f + damage._shieldDamageModifier);

                        shieldDamageDealt = _shipShields.DamageShields(damage);
                        anyDamageDealt += shieldDamageDealt;
                    }
                }

                float healthDamageDealt = 0f;
                // Deal damage to health

                float bugDamageApplied = 0f;
                // Bug-tagged targets take extra damage, then every hit is scaled by the body
                // modifier. For example, 10 damage with a bug modifier of 0.5 and a body modifier
                // of 0.2 becomes 10 × 1.5 × 1.2 = 18.
                if (CYTagsManager.CheckTag(entity.gameObject, "bug"))
                {
                    damage._damageValue *= (1f + damage._bugDamageModifier);
                }

                damage._damageValue *= (1f + damage._bodyDamageModifier);

                if (pController != null)
                {
                    if (damage._damageValue > 0f)
                    {
                        _tookHealthDamage = true;

                        if (damage._damageOriginator)
                        {
                            lastEntityToDealDamage = damage._damageOriginator;
                        }
                        else if (damage._damageDealingEntity)
                        {
                            lastEntityToDealDamage = damage._damageDealingEntity;
                        }
                        else if (damage._damageDealingObject)
                        {
                            lastEntityToDealDamage = damage._damageDealingObject.GetComponent<Entity>();
                        }
                    }

                    anyDamageDealt += bugDamageApplied;
                }

                
                // Health takes the remaining value when it is positive, or always on an instant
                // kill. The dealt amount includes any remaining health that an instant or charged
                // kill drains.
                if (damage._damageValue > 0f || bugDamageApplied > 0f || damage._killInstantly)
                {
                    if (damage._damageOriginator)
                    {
                        lastEntityToDealDamage = damage._damageOriginator;
                    }
                    else if (damage._damageDealingEntity)
                    {
                        lastEntityToDealDamage = damage._damageDealingEntity;
                    }
                    else if (damage._damageDealingObject)
                    {
                        lastEntityToDealDamage = damage._damageDealingObject.GetComponent<Entity>();
                    }

                    _tookHealthDamage = true;
                    healthDamageDealt += DealDamageToHealth(damage);
                    anyDamageDealt += healthDamageDealt;
                }
                // Feedback runs only when shields or health actually lost something. A health hit
                // also restarts the shield recharge cooldown. The player updates its own portrait.
                // Other entities with a portrait animator, outside dogfights, show their portrait
                // on the right and play a dying or throttled hurt line.
                if (shieldDamageDealt > 0f || healthDamageDealt > 0f)
                {
                    if (shieldDamageDealt > 0f)
                    {
                        _damageDealtToShields = shieldDamageDealt;

                        if (this.entity is PlayerEntity)
                        {
                            PlayerHUDController.Instance.ShowShieldsDamage(shieldDamageDealt, true);
                        }
                    }
                    if (healthDamageDealt > 0f)
                    {
                        _damageDealtToHealth = healthDamageDealt;

                        if (this.entity is PlayerEntity)
                        {
                            PlayerHUDController.Instance.ShowHealthDamage(healthDamageDealt, true);
                        }
                    }
                    _criticalHitReceived = damage._isChargedAttack;

                    if (_shipShields != null && healthDamageDealt > 0)
                    {
                        _shipShields.ResetShieldsCooldown();
                    }

                    if (this.entity is PlayerEntity)
                    {
                        if (curHealth <= 0f)
                        {
                            PlayerHUDController.Instance.UpdatePortraitLeft(PortraitState.Death);
                        }
                        else
                        {
                            PlayerHUDController.Instance.UpdatePortraitLeft(PortraitState.TakingDamage);
                        }
                    }
                    else
                    {
                        AnimatorOverrideController controller = entity.hudRenderer.GetHudPortraitAnimator();
                        if (controller && !MissionManager.isDogfight)
                        {
                            if (curHealth <= 0f)
                            {
                                PlayerHUDController.Instance.UpdatePortraitLeft(PortraitState.Speaking);
                                PlayerHUDController.Instance.UpdatePortraitRight(controller, PortraitState.Death);
                                AudioSourceManager.PlayClipAtPoint((AudioClipCollection)entity.voice.GetDyingSound(), transform.position, -1f);
                            }
                            else
                            {
                                PlayerHUDController.Instance.UpdatePortraitRight(controller, PortraitState.TakingDamage);
                                AudioClipReference clip = entity.voice.GetTakingDamageSound();
                                if (!entity.voice.IsPlayingVoiceBark(clip))
                                {
                                    StartCoroutine(entity.voice.PlayThrottledSound(clip));
                                }
                            }
                        }
                    }

                    // Reports the hit's health and shield amounts separately, along with the hit's
                    // ID, sources and types.
                    GameplayEventManager.SendGameplayEvent(DamageTakenEvent.NewObject().Init(this, damage._damageID, damage._damageDealingObject, damage._damageOriginator, damage._damageTypes, healthDamageDealt, shieldDamageDealt, damage._distributedDamageModifier, damage._ignoreSecondaryGaugeCharge));
                }
            }

            bool applyStatusEffect = false;
            // Opens or extends the damage-number window and keeps the direction of the largest
            // hit. _damageValue is then overwritten with the total actually dealt to shields and
            // health, so listeners after this point see the dealt amount, not the requested one.
            if (anyDamageDealt > 0f)
            {
                applyStatusEffect = true;

                if (!_tookDamage)
                {
                    _timeOfDamageStart = Time.time;
                }
                _tookDamage = true;
                if (Singleton<LevelDirector>.Exists && this.entity is PlayerEntity)
                {
                    Singleton<LevelDirector>.Instance.playerTookDamage = true;
                }

                if (anyDamageDealt > _greatestFrameDamage)
                {
                    _incomingDamageDirection = damage._incomingDamageDirection;
                    _greatestFrameDamage = anyDamageDealt;
                }

                damage._damageValue = anyDamageDealt;

                if (damage._damageDealingEntity)
                {
                    damage._damageDealingEntity.brain.NotifyOnDealDamageToObject(entity.gameObject);
                }

                SendDamageTakenEvent();
            }
            else if (damage._damageTypes.Contains(DamageTypes.Explosion))
            {
                // Allow for explosions to stun even if they deal no damage because of shield/health

                applyStatusEffect = true;
            }

            // Effects from a hit on itself are skipped. A same-faction dealing object only passes
            // knockback effects, unless the hit overrides friendly fire.
            if (this.entity != damage._damageDealingEntity)
            {
                bool allyDamageDealingObject = false;
                if (damage._damageDealingObject != null)
                {
                    TagsComponent su = damage._damageDealingObject.GetComponent<TagsComponent>();
                    allyDamageDealingObject = su ? su.Faction == this.entity.tags.Faction && !damage._overrideFriendlyFire : false;
                }

                // add the damage secondary effects to the entity
                for (int i = 0; i < damage._statusEffects.Count; ++i)
                {
                    IStatusEffectInstanceData instanceData = damage._statusEffects[i];

                    if (instanceData == null)
                        continue;

                    if (allyDamageDealingObject && !(instanceData is KnockbackStatusEffectData)) continue;

                    // Fire effects record the dealing object as their originator.
                    if (instanceData is FireStatusEffectData) (instanceData as FireStatusEffectData)._statusEffectOriginator = damage._damageDealingObject;

                    bool appliedEffectorKnockback = this.InflictStatusEffect(instanceData);

                    if (appliedEffectorKnockback && instanceData is KnockbackStatusEffectData)
                    {
                        DroidEffectsHandler.TriggerEffect(this.entity, DroidAbilityType.WeaponKnockback, entity.transform);
                    }

                    // The check reads the DamageInfo's types, not the effect's type. With
                    // limitKnockbackByDamageType on, every effect of a hit without a listed type
                    // is recycled here even when applied. The slot is nulled so the list no longer
                    // holds the recycled instance.
                    if (!ValidKnockbackTypes(damage) || !appliedEffectorKnockback)
                    {
                        // This can be recycled
                        instanceData.Recycle();
                        damage._statusEffects[i] = null;
                    }
                    else if (!applyStatusEffect)
                    {
                        applyStatusEffect = true;
                    }
                }
            }
            // Add extra effects not added from above
            if (damage._stuns)
            {
                applyStatusEffect = true;
                var stunEffect = StunStatusEffectData.NewObject();
                stunEffect._lifetime = damage._stunDuration;
                stunEffect._spins = true;
                stunEffect._weakens = true;

                this.InflictStatusEffect(stunEffect);
            }
            else if (damage._releasesStun && _statusEffectHandler)
            {
                _statusEffectHandler.ReviseStunStatusEffect(damage._stunDuration, true);
            }

            // Any hit that dealt damage, stunned, exploded or kept an effect counts as taking
            // damage for AI events and passives, even at zero health loss.
            if (applyStatusEffect)
            {
                if (damage._damageOriginator)
                {
                    lastEntityToDealDamage = damage._damageOriginator;
                }
                else if (damage._damageDealingEntity)
                {
                    lastEntityToDealDamage = damage._damageDealingEntity;
                }
                else if (damage._damageDealingObject)
                {
                    lastEntityToDealDamage = damage._damageDealingObject.GetComponent<Entity>();
                }

                // send the GameplayEvent for "taking damage"
                SendTakingDamageEvent(pController, damage);
            }

            // Every processed hit is recycled here. No DamageInfo can be used after the batch.
            damage.Recycle();
        }
        _processingDamage = false;
    }


    /// <summary>
    /// Picks the dealer in the same originator, entity, object order. It sends a TakingDamage event
    /// at the midpoint between the dealer and the point of damage, and informs passives. Nothing
    /// happens without a dealer or when the brain is not a Brain.
    /// </summary>
    private void SendTakingDamageEvent(PassivesController pController, DamageInfo damage)
    {
        GameObject damageDealer = null;
        if (damage._damageOriginator != null)
        {
            damageDealer = damage._damageOriginator.gameObject;
        }
        else if (damage._damageDealingEntity != null)
        {
            damageDealer = damage._damageDealingEntity.gameObject;
        }
        else damageDealer = damage._damageDealingObject;

        if (damageDealer != null)
        {
            Vector3 pos = damage._pointOfDamage;
            if (entity.brain is Brain)
            {

                Vector3 avgPos = Vector3.Lerp(damageDealer.transform.position, pos, 0.5f);
                CYEvent e = new CYEvent("TakingDamage", avgPos, damageDealer, (entity.brain as Brain).gameObject);
                CYEventManager.Send(e, null);

                if (pController != null)
                {
                    pController.OnTakeDamage(damage);
                }
            }
        }
    }

    /// <summary>
    /// Raised once per DamageInfo that dealt any damage, after the per-hit bookkeeping.
    /// </summary>
    protected void SendDamageTakenEvent()
    {
        if (OnTakeDamage != null)
        {
            OnTakeDamage();
        }
    }

    /// <summary>
    /// Subtracts the full value, so health can go negative, and returns the amount counted as
    /// dealt. With 30 health, a 10 damage instant kill leaves 20 after subtraction, then adds those
    /// 20 to the dealt amount, returning 30 with health at 0. Without a kill, 10 damage on 5 health
    /// returns 10 and leaves health at -5 for CheckHealth to handle.
    /// </summary>
    public virtual float DealDamageToHealth(DamageInfo damage)
    {
        float damageDealt = 0f;

        if (ObjectInfoManager.LogInfo == true)
            Singleton<ObjectInfoManager>.Instance.AddInfoItem(entity.gameObject, new ObjectInfoItem(string.Format("Took {0} damage - F:{1}", damage._damageValue, Time.frameCount), 3f, Color.red));
        curHealth -= damage._damageValue;
        damageDealt += damage._damageValue;

        if (damage._killInstantly || (_canBeDestroyedByChargedAttack && damage._isChargedAttack))
        {
            damageDealt += curHealth;
            curHealth = 0;
        }

        // Recorded before CheckHealth, so a killing hit is already in damageRecords when the kill
        // is registered.
        RecordDamage(damage);

        if (_animationSequencer)
        {
            _animationSequencer.SetTrigger("Damaged", true);
        }
        else if (_simpleAnimator)
        {
            _simpleAnimator.Play();
        }

        // Passes on the damaged collider and self-destruct request, so stage particles go to that
        // collider and a lethal hit can start self-destruct.
        CheckHealth(damage._colliderDamaged, damage._triggersSelfDestruct, damage._selfDestructDuration, damage);

        lastPointOfDamage = damage._pointOfDamage;

        if (enableCameraShake && !damage._damageTypes.Contains(DamageTypes.Sustained))
        {
            CameraShakeEvent cameraShakeEvent = CameraShakeEvent.NewCameraShakeEvent();

            // Fraction of max health this hit removed, for example 25 damage on 100 max gives
            // 0.25, which is fed into the intensity curve.
            float percentHit = damage._damageValue / maxHealth;

            cameraShakeEvent.startingShakeIntensity = Mathf.Lerp(minHealthDamageCameraShake, maxHealthDamageCameraShake, cameraShakeIntensityCurve.Evaluate(percentHit));
            cameraShakeEvent.startingShakeIntensity *= Mathf.Lerp(1f, lowHealthShakeScalar, scalarCurve.Evaluate(curHealth / maxHealth));

            cameraShakeEvent.shakeDuration = healthDamageShakeDuration * Mathf.Lerp(1f, lowHealthShakeScalar, scalarCurve.Evaluate(curHealth / maxHealth));

            DynamicCameraFocuser.AddCameraShakeEvent(cameraShakeEvent);
        }

        if (enableControllerRumble)
        {
            ControllerRumbleEvent controllerRumbleEvent = ControllerRumbleEvent.NewObject();

            float percentHit = damage._damageValue / maxHealth;

            controllerRumbleEvent.startingLargeMotorIntensity = Mathf.Lerp(minHealthDamageRumble, maxHealthDamageRumble, rumbleIntensityCurve.Evaluate(percentHit));
            controllerRumbleEvent.startingLargeMotorIntensity *= Mathf.Lerp(1f, lowHealthRumbleScalar, rumbleScalarCurve.Evaluate(curHealth / maxHealth));

            controllerRumbleEvent.rumbleDuration = healthDamageShakeDuration * Mathf.Lerp(1f, lowHealthRumbleScalar, rumbleScalarCurve.Evaluate(curHealth / maxHealth));

            controllerRumbleEvent.switchAmplitudeLow = Mathf.Lerp(minHealthDamageRumble, maxHealthDamageRumble, rumbleIntensityCurve.Evaluate(percentHit));
            controllerRumbleEvent.switchAmplitudeLow *= Mathf.Lerp(1f, lowHealthRumbleScalar, rumbleScalarCurve.Evaluate(curHealth / maxHealth));

            controllerRumbleEvent.switchAmplitudeHigh = controllerRumbleEvent.switchAmplitudeLow;

            controllerRumbleEvent.switchFrequencyLow = 88;
            controllerRumbleEvent.switchFrequencyHigh = 142;

            // Rumble goes only to the player input manager at index 1 of the list.
            Singleton<InputManager>.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(controllerRumbleEvent);
        }

        // Throttled by time. With a 0.15 s gap, hits at 0.0, 0.1 and 0.2 s play sounds at 0.0 and
        // 0.2 only.
        AudioClipCollection clipToPlay = (AudioClipCollection)_laserDamageSound;

        if (clipToPlay != null)
        {
            if (damage._damageTypes.Contains(DamageTypes.Laser) || damage._damageTypes.Contains(DamageTypes.Impact) || damage._damageTypes.Contains(DamageTypes.Bug))
            {
                if (Time.time - _lastDamageSoundPlaytime > _minTimeBetweenDamageSounds)
                {
                    _lastDamageSoundPlaytime = Time.time;
                    AudioSourceManager.PlayClipAtPoint(clipToPlay, transform.position, -1f);
                }
            }
        }

        return damageDealt;
    }

    protected virtual void RecordDamage(DamageInfo damageInfo)
    {
        damageRecords.Add(new DamageRecord(damageInfo));
    }
    #endregion

    #region INVINCIBILITY
    /// <summary>
    /// Lifts invincibility once the mercy time has passed, unless it is toggled. The expiry time is
    /// not reset afterwards. A later SetInvincible(true) with the time already past is lifted on
    /// the next late update, while stat-table invincibility survives because SetInvincible keeps
    /// it.
    /// </summary>
    protected void UpdateInvincibleStatus()
    {
        if (invincible && !_isInvincibleToggled)
        {
            if (Time.time > _mercyInvincibilityExpireTime)
                SetInvincible(false);
        }
    }
    /// <summary>
    /// Stat-table invincibility always wins, and a toggle blocks turning it off. Turning it on with
    /// setFlash plays the model's ModelFlash clip when present. Every other path stops that clip
    /// and re-enables the model renderer so a flash cannot leave the model hidden.
    /// </summary>
    public virtual void SetInvincible(bool state, bool setFlash = true)
    {
        if (_isStatTableInvincible)
        {
            invincible = true;
            return;
        }

        if (_isInvincibleToggled && state == false)
        {
            return;
        }

        invincible = state;

        if (invincible && setFlash)
        {
            if (entity.body.model.GetComponent<Animation>() && entity.body.model.GetComponent<Animation>()["ModelFlash"] != null)
            {
                entity.body.model.GetComponent<Animation>().Play("ModelFlash");
            }
        }
        else
        {
            // stop the flash animation
            if (entity.body.model.GetComponent<Animation>() && entity.body.model.GetComponent<Animation>()["ModelFlash"] != null)
            {
                entity.body.model.GetComponent<Animation>().Stop("ModelFlash");
            }
            // keep the model enabled
            if (entity.body.model.GetComponent<Renderer>() != null)
                entity.body.model.GetComponent<Renderer>().enabled = true;
        }
    }
    /// <summary>
    /// Sets the flag before calling SetInvincible. Turning it off therefore clears the guard first
    /// and lets SetInvincible(false) go through. The body flash effect follows the same state.
    /// </summary>
    public virtual void ToggleInvincible(bool state)
    {
        _isInvincibleToggled = state;
        SetInvincible(state, false);

        BodyFlashEffect flashEffect = entity.body.GetComponent<BodyFlashEffect>();
        if (flashEffect != null)
        {
            flashEffect.EnableFlash(state, ColorManager.GetColorForState("Invincible"), ColorManager.GetColorForState("Invincible2"), ColorManager.GetColorForState("InvincibleOutline"));
        }
    }
    protected bool IsInvincible()
    {
        return invincible || forcedInvincible;
    }
    #endregion

    #region SHIELDS
    public void SetShieldsInvincible(bool state)
    {
        if (_shipShields)
        {
            _shipShields.SetInvincible(state);
        }
    }
    public void SetShieldsEnabled(bool enabled)
    {
        if (_shipShields)
        {
            _shipShields.SetShieldsEnabled(enabled);
        }
    }
    public void RechargeShields()
    {
        if (_shipShields)
        {
            _shipShields.TriggerRestoreShields();
        }
    }
    #endregion

    #region MODIFYING_RESISTANCES
    /// <summary>
    /// Only the first amount per source key counts. The type's multiplier is recomputed from all
    /// sources. A source of 0.2 and another of 0.3 give 1 − 0.5 = 0.5, halving that damage type.
    /// </summary>
    public void AddDamageResistance(DamageTypes damageType, string sourceKey, float resistanceAmount)
    {
        Dictionary<DamageTypes, Dictionary<string, float>> tempResistances = _damageResistanceSources;
        if (!tempResistances.ContainsKey(damageType))
        {
            tempResistances.Add(damageType, new Dictionary<string, float>());
        }
        if (!tempResistances[damageType].ContainsKey(sourceKey))
        {
            tempResistances[damageType].Add(sourceKey, resistanceAmount);
        }

        float resistance = 0;
        foreach (KeyValuePair<string, float> kvp in tempResistances[damageType])
        {
            resistance += kvp.Value;
        }
        _damageResistances[damageType] = 1f - resistance;
    }
    /// <summary>
    /// Multiplies by every matching resistance multiplier and stops early once the value reaches
    /// zero. It then adds the flat bonus of each matching tag and finally applies the stat and aura
    /// resistances with rounding.
    /// </summary>
    protected virtual void ProcessDamage(DamageInfo damage)
    {
        foreach (KeyValuePair<DamageTypes, float> kvp in _damageResistances)
        {
            if (damage._damageValue == 0f)
            {
                break;
            }

            if (damage._damageTypes.Contains(kvp.Key))
            {
                damage._damageValue *= kvp.Value;
            }
        }

        for (int count = 0; count < damage._extraDamagePerTag.Count; count++)
        {
            if (CYTagsManager.CheckTag(entity.gameObject, damage._extraDamagePerTag[count]._tag))
            {
                damage._damageValue += damage._extraDamagePerTag[count]._extraDamageValue;
            }
        }

        damage._damageValue = ApplyDamageResistances(damage);
    }

    /// <summary>
    /// Needs a dealing object with a TagsComponent of the same faction. Hits without a dealing
    /// object are never zeroed here.
    /// </summary>
    public void ProcessFriendlyFire(DamageInfo damage)
    {
        if (allowFriendlyFire == false && damage._damageDealingObject)
        {
            TagsComponent lpFaction = damage._damageDealingObject.GetComponent<TagsComponent>();
            if (lpFaction && lpFaction.Faction == entity.tags.Faction)
            {
                damage._damageValue = 0;
            }
        }
    }
    /// <summary>
    /// Multiplies once for each matching type, so resistances compound. The result is rounded and
    /// floored at 1 for any positive input. For 20 Laser and Explosion damage with 0.25 projectile
    /// and 0.5 missile resistance and no auras: 20 × 0.75 = 15, × 0.5 = 7.5, rounded to 8. An input
    /// of 0.4 rounds to 0 and is raised to 1. Zero or negative damage passes through unchanged.
    /// </summary>
    private float ApplyDamageResistances(DamageInfo damage)
    {
        float modDamageValue = damage._damageValue;
        if (modDamageValue > 0f)
        {
            if (damage._damageTypes.Contains(DamageTypes.Laser))
            {
                float auraModifyStatsProjectileEnemyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraResistProjectileAttackEnemyModifier);
                float auraModifyStatsProjectileAllyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraResistProjectileAttackAllyModifier);
                modDamageValue *= (1f - (_projectileAttackResistance + (auraModifyStatsProjectileEnemyModifierValues + auraModifyStatsProjectileAllyModifierValues)));
            }
            if (damage._damageTypes.Contains(DamageTypes.Impact))
            {
                float auraModifyStatsMeleeEnemyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraResistMeleeAttackEnemyModifier);
                float auraModifyStatsMeleeAllyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraResistMeleeAttackAllyModifier);
                modDamageValue *= (1f - (_meleeAttackResistance + (auraModifyStatsMeleeEnemyModifierValues + auraModifyStatsMeleeAllyModifierValues)));
            }
            if (damage._damageTypes.Contains(DamageTypes.Explosion))
            {
                float auraModifyStatsMissileEnemyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraResistMissileAttackEnemyModifier);
                float auraModifyStatsMissileAllyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraResistMissileAttackAllyModifier);
                modDamageValue *= (1f - (_missileAttackResistance + (auraModifyStatsMissileEnemyModifierValues + auraModifyStatsMissileAllyModifierValues)));
            }
            if (damage._damageTypes.Contains(DamageTypes.Bug))
            {
                float auraModifyStatsBugEnemyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraResistBugAttackEnemyModifier);
                float auraModifyStatsBugAllyModifierValues = entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraResistBugAttackAllyModifier);
                modDamageValue *= (1f - (_bugAttackResistance + (auraModifyStatsBugEnemyModifierValues + auraModifyStatsBugAllyModifierValues)));
            }
            modDamageValue = Mathf.Max(1.0f, Mathf.Round(modDamageValue));
        }
        return modDamageValue;
    }

    /// <summary>
    /// Passes everything when limiting is off. Otherwise it needs any of the hit's types to appear
    /// in validKnockbackTypes.
    /// </summary>
    protected bool ValidKnockbackTypes(DamageInfo damage)
    {
        if (limitKnockbackByDamageType == false) 
        {
            return true;
        }

        foreach (DamageTypes damageType in damage._damageTypes)
        {
            for (int j = 0; j < validKnockbackTypes.Length; j++)
            {
                if (damageType == validKnockbackTypes[j])
                {
                    return true;
                }
            }
        }

        return false;
    }
    #endregion

    #region DAMAGE_CALCULATIONS

    public Entity damageOriginator => lastEntityToDealDamage;
    /// <summary>
    /// Credits the given entity as the last damage dealer without applying damage. For AI brains it
    /// also sends a TakingDamage event at the midpoint between the two bodies.
    /// </summary>
    public void SetDamageOriginator(Entity originator)
    {
        lastEntityToDealDamage = originator;
        if (entity.brain is AIBrain)
        {
                Vector3 avgPos = Vector3.Lerp(originator.body.position, entity.body.position, 0.5f);
                CYEvent e = new CYEvent("TakingDamage", avgPos, originator.gameObject, (entity.brain as Brain).gameObject);
                CYEventManager.Send(e, null);
        }

    }

    /// <summary>
    /// A module at full health stays full. Going from 100 of 100 to a max of 150 gives 150. Going
    /// from 80 of 100 to 150 keeps 80, and going to 60 clamps to 60. CheckHealth is not called, so
    /// stages and life bars are unchanged.
    /// </summary>
    public void SetMaxHealth(float newMax)
    {
        bool fullHealth = curHealth == maxHealth;

        maxHealth = newMax;

        if (curHealth > maxHealth || fullHealth)
        {
            curHealth = maxHealth;
        }
    }

    /// <summary>
    /// Skips CheckHealth when the value is unchanged, so setting the current health again costs
    /// nothing.
    /// </summary>
    public void SetCurHealth(float newValue)
    {
        if (curHealth != newValue)
        {
            curHealth = newValue;

            CheckHealth();
        }
    }

    /// <summary>
    /// Health is clamped to max by CheckHealth, but the popup shows the floored requested value,
    /// not the amount actually gained.
    /// </summary>
    public virtual void IncreaseHealth(float value)
    {
        curHealth += value;
        CheckHealth();
        if (_showDamageNumbers)
        {
            Singleton<PopupNumbersManager>.Instance.CreateDamageNumber(entity.body.position, Mathf.FloorToInt(value), DamageTypes.Healing, entity.body.forward, this is PlayerDamageModule);
        }
    }

    /// <summary>
    /// At or below zero, a living, killable entity hands death to the death system's TryContinue,
    /// with the rest of the death logic as the callback. Above zero, it clamps overheal, updates
    /// damage stages, notifies low-health passives and updates non-player life bars. The bars are
    /// hidden at full health, and at full shields when the entity has shields.
    /// </summary>
    public virtual void CheckHealth(DamageCollider damagedCollider = null, bool triggerSelfDestruct = false, float selfDestructDuration = 0f, DamageInfo damage = null)
    {
        if (curHealth <= 0f)
        {
            if (_alive)
            {
                if (_unkillable == false)
                {
                    _deathSystem.TryContinue(() => { CheckHealthNoContinue(damagedCollider, triggerSelfDestruct, selfDestructDuration, damage); });
                }
            }
        }
        else
        {
            if (curHealth > maxHealth)
            {
                curHealth = maxHealth;
            }

            CheckDamageState(damage != null, damagedCollider);

            // Fires on every check while below the threshold, not just once on crossing it.
            if (curHealth / maxHealth < lowLifeInvincibleHealthThreshold || curHealth == 1)
            {
                PassivesController pController = entity.brain.GetPassivesController();
                if (pController != null)
                {
                    pController.OnReachLowHealth();
                }
            }

            if (!(entity is PlayerEntity) && _alive)
            {
                if (this.healthPercentage >= 1.0f && ((this.maximumShields > 0f && this.shieldPercentage >= 1.0f) || this.maximumShields <= 0f))
                {
                    EntityOverlayHUDController.Instance.HideLifeBar(entity.gameObject);
                }
                else
                {
                    if (this.maximumShields > 0f)
                    {
                        EntityOverlayHUDController.Instance.UpdateShieldsBar(entity.gameObject, this.shieldPercentage);
                    }
                    EntityOverlayHUDController.Instance.UpdateHealthBar(entity.gameObject, this.healthPercentage, this.maximumShields > 0f);
                    PlayerHUDController.Instance.UpdateEnemyDroidLifeBar(entity, this.healthPercentage);
                }
            }
        }
    }

    /// <summary>
    /// Death handling for a living, killable entity. It flushes a final damage number, which is
    /// still subject to the window delay, and blocks grabbing. It sends a MajorSound event, then
    /// either starts self-destruct or runs the kill path right away. The module is then marked dead
    /// and Locked. When already dead, the health below zero is passed on as post-death damage, and
    /// health is reset to zero.
    /// </summary>
    protected void CheckHealthNoContinue(DamageCollider damagedCollider = null, bool triggerSelfDestruct = false, float selfDestructDuration = 0f, DamageInfo damage = null)
    {
        float health = this.healthPercentage;
        if (curHealth <= 0f)
        {
            if (_alive && _unkillable == false)
            {
                if (damage != null)
                {
                    _damageDealtToHealth = damage._damageValue;
                    _criticalHitReceived = damage._isChargedAttack;
                    UpdateDamageNumbers();
                }

                if (entity is PlayerEntity)
                {
                    PlayerHUDController.Instance.TogglePortraitLeft(false);
                }
                entity.mobility.allowEntityToBeGrabbed = false;
                CYEventManager.Send(new CYEvent("MajorSound", entity.body.position, entity.gameObject, null, null, 0f, 60f), null);

                if (triggerSelfDestruct && selfDestructable)
                {
                    StartCoroutine(SelfDestructSequence(selfDestructDuration));
                }
                else
                {
                    // Kill path: destroyed event, mission kill with the damage history, unit
                    // death, removal of life bar, class icon and portrait, and kill credit to the
                    // last dealer's passives and brain.
                    GameplayEventManager.SendGameplayEvent(EntityDestroyedEvent.NewObject().Init(entity, damage));
                    Singleton<MissionManager>.Instance.missionStats.RegisterKill(entity, damageRecords);
                    _deathSystem.HandleUnitDeath();
                    EntityOverlayHUDController.Instance.DeregisterLifeBar(entity.gameObject);
                    EntityOverlayHUDController.Instance.HideClassIcon(entity);
                    PlayerHUDController.Instance.DeregisterEnemyDroidPortrait(entity);
                    if (lastEntityToDealDamage)
                    {
                        PassivesController pController = lastEntityToDealDamage.brain.GetPassivesController();
                        if (pController != null)
                        {
                            pController.OnKillEntity();
                        }

                        lastEntityToDealDamage.brain.NotifyOnDestroyObject(entity.gameObject);
                    }
                }

                _alive = false;
                this.moduleState = this.moduleState | ModuleStates.Locked;
            }
            else
            {
                if (_deathSystem)
                {
                    _deathSystem.DealPostDeathDamage(-curHealth);
                }
            }
            curHealth = 0f;
        }
        else
        {
            bool tookDamage = health > this.healthPercentage ? true : false;
            CheckDamageState(tookDamage, damagedCollider);
        }
    }

    /// <summary>
    /// Freezes the ship's engine and blinks its renderers for selfDestructDuration. It then
    /// restores them, explodes and hands over to the death system. It does not itself send the
    /// destroyed event or the kill record that the direct death path sends.
    /// </summary>
    protected IEnumerator SelfDestructSequence(float selfDestructDuration)
    {
        (entity as AIEntity).CYGameInterfaceComponent.SetEngineOverride(true);
        (entity.mobility as ShipEngineModule).SetThrustThrottle(0f);
        (entity.mobility as ShipEngineModule).SetStrafeThrottle(0f);
        (entity.mobility as ShipEngineModule).SetStabilizationThrottle(0f);

        entity.mobility.ReleaseRotationLock(50f);

        if (selfDestructEffect)
        {
            this.gameObject.InstantiatePooled(selfDestructEffect, entity.body.position, entity.transform.rotation);
        }

        var entityRenderers = ReusablePrioritizedObjectBase<ReusableContainer<List<Renderer>, Renderer>>.NewObject();

        entity.body.model.GetComponentsInAllChildren<Renderer>(entityRenderers.container, true);

        float selfDestructCounter = 0f;

        float flashInterval = 0f;
        bool renderersActive = true;

        while (selfDestructCounter < selfDestructDuration)
        {
            if (selfDestructCounter > flashInterval)
            {
                if (renderersActive == true)
                {
                    for (int i = 0; i < entityRenderers.Count; ++i)
                    {
                        var renderer = entityRenderers.container[i];
                        renderer.enabled = false;
                    }

                    renderersActive = false;

                    flashInterval = selfDestructCounter + 0.2f;
                }
                else
                {
                    for (int i = 0; i < entityRenderers.Count; ++i)
                    {
                        var renderer = entityRenderers.container[i];
                        renderer.enabled = true;
                    }

                    renderersActive = true;

                    // Renderers go off for 0.2 s, then stay on for half the remaining time scaled
                    // by the blink curve. With a 3 s duration, at 1 s and a curve value of 1, the
                    // next blink comes at 1 + 2 × 1 × 0.5 = 2 s, so blinks speed up as the
                    // remaining time shrinks.
                    flashInterval = selfDestructCounter + ((selfDestructDuration - selfDestructCounter) * selfDestructBlinkCurve.Evaluate(1f - Mathf.Clamp01(selfDestructCounter / selfDestructDuration)) * 0.5f);
                }
            }

            yield return null;
            selfDestructCounter += Time.deltaTime;
        }

        // Renderers are re-enabled before the explosion so the model is visible however the blink
        // cycle ended.
        for (int i = 0; i < entityRenderers.Count; ++i)
        {
            var renderer = entityRenderers.container[i];
            renderer.enabled = true;
        }

        entityRenderers.Recycle();

        selfDestructExplosion.GenerateExplosion(entity.body.position, true);

        if (selfDestructExplosionEffect)
        {
            this.gameObject.InstantiatePooled(selfDestructExplosionEffect, entity.body.position, entity.transform.rotation);
        }

        _deathSystem.HandleUnitDeath();
    }
    #endregion

    #region DAMAGE_STATES
    /// <summary>
    /// Enters the first stage whose threshold is met. It ends the previous stage's particles and
    /// sound, then starts the new one, passing initiateEffects and the damaged collider. Stages
    /// passed over before the match are switched off. With thresholds 0.25, 0.5, 0.75 and health at
    /// 0.4, the 0.25 stage is cleared, 0.5 is entered and 0.75 is left as it was.
    /// </summary>
    protected void CheckDamageState(bool initiateEffects = true, DamageCollider damagedCollider = null)
    {
        foreach (var dmgState in _damageStates)
        {
            if ((damageStateMode == DamageStateModes.percentage &&
                healthPercentage < dmgState._healthPercent)
                || (damageStateMode == DamageStateModes.absolute &&
                currentEffectiveHealth <= dmgState._healthPercent))
            {
                if (!dmgState._activated)
                {
                    _curDamageEffect._activated = false;

                    DamageEffectToggle(_curDamageEffect._activated, _curDamageEffect, true, null);

                    dmgState._activated = true;
                    DamageEffectToggle(dmgState._activated, dmgState, initiateEffects, damagedCollider);
                    _curDamageEffect = dmgState;
                }
                break;
            }
            else if ((damageStateMode == DamageStateModes.percentage &&
                    healthPercentage >= dmgState._healthPercent)
                    || (damageStateMode == DamageStateModes.absolute &&
                    currentEffectiveHealth > dmgState._healthPercent))
            {
                dmgState._activated = false;

                DamageEffectToggle(dmgState._activated, dmgState);
            }
        }
    }
    /// <summary>
    /// Switching on spawns initial particles only when asked to, spawns health-damage particles on
    /// the collider or a mount, and plays the sound. Switching off removes tracked particles and
    /// stops the sound.
    /// </summary>
    private void DamageEffectToggle(bool state, DamageEffects curState, bool createInitialEffect = true, DamageCollider damagedCollider = null)
    {
        if (state)
        {
            if (createInitialEffect)
            {
                for (int i = 0; i < curState._initialDamageParticles.Length; i++)
                {
                    GameObject initialDamageParticle = curState._initialDamageParticles[i];
                    if (initialDamageParticle != null)
                    {
                        AddDamageEffect(initialDamageParticle, curState);
                    }
                }
            }

            for (int i = 0; i < curState._healthDamageParticles.Length; i++)
            {
                GameObject healthDamageParticle = curState._healthDamageParticles[i];
                if (healthDamageParticle != null)
                {
                    if (damagedCollider && damagedCollider.damagePoints.Count > 0)
                    {
                        damagedCollider.AddDamageEffect(healthDamageParticle);
                    }
                    else
                    {
                        AddDamageEffect(healthDamageParticle, curState);
                    }
                }
            }

            if (curState._healthDamageSound != null)
            {
                curState._healthDamageSound.Play();
            }
        }
        else
        {
            EndCurrentParticlesGracefully(curState);

            if (curState._healthDamageSound != null)
            {
                curState._healthDamageSound.Stop();
            }
        }
    }

    /// <summary>
    /// Returns the tracked instances through the pool's DestroyPooled and empties the list so the
    /// next activation starts from zero.
    /// </summary>
    private void EndCurrentParticlesGracefully(DamageEffects curState)
    {
        for (int i = 0; i < curState._curParticles.Count; i++)
        {
            gameObject.DestroyPooled(curState._curParticles[i]);
        }
        curState._curParticles.Clear();
    }
    /// <summary>
    /// Spawns at a random DamagePoint mount and parents the instance there so it follows the body.
    /// Its RootParentScript lookups are refreshed after the reparent, and its root ParticleSystem
    /// is played. Nothing happens when the body has no mounts.
    /// </summary>
    private void AddDamageEffect(GameObject particlePrefab, DamageEffects curState)
    {
        if (_damageMountPoints.Count > 0)
        {
            Transform damageMount = RandomDamageParticlesMount();
            GameObject healthDamageParticles = Instantiate(particlePrefab, damageMount.position, damageMount.rotation);
            curState._curParticles.Add(healthDamageParticles);
            healthDamageParticles.transform.parent = damageMount;

            var rootParentScripts = ReusablePrioritizedObjectBase<ReusableContainer<List<RootParentScript>, RootParentScript>>.NewObject();
            curState._curParticles.Last().gameObject.GetComponentsInAllChildren<RootParentScript>(rootParentScripts.container, true);

            for (int i = 0; i < rootParentScripts.Count; ++i)
            {
                var rootParent = rootParentScripts.container[i];
                rootParent.ResetLookups();
            }

            rootParentScripts.Recycle();

            healthDamageParticles.GetComponent<ParticleSystem>().Play();
        }
    }
    private Transform RandomDamageParticlesMount()
    {
        // The upper bound of the integer Random.Range is exclusive, so every index from 0 to Count
        // − 1 can be chosen.
        int rand = UnityEngine.Random.Range(0, _damageMountPoints.Count);
        return _damageMountPoints[rand];
    }
    #endregion

    /// <summary>
    /// Pauses or resumes status effects. Activating reruns the health check and stages, resets
    /// shields to their effective max times the current shield fraction, and reapplies
    /// invincibility if it is still set. Deactivating drops invincibility through
    /// SetInvincible(false).
    /// </summary>
    public void ToggleDamageModuleActive(bool active)
    {
        if (_statusEffectHandler)
        {
            _statusEffectHandler.isActive = active;
        }

        if (active)
        {
            SetCurHealth(healthPercentage * maxHealth);
            CheckDamageState(false, null);

            if (_shipShields)
            {
                _shipShields._curShield = _shipShields.EffectiveMaxShields * shieldPercentage;
                _shipShields.ResetShieldEffects();
            }

            if (invincible)
            {
                SetInvincible(true);
            }

        }
        else
        {
            SetInvincible(false);
        }
    }

    /// <summary>
    /// Optionally refills shields to their effective max, then asks the shields to re-evaluate
    /// their status.
    /// </summary>
    public void NotifyShieldsChanged(bool setToMax)
    {
        if (_shipShields != null)
        {
            if (setToMax)
            {
                _shipShields._curShield = _shipShields.EffectiveMaxShields;
            }

            _shipShields.CheckShieldsStatus();
        }
    }
    #region IPickupReceiver
    /// <summary>
    /// Ignores the pickup type. The result is the missing fraction of health: 75 of 100 health
    /// gives 0.25, and full health gives 0, which makes ReceivePickup refuse.
    /// </summary>
    public float DegreePickupIsNeeded(PickupType type)
    {
        return (1f - curHealth / maxHealth);
    }

    /// <summary>
    /// Accepts any pickup while health is below max and adds the full value. CheckHealth then
    /// clamps it, so 90 health with a 25 pickup and a max of 100 ends at 100.
    /// </summary>
    public virtual bool ReceivePickup(PickupType type, float value, GameObject pickupObject, string resourceToAdd = null)
    {
        if (DegreePickupIsNeeded(type) > 0f)
        {
            curHealth += value;
            CheckHealth();
            return true;
        }

        return false;
    }

    #endregion
}
