/*
 * Drives an entity's physics movement through a Rigidbody. It handles drag and mass with additive
 * modifiers, a speed cap, timed forces, temporary rotation release and a grab system in which one
 * module holds another entity. `_activeRigidbody` is the central switch: it resolves to the
 * entity's own rigidbody unless `_deferredRigidbodyProperties` is set, in which case it resolves
 * through the holder, so a held entity moves with and reads from the holder's body. A grab runs
 * AttachHeldEntity on the holder, then OverrideRigidboy on the held module, then the held
 * Rigidbody is saved, destroyed and the entity reparented; release runs ResetRigidbody on the held
 * module, which calls the holder's ForceRelease to rebuild the Rigidbody. Per-frame work happens
 * in UpdateManaged (Y flattening, speed cap) and FixedUpdateManaged (collision mode, torque decay,
 * timed forces). DummyMobilityModule gives an inert implementation for callers that have no
 * component.
 */
using Valrinix;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;

/// <summary>
/// Shared contract for entity movement; MobilityModule implements it on a component and
/// DummyMobilityModule implements it as inert getters and empty methods.
/// </summary>
public interface IMobilityModule : IModule {
    #region Properties
    /// <summary>
    /// In MobilityModule this returns the rigidbody currently driving the entity, which is the
    /// holder's rigidbody while the entity is held.
    /// </summary>
    Rigidbody entityRigidbody {
        get;
    }

    Vector3 velocity {
        get;
        set;
    }

    Vector3 angularVelocity {
        get;
        set;
    }

    float drag {
        get;
    }

    float mass {
        get;
    }

    /// <summary>
    /// In MobilityModule the rigidbody's drag is kept at this value plus the running drag modifier,
    /// and the write is skipped while the entity is held.
    /// </summary>
    float baseDrag {
        get;
        set;
    }

    float baseMass {
        get;
        set;
    }
    /// <summary>
    /// In MobilityModule a positive value starts a release countdown each time a rigidbody override
    /// is accepted; zero or less disables it.
    /// </summary>
    float MaxGrappledDuration { get; set; }

    /// <summary>
    /// Modifiers add to a running total that never drops below zero, so calls are expected in
    /// add/remove pairs with opposite signs.
    /// </summary>
    void ApplyDragModifier(float modifier);
    void ApplyMassModifier(float modifier);

    bool isKinematic {
        get;
        set;
    }
    #endregion


    /// <summary>
    /// Frees entity rotation.
    /// </summary>
    /// This holds off the specified amount of time before restricting rotation again.
    void ReleaseRotationLock(float duration);

    /// <summary>
    /// Applys restricted rotation to the entity.
    /// </summary>
    void ApplyRotationLock();

    /// <summary>
    /// Applys a force to the rigidbody, with an optional force duration and rotation lock release dutation.
    /// </summary>
    void ApplyForce(Vector3 force, Vector3 impactPoint, ForceMode forceType, float forceDuration = 0f, float releaseRotationLockDuration = 0f);

    /// <summary>
    /// Temporarily overrides the rigidbody of the entity.
    /// </summary>
    bool OverrideRigidboy(HeldEntityProperties overrideProperties);

    /// <summary>
    /// Resets entity rigidbody to the previous stored value.
    /// </summary>
    void ResetRigidbody();

    /// <summary>
    /// Makes this module as the entityholder to the given entity.
    /// </summary>
    bool AttachHeldEntity(Entity heldEntity);

    /// <summary>
    /// Releases the held entity.
    /// </summary>
    void ReleaseHeldEntity(Entity heldEntity);

    /// <summary>
    /// Releases all held entities.
    /// </summary>
    void ReleaseHeldEntities();

    /// <summary>
    /// Returns true if this entity is grabbable.
    /// </summary>
    bool IsGrabbable();

    /// <summary>
    /// Controls whether or not this ship is releaseable.
    /// </summary>
    bool allowAttachedEntityRelease {
        get;
        set;
    }

    /// <summary>
    /// Controls whether or not this ship allows itself to be grabbed.
    /// </summary>
    bool allowEntityToBeGrabbed {
        get;
        set;
    }

    /// <summary>
    /// Returns true is entitiy is held by the entity holder.
    /// </summary>
    bool EntityIsHeld(Entity heldEntity);

    /// <summary>
    /// Returns an entity held by the entity holder.
    /// </summary>
    /// <returns></returns>
    Entity GetHeldEntity();

    /// <summary>
    /// Returns true if the entity is held by an entity holder.
    /// </summary>
    bool isHeld {
        get;
    }

    /// <summary>
    /// Adds a modifier to the freeze effect element status.
    /// </summary>
    /// <param name="data"></param>
    void AddFreezeElementModifier(FrozenStatusEffectData data);

    /// <summary>
    /// Removes a modifier to the freeze effect element status.
    /// </summary>
    /// <param name="data"></param>
    void RemoveFreezeElementModifier(FrozenStatusEffectData data);
}

/// <summary>
/// Mobility Module.
/// </summary>
/// A module for controlling the overall movement of an entity.
[LinkedComponent(typeof(MobilityModule))]
public class MobilityModule : Module, IMobilityModule, IEntityHolder, MonoBehaviourUpdateManager.IUpdateReceiver, MonoBehaviourUpdateManager.IFixedUpdateReceiver, ICollisionEnterDetailed {
    #region Global Static Properties
    /// <summary>
    /// Speed cap enforced in UpdateManaged, e.g. a velocity of magnitude 300 is scaled by 1/1.5
    /// down to 200 with its direction kept.
    /// </summary>
    public const float _TerminalVelocity = 200f;
    #endregion

    #region Private Properties
    /// <summary>
    /// Pre-grab base drag, restored when the Grabbed state is removed.
    /// </summary>
    private float _savedDrag;
    /// <summary>
    /// Pre-stun base drag, kept apart from the grab snapshot so each state restores its own saved
    /// value.
    /// </summary>
    private float _stunSavedDrag;
    private float _baseDrag;
    /// <summary>
    /// Pre-grab base mass, restored together with _savedDrag.
    /// </summary>
    private float _savedMass;
    private float _baseMass;
    #endregion

    #region Manager Called Methods
    public virtual void Awake() {

    }

    /// <summary>
    /// Returns the pooled hold record to its pool on destruction, unless the base class's _quit
    /// flag is set.
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();

        if(_quit) return;

        if(_deferredRigidbodyProperties != null) {
            _deferredRigidbodyProperties.Recycle();
        }
    }

    /// <summary>
    /// Initialize.
    /// </summary>
    public override void Initialize() {



        // Initialize and Attach both end in ResetModule, so either entry point rebuilds drag,
        // mass, collision mode and collider registration from the current rigidbody.
        base.Initialize();

        ResetModule();
    }

    public override void Attach() {

        base.Attach();

        ResetModule();
    }

    /// <summary>
    /// Undoes what ResetModule set up. It does nothing further outside play mode.
    /// </summary>
    public override void Detach() {
        base.Detach();

        if(!Application.isPlaying) return;

        // Writes the base values without modifiers onto the rigidbody; the modifier totals
        // themselves stay until the next ResetModule zeroes them.
        if(_activeRigidbody) {
            _activeRigidbody.drag = baseDrag;
            _activeRigidbody.mass = baseMass;
        }

        // Pending timed forces are returned to their pool and dropped so none fire after
        // detaching.
        foreach(var sustainedForce in _activeForces) {
            sustainedForce.Recycle();
        }

        _activeForces.Clear();

        // Mirrors the OnEnter registration made in ResetModule for each damage-collider socket.
        foreach(Socket collider in entity.body.GetSockets(Socket.InputType.DamageCollider)) {
            entity.UnregisterCollider(collider.GetComponent<Collider>(), this);
        }
    }

    /// <summary>
    /// Rebuilds module state from the entity's own Rigidbody. The modifiers are zeroed before
    /// baseDrag and baseMass are assigned, so their setters write exactly the rigidbody's current
    /// values back.
    /// </summary>
    private void ResetModule() {
        allowEntityToBeGrabbed = true;
        allowAttachedEntityRelease = true;

        _currentDragModifier = 0f;
        _currentMassModifier = 0f;

        _rigidbodyActual = entity.GetComponent<Rigidbody>();

        // A rigidbody already set to Continuous or ContinuousDynamic is marked locked so
        // FixedUpdateManaged never changes its mode. Otherwise the threshold is squared for
        // comparison with sqrMagnitude, e.g. 40 becomes 1600.
        if(_rigidbodyActual) {
            if(_rigidbodyActual.collisionDetectionMode == CollisionDetectionMode.Continuous ||
                _rigidbodyActual.collisionDetectionMode == CollisionDetectionMode.ContinuousDynamic) {
                _continuousCollisionLocked = true;
            } else {
                _continuousCollisionThresholdSqr = continuousCollisionVelocityThreshold * continuousCollisionVelocityThreshold;
            }
        }

        // If the entity is currently held, _activeRigidbody is the holder's body, so these read
        // the holder's drag and mass and the setters store them without writing back.
        if(_activeRigidbody) {
            baseDrag = _activeRigidbody.drag;
            baseMass = _activeRigidbody.mass;
        }

        foreach(Socket collider in entity.body.GetSockets(Socket.InputType.DamageCollider)) {
            entity.RegisterCollider(collider.GetComponent<Collider>(), this, Entity.CollisionType.OnEnter);
        }
    }

    /// <summary>
    /// Registering here and removing in OnDisable ties the update manager's managed callbacks to
    /// the component's enabled state.
    /// </summary>
    public void OnEnable() {
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable() {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    /// <summary>
    /// The HasState guards keep a repeated add from overwriting the saved snapshot with
    /// already-reduced values. Each baseDrag or baseMass assignment also pushes base plus modifier
    /// to the rigidbody through the setter unless the entity is held.
    /// </summary>
    public override void AddModuleState(ModuleStates state) {
        switch(state) {
            case ModuleStates.Stunned:
                if(!HasState(state)) {
                    moduleState |= state;
                    // Stun saves the current base drag and zeroes it, so the stunned body coasts
                    // with only the modifier drag.
                    _stunSavedDrag = baseDrag;

                    baseDrag = 0f;
                }
                break;
            case ModuleStates.Grabbed:
                if(!HasState(state)) {
                    moduleState |= state;
                    _savedDrag = baseDrag;
                    _savedMass = baseMass;

                    // Grabbing scales base mass and drag by the reduction factors, e.g. mass 10
                    // with grabbedMassReduction 0.5 becomes 5 and is restored to 10 on removal.
                    baseMass = baseMass * grabbedMassReduction;
                    baseDrag *= grabbedDragReduction;
                }
                break;
            default:
                base.AddModuleState(state);
                break;
        }
    }

    /// <summary>
    /// Restores only when the state is present, so removing an absent state leaves the values
    /// alone; the saved fields are zeroed after use.
    /// </summary>
    public override void RemoveModuleState(ModuleStates state) {
        switch(state) {
            case ModuleStates.Stunned:
                if(HasState(state)) {
                    baseDrag = _stunSavedDrag;
                    _stunSavedDrag = 0f;
                    moduleState &= ~state;
                }
                break;
            case ModuleStates.Grabbed:
                if(HasState(state)) {
                    baseDrag = _savedDrag;
                    baseMass = _savedMass;
                    _savedDrag = 0f;
                    _savedMass = 0f;
                    moduleState &= ~state;
                }
                break;
            default:
                base.RemoveModuleState(state);
                break;
        }
    }

    /// <summary>
    /// Any collision cancels every pending timed force, so a sustained push stops at its first
    /// impact.
    /// </summary>
    public virtual void OnCollisionEnter(Collision collisionInfo) {
        for(int i = 0; i < _activeForces.Count; i++) {
            _activeForces[i].Recycle();
        }

        _activeForces.Clear();
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Controls how long, in seconds, this module can be held with a rigidbody override before being released.
    /// </summary>
    /// Set = 0 to avoid this forced release
    public float maxGrappledDuration = 0f;

    /// <summary>
    /// Sampled with the fraction of free-rotation time remaining; with the default linear curve the
    /// spin cap shrinks in proportion to the time left.
    /// </summary>
    public AnimationCurve torqueReductionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    /// <summary>
    /// Upper bound in seconds for any rotation release requested through ReleaseRotationLock.
    /// </summary>
    public float maxFreeTorqueDuration = 1f;

    /// <summary>
    /// Shapes the struggle pulse timing in RequestReleaseAfterTime; the value at 1 also sets the
    /// delay before the first pulse.
    /// </summary>
    public AnimationCurve struggleKickCurve;

    /// <summary>
    /// When true, the isKinematic setter accepts only true, so this module can make the body
    /// kinematic but never non-kinematic.
    /// </summary>
    public bool forceKinematic;

    public virtual Rigidbody entityRigidbody {
        get {
            return _activeRigidbody;
        }
    }

    /// <summary>
    /// Speed at which FixedUpdateManaged switches to continuous collision; it is squared only in
    /// ResetModule, so later changes apply after the next reset.
    /// </summary>
    public float continuousCollisionVelocityThreshold = 40f;

    /// <summary>
    /// The velocity of this entity's rigidbody.
    /// </summary>
    public virtual Vector3 velocity {
        get {
            return (_activeRigidbody != null) ? _activeRigidbody.velocity : Vector3.zero;
        }

        // Writes are ignored with no rigidbody or a kinematic one; while held, this reads and
        // writes the holder's rigidbody velocity.
        set {
            if(_activeRigidbody != null && !_activeRigidbody.isKinematic) {
                _activeRigidbody.velocity = value;
            }
        }
    }

    /// <summary>
    /// The angular velocity of this entity's rigidbody.
    /// </summary>
    public virtual Vector3 angularVelocity {
        get {
            return (_activeRigidbody != null) ? _activeRigidbody.angularVelocity : Vector3.zero;
        }

        set {
            if(_activeRigidbody != null && !_activeRigidbody.isKinematic) {
                _activeRigidbody.angularVelocity = value;
            }
        }
    }

    /// <summary>
    /// The drag force on this entity.
    /// </summary>
    public virtual float drag {
        get {

            // When not held this equals baseDrag plus the drag modifier; with no rigidbody it
            // reports 0.
            return (_activeRigidbody != null) ? _activeRigidbody.drag : 0f;
        }
    }

    /// <summary>
    /// The mass of this entity.
    /// </summary>
    public virtual float mass {
        get {
            // Reports 1 rather than 0 when there is no rigidbody.
            return (_activeRigidbody != null) ? _activeRigidbody.mass : 1f;
        }
    }

    /// <summary>
    /// Base drag force of the current entity.
    /// </summary>
    public float baseDrag {
        get {
            return _baseDrag;
        }

        // While held, only the stored value changes; ResetRigidbody later writes base plus
        // modifier to the entity's own rigidbody.
        set {
            _baseDrag = value;

            if(_deferredRigidbodyProperties == null) {
                _activeRigidbody.drag = _baseDrag + _currentDragModifier;
            }
        }
    }

    /// <summary>
    /// Base mass of the current entity.
    /// </summary>
    public float baseMass {
        get {
            return _baseMass;
        }

        set {
            _baseMass = value;

            if(_deferredRigidbodyProperties == null) {
                _activeRigidbody.mass = _baseMass + _currentMassModifier;
            }
        }
    }

    /// <summary>
    /// Multipliers applied to base drag and mass while Grabbed; 1 leaves them unchanged.
    /// </summary>
    public float grabbedDragReduction = 1f;
    public float grabbedMassReduction = 1f;
    #endregion

    #region Public Interface Methods And Related
    /// <summary>
    /// Applies a drag modifier to the entity.
    /// </summary>
    /// <param name="modifier"></param>
    public void ApplyDragModifier(float modifier) {
        // The total is clamped after each call, e.g. +2 then -5 gives 0, and a following +1 gives
        // 1 rather than -2.
        _currentDragModifier += modifier;
        if(_currentDragModifier < 0) { _currentDragModifier = 0; }

        // While held, the total is only recorded; ResetRigidbody applies it once the entity has
        // its own rigidbody again.
        if(_deferredRigidbodyProperties == null && _activeRigidbody) {
            _activeRigidbody.drag = baseDrag + _currentDragModifier;
        }
    }

    /// <summary>
    /// Applies a mass modifier to the entity.
    /// </summary>
    /// <param name="modifier"></param>
    public void ApplyMassModifier(float modifier) {
        _currentMassModifier += modifier;
        if(_currentMassModifier < 0) { _currentMassModifier = 0; }

        if(_deferredRigidbodyProperties == null && _activeRigidbody) {
            _activeRigidbody.mass = baseMass + _currentMassModifier;
        }
    }

    /// <summary>
    /// If this entity can be locked in place instead of falling.
    /// </summary>
    public virtual bool isKinematic {
        get {
            // With no rigidbody the entity reports kinematic, so force and velocity paths that
            // check it stay inactive.
            return _activeRigidbody != null ? _activeRigidbody.isKinematic : true;
        }

        set {
            if(_activeRigidbody != null && (!forceKinematic || value)) {
                _activeRigidbody.isKinematic = value;
            }
        }
    }

    /// <summary>
    /// Frees rotation of this entity until enough time has passed.
    /// </summary>
    /// <param name="duration">Duration.</param>
    public virtual void ReleaseRotationLock(float duration) {
        // Keeps the longer of the remaining and requested time, clamped to [0,
        // maxFreeTorqueDuration], e.g. remaining 0.3 with a request of 0.5 and a cap of 1 gives
        // 0.5, and a request of 3 gives 1. The start duration is reset so the reduction curve
        // restarts from full.
        _freeTorqueDuration = Mathf.Max(_freeTorqueDuration, duration);
        _freeTorqueDuration = Mathf.Clamp(_freeTorqueDuration, 0f, maxFreeTorqueDuration);
        _freeTorqueStartDuration = _freeTorqueDuration;

        // If rotation is already free, only the timer is extended.
        if(_torqueFreed) {
            return;
        }

        if(_activeRigidbody && !isKinematic) {
            // Keeps only the Y-position freeze, which frees all rotation axes.
            _activeRigidbody.constraints = RigidbodyConstraints.FreezePositionY;
        }

        _torqueFreed = true;
    }

    /// <summary>
    /// Adds a force to the entity's rigidbody.
    /// </summary>
    /// <param name="torqueForce">Torque force.</param>
    public virtual void AddTorque(Vector3 torqueForce) {
        if(_activeRigidbody) {
            // VelocityChange adds the angular velocity directly, ignoring mass and inertia.
            _activeRigidbody.AddTorque(torqueForce, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Reapplies restricted rotation to this entity.
    /// </summary>
    public virtual void ApplyRotationLock() {
        // Does nothing unless rotation was freed. It clears the timer and the recorded peak spin
        // before locking again.
        if(!_torqueFreed) { return; }

        _torqueFreed = false;
        _freeTorqueDuration = 0f;
        _maxAngularVelocityMagnitude = 0f;

        if(_activeRigidbody && !isKinematic) {
            _activeRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
            // Snaps the body back to y = 0, matching the frozen Y position.
            entity.body.position -= new Vector3(0f, entity.body.position.y, 0f);

            _activeRigidbody.angularVelocity = Vector3.zero;
            // The heading is saved before setting up, because assigning up alone would also rotate
            // forward; reapplying it keeps the facing with an upright roll.
            Vector3 ogHeading = entity.body.forward;

            entity.body.up = Vector3.up;
            entity.body.forward = ogHeading;
        }
    }
    #endregion

    #region Public Force Applicaiton Methods
    /// <summary>
    /// Applies a force onto a rigidbody at a given position with a duration of time.
    /// </summary>
    /// <param name="force">Force.</param>
    /// <param name="impactPoint">Impact point.</param>
    /// <param name="forceType">Force type.</param>
    /// <param name="forceDuration">Force duration.</param>
    /// <param name="releaseRotationLockDuration">Release rotation lock duration.</param>
    public virtual void ApplyForce(Vector3 force, Vector3 impactPoint, ForceMode forceType, float forceDuration = 0, float releaseRotationLockDuration = 0) {

        // A zero duration applies the force at once. Otherwise it is queued and spread over fixed
        // steps in FixedUpdateManaged until cancelled by a collision or Detach.
        if(forceDuration == 0) {
            if(_activeRigidbody != null && !isKinematic) {
                // A zero impactPoint means apply at the centre of mass, so an impact exactly at
                // the world origin is also treated that way.
                if(impactPoint.sqrMagnitude > 0) {
                    _activeRigidbody.AddForceAtPosition(force, impactPoint, forceType);
                } else {
                    _activeRigidbody.AddForce(force, forceType);
                }
            }
        } else {

            SustainedForce newForce = SustainedForce.NewObject();

            newForce._duration = forceDuration;
            newForce._force = force;
            newForce._impactPoint = impactPoint;
            // FixedUpdateManaged scales each step by the step time itself, so Force becomes
            // Impulse and Acceleration becomes VelocityChange. For example, force 100 over 0.5 s
            // with 0.02 s steps gives 25 impulses of 2, a total of 50, which equals 100 × 0.5.
            newForce._forceType = (forceType == ForceMode.Force || forceType == ForceMode.Impulse) ? ForceMode.Impulse : ForceMode.VelocityChange;

            _activeForces.Add(newForce);
        }

        // Rotation release is requested even when the body is kinematic and no force was applied.
        if(releaseRotationLockDuration > 0) {
            ReleaseRotationLock(releaseRotationLockDuration);
        }
    }
    #endregion

    #region Rigidbody Override And Interface Related Implementations
    /// <summary>
    /// The max amount of time this module can be held before being released.
    /// </summary>
    /// If the value is <= 0, than this feature is disabled.
    public float MaxGrappledDuration {
        get => maxGrappledDuration;
        set => maxGrappledDuration = value;
    }

    /// <summary>
    /// Overrides the rigidbody control for this Entity.
    /// </summary>
    public virtual bool OverrideRigidboy(HeldEntityProperties overrideProperties) {
        // Refuses when grabbing is disabled or when the current holder declines to release. A
        // holder that agrees usually releases through this module's ResetRigidbody, which already
        // clears the field checked below.
        if(!allowEntityToBeGrabbed || _deferredRigidbodyProperties != null && !_deferredRigidbodyProperties.entityHolder.RequestRelease(entity)) {
            return false;
        }

        if(_deferredRigidbodyProperties != null) {
            _deferredRigidbodyProperties.Recycle();
        }

        // From here _activeRigidbody resolves through the new holder. Passing null instead ends
        // any override through ResetRigidbody.
        _deferredRigidbodyProperties = overrideProperties;

        if(_deferredRigidbodyProperties != null) {
            if(maxGrappledDuration > 0f) {
                // A countdown coroutine is started for each accepted override while
                // maxGrappledDuration is positive.
                StartCoroutine(RequestReleaseAfterTime());
            }

            // Entities this module holds are re-attached so they follow the rigidbody it now
            // borrows.
            UpdateHeldEntityList();
        } else {
            ResetRigidbody();
        }

        return true;
    }

    /// <summary>
    /// Re-attaches every entity this module holds. The keys are copied to a pooled list first
    /// because ResetRigidbody and AttachHeldEntity remove and add dictionary entries during the
    /// loops.
    /// </summary>
    private void UpdateHeldEntityList() {
        ReusableContainer<List<Entity>, Entity> heldEntityList = ReusablePrioritizedObjectBase<ReusableContainer<List<Entity>, Entity>>.NewObject();

        foreach(Entity entity in _heldEntities.Keys) {
            heldEntityList.Add(entity);
        }

        // Every held entity first gets its own rigidbody and original parent back before any is
        // attached again.
        for(int i = 0; i < heldEntityList.Count; i++) {
            heldEntityList.container[i].mobility.ResetRigidbody();
        }

        // This MUST be a second loop or else there will be parenting issues (specifically seen in arrows).
        for(int i = 0; i < heldEntityList.Count; i++) {
            AttachHeldEntity(heldEntityList.container[i]);
        }

        heldEntityList.Recycle();
    }

    /// <summary>
    /// Ends Entity Rigidbody Override.
    /// </summary>
    public virtual void ResetRigidbody() {
        // The holder's ForceRelease rebuilds this entity's Rigidbody component, restores its
        // parent and drops the dictionary entry. Clearing the field then makes _activeRigidbody
        // resolve to the entity's own body.
        if(_deferredRigidbodyProperties != null) {
            _deferredRigidbodyProperties.entityHolder.ForceRelease(entity);
            _deferredRigidbodyProperties.Recycle();
            _deferredRigidbodyProperties = null;

            entity.RemoveEntityState(ModuleStates.RigidbodyOverride);
        }

        // Fetched again because ForceRelease added a new Rigidbody component after
        // AttachHeldEntity destroyed the old one.
        _rigidbodyActual = entity.GetComponent<Rigidbody>();

        // Applies the base values and modifiers that were only stored while held.
        if(_activeRigidbody) {
            _activeRigidbody.drag = baseDrag + _currentDragModifier;
            _activeRigidbody.mass = baseMass + _currentMassModifier;
        }
    }

    /// <summary>
    /// Overrides the heldEntity home module as this module.
    /// </summary>
    /// <param name="heldEntity">Held entity.</param>
    public bool AttachHeldEntity(Entity heldEntity) {
        // Each attach gets a fresh pooled record naming this module as holder; it is added to
        // _heldEntities only if the target accepts the override, and recycled otherwise.
        HeldEntityProperties heldEntityProperties = HeldEntityProperties.NewObject();

        heldEntityProperties.entityHolder = this;

        if(heldEntity.mobility.OverrideRigidboy(heldEntityProperties)) {
            _heldEntities.Add(heldEntity, heldEntityProperties);

            heldEntityProperties.heldEntity = heldEntity;
            heldEntityProperties.initialDrag = heldEntity.mobility.baseDrag;
            heldEntityProperties.initialMass = heldEntity.mobility.baseMass;

            // The held Rigidbody's settings are copied out before the component is destroyed so
            // ForceRelease can rebuild it.
            heldEntityProperties.rigidbodyProperties.CopyFromComponentToSaved(heldEntity.GetComponent<Rigidbody>());

            // DestroyImmediate removes the component at once, unlike Destroy, which waits until
            // the end of the frame. The reparented colliders then join the holder's rigidbody
            // instead of keeping their own.
            DestroyImmediate(heldEntity.GetComponent<Rigidbody>());

            heldEntityProperties.originalParent = heldEntity.transform.parent;
            heldEntity.transform.parent = entity.body.transform;

            heldEntity.AddEntityState(ModuleStates.RigidbodyOverride);

            heldEntity.transform.SetDeferredRigidbody(_activeRigidbody);
            gameObject.ClearHashedComponentLookup();

            // The held entity's damage colliders report enter, stay and exit events to this
            // holder; ForceRelease unregisters them.
            foreach(Socket collider in heldEntity.body.GetSockets(Socket.InputType.DamageCollider)) {
                entity.RegisterCollider(collider.GetComponent<Collider>(), this, Entity.CollisionType.OnEnter);
                entity.RegisterCollider(collider.GetComponent<Collider>(), this, Entity.CollisionType.OnStay);
                entity.RegisterCollider(collider.GetComponent<Collider>(), this, Entity.CollisionType.OnExit);
            }

            return true;
        }
        heldEntityProperties.Recycle();
        return false;
    }

    /// <summary>
    /// Releases an Entity previously held.
    /// </summary>
    /// <param name="heldEntity">Held entity.</param>
    public void ReleaseHeldEntity(Entity heldEntity) {
        // Only entities held by this module are released, through their own ResetRigidbody; unlike
        // RequestRelease, this ignores allowAttachedEntityRelease.
        if(_heldEntities.ContainsKey(heldEntity)) {
            heldEntity.mobility.ResetRigidbody();
        }
    }

    public void ReleaseHeldEntities() {
        // Keys are copied first because each release removes its entry, and changing a Dictionary
        // while enumerating it throws.
        ReusableContainer<List<Entity>, Entity> heldEntityList = ReusablePrioritizedObjectBase<ReusableContainer<List<Entity>, Entity>>.NewObject();

        foreach(Entity entity in _heldEntities.Keys) {
            heldEntityList.Add(entity);
        }

        foreach(Entity entity in heldEntityList) {
            ReleaseHeldEntity(entity);
        }


        heldEntityList.Recycle();
    }

    /// <summary>
    /// Returns true if this module is holding the specified module.
    /// </summary>
    /// <param name="heldEntity">Held entity.</param>
    public bool EntityIsHeld(Entity heldEntity) {
        return _heldEntities.ContainsKey(heldEntity);
    }

    public Entity GetHeldEntity() {
        // Returns the first key in dictionary enumeration order, or null when nothing is held.
        foreach(Entity entity in _heldEntities.Keys) {
            return entity;
        }

        return null;
    }

    /// <summary>
    /// Returns true if this entity is currently grabbable.
    /// </summary>
    public bool IsGrabbable() {
        // While held, the answer depends only on the holder's Releaseable, not on
        // allowEntityToBeGrabbed.
        bool isGrabbable = _deferredRigidbodyProperties != null ? _deferredRigidbodyProperties.entityHolder.Releaseable() : allowEntityToBeGrabbed;

        return isGrabbable;
    }

    /// <summary>
    /// Controls whether or not this ship allows itself to be grabbed.
    /// </summary>
    [SharedComponentMember]
    public bool allowEntityToBeGrabbed { get; set; }

    /// <summary>
    /// Controls whether or not this ship is releaseable.
    /// </summary>
    [SharedComponentMember]
    public bool allowAttachedEntityRelease { get; set; }

    /// <summary>
    /// Returns true if this module is can release it's grappled entity.
    /// </summary>
    public bool Releaseable() {
        return allowAttachedEntityRelease;
    }

    /// <summary>
    /// Requests a release on an entity this module is holding.
    /// </summary>
    public bool RequestRelease(Entity heldEntity, bool resetRigidbody = true) {
        // An entity this module does not hold counts as released, so the result is true. A release
        // is refused only while allowAttachedEntityRelease is false.
        if(_heldEntities.ContainsKey(heldEntity)) {
            if(allowAttachedEntityRelease) {
                if(resetRigidbody) {
                    heldEntity.mobility.ResetRigidbody();
                }
                else {
                    // Drops only the bookkeeping, without restoring the entity's rigidbody or
                    // parent.
                    _heldEntities[heldEntity].Recycle();
                    _heldEntities.Remove(heldEntity);
                }
            } else {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Forces a release on an entity this module is holding.
    /// </summary>
    public void ForceRelease(Entity heldEntity) {
        if(_heldEntities.ContainsKey(heldEntity)) {
            HeldEntityProperties properties = _heldEntities[heldEntity];

            // Rebuilds the held entity's Rigidbody from the saved settings and gives it the
            // holder's velocity, so it keeps moving with the holder's momentum.
            properties.rigidbodyProperties.CopyFromSavedToComponent(heldEntity.gameObject.AddComponent<Rigidbody>());

            if(!heldEntity.GetComponent<Rigidbody>().isKinematic) {
                heldEntity.GetComponent<Rigidbody>().velocity = velocity;
            }

            // Unity's overloaded bool check turns a destroyed original parent into null, leaving
            // the entity at the scene root.
            heldEntity.transform.parent = properties.originalParent ? properties.originalParent : null;

            foreach(Socket collider in heldEntity.body.GetSockets(Socket.InputType.DamageCollider)) {
                if(this is ShipEngineModule) {
                    (this as ShipEngineModule).ColliderReleased(collider.GetComponent<Collider>());
                }

                entity.UnregisterCollider(collider.GetComponent<Collider>(), this);
            }

            // Collision between the held hierarchy's colliders and the holder's body is restored
            // for each collider found.
            var colliders = ReusablePrioritizedObjectBase<ReusableContainer<List<Collider>, Collider>>.NewObject();
            heldEntity.gameObject.GetComponentsInAllChildren<Collider>(colliders.container, true);

            for(int i = 0; i < colliders.Count; i++) {
                entity.body.RestoreCollisionWithBody(colliders.container[i]);
            }
            colliders.Recycle();

            heldEntity.transform.SetDeferredRigidbody(null);
            gameObject.ClearHashedComponentLookup();
            properties.Recycle();

            _heldEntities.Remove(heldEntity);

            // Restores the full rotation and Y lock on the holder unless a rotation release is in
            // progress.
            if(!_torqueFreed && _activeRigidbody) {
                _activeRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
            }
        }
    }

    /// <summary>
    /// Per-frame countdown run on the held module. It ends early if the override is cleared and
    /// restarts the timer when the holder changes. Holder engines get struggle pulses while it
    /// runs, and the holder is asked to release when time runs out.
    /// </summary>
    private IEnumerator RequestReleaseAfterTime() {

        var engineModule = this as ShipEngineModule;
        // Setup grapple duration and intensity management
        float holdTimer = 0;
        bool struggleOn = false;
        Entity holdingEntity = null;

        var effectiveMaxGrappledDuration = maxGrappledDuration;

        // Delay before the first pulse, e.g. a 3 s hold with a curve value of 1 at 1 gives about 1
        // s.
        var struggleInterval = effectiveMaxGrappledDuration * struggleKickCurve.Evaluate(1) * 0.333f;

        while(holdTimer < effectiveMaxGrappledDuration) {
            if(_deferredRigidbodyProperties == null) { break; }

            Entity currHoldingEntity = _deferredRigidbodyProperties.entityHolder is MobilityModule ? (_deferredRigidbodyProperties.entityHolder as MobilityModule).entity : null;

            // Check if holding entity changed during churn
            if(currHoldingEntity != holdingEntity) {
                holdingEntity = currHoldingEntity;
                holdTimer = 0f;
            }

            // Pulses alternate between on and off. An on pulse lasts Lerp(0, 0.2, curve(t/max))
            // seconds. The gap after it is the remaining time × curve(1 − t/max) × 0.333. With a 3
            // s hold and a linear curve, starting at t = 1 gives a pulse of about 0.067 s and a
            // gap of about 0.41 s.
            if(engineModule && holdTimer > struggleInterval) {
                
                if(!struggleOn) {
                    engineModule.SetEngineStruggleIntensity(true);
                    struggleInterval = holdTimer + Mathf.Lerp(0f, 0.2f, struggleKickCurve.Evaluate(Mathf.Clamp01(holdTimer / effectiveMaxGrappledDuration)));
                }
                else {
                    engineModule.SetEngineStruggleIntensity(false);
                    struggleInterval = holdTimer + (effectiveMaxGrappledDuration - holdTimer) * struggleKickCurve.Evaluate(1 - Mathf.Clamp01(holdTimer / effectiveMaxGrappledDuration)) * 0.333f;
                }

                struggleOn = !struggleOn;
            }

            if(currHoldingEntity is PlayerEntity) {
                // Fraction of hold time left, 1 at the start and 0 at the end, e.g. 1 s into a 3 s
                // hold gives about 0.667; it is shown only when the holder is a PlayerEntity.
                float fillAmount = effectiveMaxGrappledDuration > 0 ? (effectiveMaxGrappledDuration - holdTimer) / effectiveMaxGrappledDuration : 0;
                EntityOverlayHUDController.Instance.UpdateTimerBar(currHoldingEntity, fillAmount);
            }

            
           

            // The timer advances after each rendered frame by that frame's deltaTime.
            yield return null;
            holdTimer += Time.deltaTime;
        }

        if(engineModule) {
            engineModule.SetEngineStruggleIntensity(false);
        }

        // If the max grapple time is up, release
        if(_deferredRigidbodyProperties != null && _deferredRigidbodyProperties.entityHolder.RequestRelease(entity)) {
            entity.RemoveEntityState(ModuleStates.Grabbed);
            holdingEntity.mobility.velocity = Vector3.zero;
            holdingEntity.AddEntityState(ModuleStates.TargetEscaped);
        }
    }
    #endregion

    public GameObject GetDeferredRigidbodyRoot() {
        // Null unless held and a rigidbody resolves; otherwise defers to the holder's root.
        return rigidbodyOverride && _deferredRigidbodyProperties != null ? _deferredRigidbodyProperties.entityHolder.rigidbodyRoot : null;
    }

    /// <summary>
    /// Holders resolve through this, so nested holds chain upward: if A holds B and B holds C, C's
    /// rigidbody resolves through B to A's own.
    /// </summary>
    public Rigidbody rigidbodyOverride {
        get {
            return _activeRigidbody;
        }
    }

    public GameObject rigidbodyRoot {
        get {
            // Walks the holder chain to the top-most holder's GameObject, or returns this entity's
            // own GameObject when not held.
            return rigidbodyOverride && _deferredRigidbodyProperties != null ? _deferredRigidbodyProperties.entityHolder.rigidbodyRoot : entity.gameObject;
        }
    }

    #region Private Properties
    /// <summary>
    /// Returns the actual rigidbody for this entity.
    /// </summary>
    protected Rigidbody _activeRigidbody {
        // Resolution order: the entity's own rigidbody when not held, otherwise the holder's
        // rigidbodyOverride, which recurses up the chain.
        get {
            if(_deferredRigidbodyProperties == null)
                return _rigidbodyActual;
            else {
                return _deferredRigidbodyProperties.entityHolder.rigidbodyOverride;
            }
        }
    }

    public bool isHeld {
        get {
            return _deferredRigidbodyProperties != null;
        }
    }
    #endregion

    #region Protected Properties
    /// <summary>
    /// Seconds of free rotation remaining, counted down in FixedUpdateManaged.
    /// </summary>
    [SharedComponentMember]
    protected float _freeTorqueDuration = 0f;
    /// <summary>
    /// Length of the current release, used as the denominator of the curve fraction.
    /// </summary>
    [SharedComponentMember]
    protected float _freeTorqueStartDuration = 0f;
    /// <summary>
    /// Peak spin seen since the release, which scales the shrinking spin cap.
    /// </summary>
    [SharedComponentMember]
    protected float _maxAngularVelocityMagnitude;

    /// <summary>
    /// When true, FixedUpdateManaged leaves the collision detection mode untouched.
    /// </summary>
    protected bool _continuousCollisionLocked;

    protected float _continuousCollisionThresholdSqr;
    /// <summary>
    /// Records that this module set Continuous, so the mode is written only when crossing the
    /// threshold.
    /// </summary>
    protected bool _continuousModeActive;

    /// <summary>
    /// The actual rigidbody component.
    /// </summary>
    /// This is not reliable and can be unassigned and specific circumstances will change it to temporarily another entity's rigidbody, and will revert back after.
    [SharedComponentMember]
    protected Rigidbody _rigidbodyActual;

    /// <summary>
    /// Non-null exactly while this entity is held. It is recycled in ResetRigidbody, in
    /// OverrideRigidboy when replaced, and in OnDestroy.
    /// </summary>
    [SharedComponentMember]
    protected HeldEntityProperties _deferredRigidbodyProperties;

    /// <summary>
    /// Running totals clamped at zero by the Apply methods and zeroed in ResetModule.
    /// </summary>
    [SharedComponentMember]
    protected float _currentDragModifier;
    [SharedComponentMember]
    protected float _currentMassModifier;
    #endregion

    #region Private Properties

    #region Torque
    /// <summary>
    /// True between ReleaseRotationLock and ApplyRotationLock.
    /// </summary>
    [SharedComponentMember]
    protected bool _torqueFreed;
    #endregion

    #region A - Mass and Speed
    /// <summary>
    /// A list of slow effects that are currently affecting this entity.
    /// </summary>
    private List<FrozenStatusEffectData> _activeFrozenEffects = new List<FrozenStatusEffectData>();

    /// <summary>
    /// 1 plus the most negative movement modifier among active freeze effects, e.g. effects of -0.3
    /// and -0.5 give 0.5.
    /// </summary>
    protected float _freezeMovementSpeedScalar = 1.0f;
    protected float _freezeRotationSpeedScalar = 1.0f;
    #endregion

    #region C - Force And Directional Movement
    /// <summary>
    /// The entities this entity is holding.
    /// </summary>
    [SharedComponentMember]
    protected Dictionary<Entity, HeldEntityProperties> _heldEntities = new Dictionary<Entity, HeldEntityProperties>();

    /// <summary>
    /// Queued timed forces, consumed in FixedUpdateManaged.
    /// </summary>
    [SharedComponentMember]
    protected List<SustainedForce> _activeForces = new List<SustainedForce>();

    [SharedComponentMember]
    protected Dictionary<int, float> _dragModifiers = new Dictionary<int, float>();
    #endregion

    #endregion

    #region Mono Manager Update
    public virtual void UpdateManaged() {
        // Only root-level entities are flattened to y = 0 each frame; a parented entity, such as a
        // held one, follows its parent.
        if(entity.transform.parent == null) {
            if(entity.transform.position.y != 0) {
                entity.transform.position -= new Vector3(0f, entity.transform.position.y, 0f);
            }
        }

        // Speed as a fraction of the terminal velocity; above 1 the velocity is scaled back to
        // exactly the cap. The setter ignores kinematic bodies.
        float speed = velocity.magnitude / _TerminalVelocity;

        if(speed > 1f) {
            velocity = (1.0f / speed) * velocity;
        }
    }

    public virtual void FixedUpdateManaged() {
        if(_activeRigidbody && !_activeRigidbody.isKinematic) {
            // Waking the body every fixed step keeps it from sleeping.
            _activeRigidbody.WakeUp();
        }

        // check for continuous collision detection mode on a broad phase
        if(!_continuousCollisionLocked && _rigidbodyActual) {
            // Uses the entity's own rigidbody, which is missing while held because
            // AttachHeldEntity destroys it. The same threshold applies in both directions, e.g.
            // 40: a speed of 45 switches to Continuous and a speed below 40 switches back to
            // Discrete.
            if(_rigidbodyActual.velocity.sqrMagnitude >= _continuousCollisionThresholdSqr) {
                if(!_continuousModeActive) {
                    _rigidbodyActual.collisionDetectionMode = CollisionDetectionMode.Continuous;
                    _continuousModeActive          = true;
                }
            } else if(_continuousModeActive) {
                _rigidbodyActual.collisionDetectionMode = CollisionDetectionMode.Discrete;
                _continuousModeActive          = false;
            }      
        }

        if(_torqueFreed) {
            _freeTorqueDuration -= Time.fixedDeltaTime;
            var curMagnitude = angularVelocity.magnitude;
            _maxAngularVelocityMagnitude = Mathf.Max(curMagnitude, _maxAngularVelocityMagnitude);

            // Reduce velocity using torqueReductionCurve
            float torqueFactor = torqueReductionCurve.Evaluate(Mathf.Clamp01(_freeTorqueDuration / _freeTorqueStartDuration));
            
            var lockThreshold = _maxAngularVelocityMagnitude * torqueFactor;
            // With a factor of 0 the threshold is 0, this branch cannot run and the spin is
            // clamped to zero, so no division by zero occurs.
            if(curMagnitude < lockThreshold) {
                _maxAngularVelocityMagnitude = curMagnitude / torqueFactor;
            }
            else {
                angularVelocity = angularVelocity.normalized * lockThreshold;
            }

            // When the timer runs out, rotation is locked again and the body is righted.
            if(_freeTorqueDuration <= 0) {
                ApplyRotationLock();
            }
        }

        // Each step applies force × min(step, remaining), so the last step carries only the
        // remainder, e.g. 0.05 s with 0.02 s steps gives 0.02, 0.02 and 0.01.
        for(int i = 0; i < _activeForces.Count; i++) {
            SustainedForce force = _activeForces[i];

            if(_activeRigidbody != null && !isKinematic) {
                if(force._impactPoint.sqrMagnitude > 0) {
                    _activeRigidbody.AddForceAtPosition(force._force * Mathf.Min(Time.fixedDeltaTime, force._duration), force._impactPoint, force._forceType);
                } else {
                    _activeRigidbody.AddForce(force._force * Mathf.Min(Time.fixedDeltaTime, force._duration), force._forceType);
                }
            }

            // Time passes even when no force was applied because there was no rigidbody or it was
            // kinematic.
            force._duration -= Time.fixedDeltaTime;

            if(force._duration <= 0) {
                force.Recycle();
                _activeForces.RemoveAt(i);
                // Stepping the index back after RemoveAt keeps the next force from being skipped.
                i--;
            }
        }
    }
    #endregion

    #region Freeze Stat
    /// <summary>
    /// Adding and removing both recompute the scalars from the whole list; Remove drops the first
    /// matching entry.
    /// </summary>
    public void AddFreezeElementModifier(FrozenStatusEffectData data) {
        _activeFrozenEffects.Add(data);

        UpdateFreezeElementModifiers();
    }

    public void RemoveFreezeElementModifier(FrozenStatusEffectData data) {
        _activeFrozenEffects.Remove(data);

        UpdateFreezeElementModifiers();
    }

    /// <summary>
    /// Takes the lowest negative modifier of each kind, so modifiers do not stack and positive
    /// values are ignored; an empty list gives scalars of 1.
    /// </summary>
    private void UpdateFreezeElementModifiers() {
        float oldestReduction = 0f;
        float oldestRotationReduction = 0f;

        foreach(FrozenStatusEffectData data in _activeFrozenEffects) {
            if(data._moveSpeedModifier < oldestReduction) {
                oldestReduction = data._moveSpeedModifier;
            }

            if(data._rotationSpeedModifier < oldestRotationReduction) {
                oldestRotationReduction = data._rotationSpeedModifier;
            }
        }

        _freezeMovementSpeedScalar = 1f + oldestReduction;
        _freezeRotationSpeedScalar = 1f + oldestRotationReduction;
    }
    #endregion

    /// <summary>
    /// Shared inert instance for callers that need an IMobilityModule without a component.
    /// </summary>
    public static IMobilityModule dummyModule = new DummyMobilityModule();
}

/// <summary>
/// Container for holding rigidbody override properties.
/// </summary>
public class HeldEntityProperties :  ReusableObjectBase<HeldEntityProperties> {
    /// <summary>
    /// Set by AttachHeldEntity only after the target accepts the override.
    /// </summary>
    public Entity heldEntity;
    /// <summary>
    /// The module whose rigidbody the held entity borrows; _activeRigidbody and rigidbodyRoot
    /// resolve through it.
    /// </summary>
    public IEntityHolder entityHolder;
    /// <summary>
    /// Parent restored by ForceRelease when the entity is released.
    /// </summary>
    public Transform originalParent;

    public float initialMass;
    public float initialDrag;

    /// <summary>
    /// Holds the destroyed Rigidbody's settings until ForceRelease copies them onto the new
    /// component; the instance is created once and kept across pool reuse.
    /// </summary>
    public PooledRigidBodySavedProperties rigidbodyProperties = new PooledRigidBodySavedProperties();

    /// <summary>
    /// Clears only the entity and holder references; the other fields keep their values until the
    /// next attach overwrites them.
    /// </summary>
    public override void ObjectPoolRecycle() {
        heldEntity = null;
        entityHolder = null;
    }

    /// <summary>
    /// Passes to the base Recycle only when inUse is false.
    /// </summary>
    public override void Recycle() {
        if(!inUse) {
            base.Recycle();
        }
    }
}

/// <summary>
/// Pooled record of one queued timed force.
/// </summary>
public class SustainedForce : ReusableObjectBase<SustainedForce> {
    public Vector3 _force;
    public Vector3 _impactPoint;
    /// <summary>
    /// Remaining seconds, reduced by the fixed step each physics step until it reaches zero or
    /// less.
    /// </summary>
    public float _duration;
    /// <summary>
    /// ApplyForce stores only Impulse or VelocityChange here.
    /// </summary>
    public ForceMode _forceType;

    /// <summary>
    /// Resets every field to its default so a reused instance starts empty.
    /// </summary>
    public override void ObjectPoolRecycle() {
        _force = Vector3.zero;
        _impactPoint = Vector3.zero;
        _duration = 0f;
        _forceType = ForceMode.Force;
    }
}

/// <summary>
/// Empty Mobility Module for simulating interface interaction without requirement of a component.
/// </summary>
public class DummyMobilityModule : IMobilityModule {
    public Rigidbody entityRigidbody {
        get {
            return null;
        }
    }

    public Vector3 velocity {
        get {
            return Vector3.zero;
        }

        set {

        }
    }

    public Vector3 angularVelocity {
        get {
            return Vector3.zero;
        }

        set {

        }
    }

    public float drag {
        get {
            return 0;
        }
    }

    /// <summary>
    /// Matches MobilityModule's mass when it has no rigidbody.
    /// </summary>
    public float mass {
        get {
            return 1.0f;
        }
    }

    public float baseDrag {
        get {
            return 0f;
        }

        set {

        }
    }

    public float baseMass {
        get {
            return 1f;
        }

        set {

        }
    }

    public void ApplyDragModifier(float modifier) {

    }

    public void ApplyMassModifier(float modifier) {

    }

    public bool isKinematic {
        get {
            // Reports false, whereas MobilityModule reports true when it has no rigidbody.
            return false;
        }

        set {
            
        }
    }

    public void ReleaseRotationLock(float duration) {

    }

    public void AddTorque(Vector3 torqueForce) {

    }

    public void ApplyRotationLock() {

    }

    public void ApplyForce(Vector3 force, Vector3 impactPoint, ForceMode forceType, float forceDuration = 0, float releaseRotationLockDuration = 0) {

    }

    public bool OverrideRigidboy(HeldEntityProperties overrideProperties) {
        // Always refuses, so the dummy can never be held.
        return false;
    }

    public void ResetRigidbody() {

    }

    public bool AttachHeldEntity(Entity heldEntity) {
        return false;
    }

    public void ReleaseHeldEntity(Entity heldEntity) {

    }

    /// <summary>
    /// Stored but read nowhere in this class.
    /// </summary>
    public float MaxGrappledDuration { get; set; }

    public void ReleaseHeldEntities() {

    }

    public bool IsGrabbable() {
        return false;
    }

    /// <summary>
    /// Auto-properties start false and are never set here.
    /// </summary>
    public bool allowAttachedEntityRelease { get; set; }

    public bool allowEntityToBeGrabbed { get; set; }

    public bool EntityIsHeld(Entity heldEntity) {
        return false;
    }

    public Entity GetHeldEntity() {
        return null;
    }

    public bool isHeld {
        get {
            return false;
        }
    }

    public void ApplyStatTable() {

    }

    public void AddFreezeElementModifier(FrozenStatusEffectData data) {

    }

    public void RemoveFreezeElementModifier(FrozenStatusEffectData data) {

    }
}
