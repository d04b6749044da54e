/*
 * Grab ability for the cave spider. While the ability is active, an entity entering the trigger is
 * attached if it has no excluded tag and is grabbable. The entity is then parented to the target
 * mount and dealt initial damage, then held and pulled into place each Update. Non-player targets
 * take periodic damage while held; player targets are let go after maxPlayerMunchTime. A trigger
 * that arrives while the ability is inactive is kept in _collidedTarget and grabbed once the
 * ability turns on. Deactivation spits a held target along a curve to a random point ahead and
 * applies knockback damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CaveSpiderGrabModule : AbilityModule, IEntityTriggerCollisionListener
{
    public enum ReleaseTargetAnimationTypes
    {
        Throw,
        Retreat,
        ThrowAndRetreat
    }

    /// <summary>
    /// Selects which release animation trigger Patooie sets.
    /// </summary>
    public ReleaseTargetAnimationTypes releaseAnimationType = ReleaseTargetAnimationTypes.Retreat;
    /// <summary>
    /// Any match in this list makes an entity ungrabbable; an empty list rejects no one.
    /// </summary>
    public List<string> excludedTags = new List<string>();
    /// <summary>
    /// Full spread in degrees around the spider's heading; e.g. 60 allows up to 30 degrees either
    /// side.
    /// </summary>
    public float maxEjectionAngle;
    /// <summary>
    /// Horizontal distance from the target's dropped position to its landing point.
    /// </summary>
    public float ejectionRadius;
    public float ejectionForce;
    /// <summary>
    /// Sampled over 0..1 of spitInterval to shape both the height and lateral progress of the spit
    /// arc.
    /// </summary>
    public AnimationCurve ejectionCurve;
    public float periodicDamageInterval = 1.0f;

    /// <summary>
    /// Seconds a player target is held before the ability deactivates itself; non-player targets
    /// are not limited by this.
    /// </summary>
    public float maxPlayerMunchTime = 5.0f;

    /// <summary>
    /// Duration of the spit arc in seconds.
    /// </summary>
    public float spitInterval = 0.75f;

    public DirectDamage playerDamageInfo;
    public DirectDamage initialDamageInfo;
    public DirectDamage periodicDamageInfo;
    public AudioClipReference munchSound;
    public AudioClipReference ejectionSound;

    private Entity _target;
    private bool _targetIsPlayer = false;
    private float _initialYPos;
    /// <summary>
    /// Blocks a second trigger-started grab until DeactivateAbility clears it.
    /// </summary>
    bool isStartedGrab;

    /// <summary>
    /// Candidate seen by the trigger while the ability was inactive; Update grabs it once the
    /// ability becomes active.
    /// </summary>
    Entity _collidedTarget;
    /// <summary>
    /// Seconds the current target has been held. A positive value makes Update run MunchMunchMunch
    /// instead of grabbing.
    /// </summary>
    float _munchCount = 0;
    /// <summary>
    /// Starts at float.MinValue so the first periodic damage lands on the first held frame.
    /// </summary>
    float _lastPeriodicDamageTime = float.MinValue;

    public bool hasTarget { get { return this._target != null; } }

    private Transform targetMount;

    private BodyAnimationSequencer _animationSequencer;

    const string _kPlayerDamageLookupName = "CaveSpiderGrabModule_Player";
    const string _kInitialDamageLookupName = "CaveSpiderGrabModule_Initial";
    const string _kPeriodicDamageLookupName = "CaveSpiderGrabModule_Periodic";

	/// <summary>
	/// Stat values are synced first. Each lookup below takes the first socket of its type, so each
	/// of those sockets must exist on the body.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

        ApplyStatTable();
    
        TransformPositionMarkerSocket targetMountSocket = this.entity.body.GetSockets(Socket.InputType.TransformPositionMarker)[0] as TransformPositionMarkerSocket;
        // The mount is the marker transform at the TargetMount index; targets are parented here
        // and pulled toward it.
        targetMount = targetMountSocket.referenceTransforms[(int)CaveSpiderPositionMarkers.TargetMount];

        BodyAnimationSequencerSocket animationSequencerSocket = this.entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0] as BodyAnimationSequencerSocket;
        _animationSequencer = animationSequencerSocket.GetComponent<BodyAnimationSequencer>();

        FrontFiringWeaponSocket frontFiringWeaponSocket = this.entity.body.GetSockets(Socket.InputType.FrontFiringWeapon)[0] as FrontFiringWeaponSocket;
        TriggerCollisionSubHandler collisionSubHandler = frontFiringWeaponSocket.GetComponent<TriggerCollisionSubHandler>();
        // Connects the front weapon socket's trigger sub-handler to this object's root handler, so
        // that its trigger contacts reach this object.
        collisionSubHandler.SetRootHandler(GetComponent<TriggerCollisionRootHandler>());
    }

    public override void ApplyStatTable()
    {
        base.ApplyStatTable();

        playerDamageInfo.SynchronizeValues(entity.statTable);
        initialDamageInfo.SynchronizeValues(entity.statTable);
        periodicDamageInfo.SynchronizeValues(entity.statTable);
    }

    public void Update()
    {
        // Holding a target takes priority. A pending candidate is grabbed only when nothing is
        // held and the spider is alive.
        if (_abilityActive)
        {
            if (_munchCount > 0)
            {
                MunchMunchMunch();
            }
            else if (_collidedTarget && entity.damage.currentEffectiveHealth > 0)
            {
                // GrabTarget clears _collidedTarget before its first yield, so the next Update
                // does not start a second grab.
                StartCoroutine(GrabTarget(_collidedTarget));
            }
        }
    }

    public void OnEntityTriggerEnter(Entity triggerEntity)
    {
        // Requires no current target and no grab already in progress, as well as the tag and
        // grabbability checks.
        if (IsGrabbableTarget(triggerEntity.gameObject) && _target == null && triggerEntity.mobility.IsGrabbable() && !isStartedGrab)
        {
            if (abilityActive)
            {
                isStartedGrab = true;
                StartCoroutine(GrabTarget(triggerEntity));
            }
            else
            {
                _collidedTarget = triggerEntity;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then rechecks that the ability is still active and the spider alive. If
    /// mobility refuses to attach, _target is cleared again.
    /// </summary>
    IEnumerator GrabTarget(Entity triggerEntity)
    {
        _collidedTarget = null;

        yield return null;

        if (!_abilityActive || entity.damage.currentEffectiveHealth <= 0)
        {
            yield break;
        }

        this._target = triggerEntity;
        if (this._target != null && entity.mobility.AttachHeldEntity(this._target))
        {
            GameplayEventManager.SendGameplayEvent<ObjectGrabbedEvent>(
            ReusableObjectBase<ObjectGrabbedEvent>.NewObject().Init(
                ObjectGrabbedEvent.GrabbedGameplayEventType.Attached,
                this.entity.gameObject, this._target.gameObject));

            // Ship-engine targets have rotation and acceleration halted while held; Detach and
            // Patooie undo this.
            if (this._target.mobility as ShipEngineModule)
            {
                (this._target.mobility as ShipEngineModule).FreezeRotation(true);
                (this._target.mobility as ShipEngineModule).HaltAcceleration(true);
            }
            _animationSequencer.SetBool("HasTarget", true);
            this._target.transform.parent = this.targetMount; // Attach to mount

            _targetIsPlayer = CYTagsManager.CheckTag(_target.gameObject, "player");
            DealInitialDamage();
            // Seeding with deltaTime makes _munchCount positive, so the next Update starts
            // holding.
            _munchCount = Time.deltaTime;
        }
        else
        {
            _target = null;
        }
    }

    bool IsGrabbableTarget(GameObject target)
    {
        // A dead spider grabs nothing.
        if (entity.damage.currentEffectiveHealth <= 0)
        {
            return false;
        }

        for (int i = 0; i < excludedTags.Count; ++i)
        {
            if (CYTagsManager.CheckTag(target, excludedTags[i]))
            {
                return false;
            }
        }

        return true;
    }

    void DealInitialDamage()
    {
        DirectDamage useDamageInfo = _targetIsPlayer ? playerDamageInfo : initialDamageInfo;
        // Players use playerDamageInfo; everything else uses initialDamageInfo.
        DamageInfo info = useDamageInfo.GenerateStubDamageInfo(this.entity.body.modelSpaceRoot.forward, this._target.transform.position, 1f, 1f);

        info._damageID = this.gameObject.GetInstanceID();

        this._target.damage.DealDamage(info);
    }

    void MunchMunchMunch()
    {
        if (_target && entity.mobility.EntityIsHeld(_target))
        {
            // The lerp factor reaches 1 after 0.15 s held. For example, at 0.05 s the target moves
            // a third of the remaining gap to the mount this frame, and it turns toward facing
            // against the spider's forward.
            _target.body.position = Vector3.Lerp(_target.body.position, targetMount.position, Mathf.Clamp01(_munchCount / 0.15f));
            _target.body.forward = Vector3.Slerp(_target.body.forward, -this.entity.body.modelSpaceRoot.forward, Mathf.Clamp01(_munchCount / 0.15f));

            // Periodic damage and the munch sound happen at most once per periodicDamageInterval,
            // and only for non-player targets.
            if (!_targetIsPlayer && Time.time - _lastPeriodicDamageTime > periodicDamageInterval)
            {
                _lastPeriodicDamageTime = Time.time;
                DirectDamage useDamageInfo = periodicDamageInfo;
                DamageInfo info = useDamageInfo.GenerateStubDamageInfo(this.entity.body.modelSpaceRoot.forward, this._target.body.position, 1f, 1f);

                info._damageID = this.entity.GetInstanceID();


                this._target.damage.DealDamage(info);

                AudioSourceManager.PlayClipAtPoint(munchSound, entity.body.position);
            }

            _munchCount += Time.deltaTime;

            if (_munchCount > maxPlayerMunchTime)
            {
                // Non-player targets are not released by time here. They stay until they are no
                // longer held or the ability is deactivated elsewhere.
                if(_targetIsPlayer)
                    DeactivateAbility();
            }
        }
        else
        {
            // The target is gone or mobility no longer holds it, so the ability ends.
            DeactivateAbility();
        }
    }

    /// <summary>
    /// Only a player target gets a Released event (if still held), ship controls restored and its y
    /// set to 0. Any target reference is dropped.
    /// </summary>
    public override void Detach()
    {
        base.Detach();

        if (_target != null && _targetIsPlayer)
        {
            if(entity.mobility.EntityIsHeld(_target))
            {
                GameplayEventManager.SendGameplayEvent<ObjectGrabbedEvent>(
                ReusableObjectBase<ObjectGrabbedEvent>.NewObject().Init(
                    ObjectGrabbedEvent.GrabbedGameplayEventType.Released,
                    this.entity.gameObject, this._target.gameObject));

                _target.mobility.ResetRigidbody();
            }

            if (this._target.mobility as ShipEngineModule)
            {
                (this._target.mobility as ShipEngineModule).FreezeRotation(false);
                (this._target.mobility as ShipEngineModule).HaltAcceleration(false);
            }
            _target.transform.position = new Vector3(_target.transform.position.x, 0, _target.transform.position.z);
        }

        _target = null;
        _collidedTarget = null;
    }

    public override void DeactivateAbility()
    {
        // Cleared even when already inactive, so a pending trigger is not grabbed later.
        _collidedTarget = null;

        if (!_abilityActive)
        {
            return;
        }

        base.DeactivateAbility();

        // A held target is spat out by Patooie, which clears _target itself when it finishes. An
        // unheld target is dropped at y 0 immediately.
        if (_animationSequencer)
        {
            _animationSequencer.SetBool("Idle", true);
            if(_target && entity.mobility.EntityIsHeld(_target))
            {
                StartCoroutine(Patooie());
            }
            else
            {
                if(_target)
                {
                    _target.transform.position = new Vector3(_target.transform.position.x, 0, _target.transform.position.z);
                }
                _animationSequencer.SetBool("HasTarget", false);
                _collidedTarget = null;
                _target = null;
            }
        }

        // Resetting the hold timer and grab flag lets a new grab start.
        _munchCount = 0;
        isStartedGrab = false;
    }

    /// <summary>
    /// Sets the release animation and sends the Released event. It then moves the target over
    /// spitInterval seconds from its current spot toward a ground point ejectionRadius away, within
    /// maxEjectionAngle of the spider's heading. If the target is still held at the end, knockback
    /// damage is applied.
    /// </summary>
    IEnumerator Patooie()
    {
        switch(releaseAnimationType)
        {
            case ReleaseTargetAnimationTypes.Retreat:
                _animationSequencer.SetTrigger("ReleaseTarget", true);
                break;

            case ReleaseTargetAnimationTypes.Throw:
                _animationSequencer.SetTrigger("ReleaseTarget_Throw", true);
                break;

            case ReleaseTargetAnimationTypes.ThrowAndRetreat:
                _animationSequencer.SetTrigger("ReleaseTarget_ThrowAndRetreat", true);
                break;

        }

        if (_target != null)
        {
            GameplayEventManager.SendGameplayEvent<ObjectGrabbedEvent>(
                        ReusableObjectBase<ObjectGrabbedEvent>.NewObject().Init(
                            ObjectGrabbedEvent.GrabbedGameplayEventType.Released,
                            this.entity.gameObject, this._target.gameObject));
        }

        AudioSourceManager.PlayClipAtPoint(ejectionSound, entity.body.position);

        _initialYPos = 0;

        Vector3 startPos = _target.transform.position;
        Vector3 centerEndPos = new Vector3(startPos.x, _initialYPos, startPos.z);
        // Heading in the XZ plane in degrees. For example, forward (0,0,1) gives 90, so with
        // maxEjectionAngle 60 the angle falls in 60..120 degrees before conversion to radians.
        float spiderForwardAngle = Mathf.Atan2(this.entity.body.forward.z, this.entity.body.forward.x) * Mathf.Rad2Deg;
        float randomAngle = (spiderForwardAngle + Random.Range(-maxEjectionAngle * 0.5f, maxEjectionAngle * 0.5f)) * Mathf.Deg2Rad;
        Vector3 ejectionDirection = new Vector3(Mathf.Cos(randomAngle), 0, Mathf.Sin(randomAngle));
        Vector3 endPos = centerEndPos + ejectionDirection * ejectionRadius;

        float spitCount = 0;
        // Stops early if the target is destroyed or no longer held.
        while (_target && (entity.mobility.EntityIsHeld(_target) && spitCount < spitInterval))
        {
            float heightProgress = ejectionCurve.Evaluate(Mathf.Clamp01(spitCount / spitInterval));
            // The lateral progress mirrors the curve. With curve(x)=x² at t 0.25, height progress
            // is 0.0625 and lateral progress is 1 - 0.5625 = 0.4375.
            float lateralProgress = 1.0f - ejectionCurve.Evaluate(1.0f - Mathf.Clamp01(spitCount / spitInterval));

            Vector3 currEndPos = Vector3.Lerp(centerEndPos, endPos, lateralProgress);
            _target.transform.position = Vector3.Lerp(startPos, currEndPos, heightProgress);

            spitCount += Time.deltaTime;

            yield return null;
        }

        // Only a target still held after the arc is snapped to the end point, restored and knocked
        // back along ejectionDirection times ejectionForce as a velocity change.
        if(_target && entity.mobility.EntityIsHeld(_target))
        { 
            Entity _targetToEject = _target;
            _target.transform.position = endPos;
            _target.mobility.ResetRigidbody();

            if (this._target.mobility as ShipEngineModule)
            {
                (this._target.mobility as ShipEngineModule).FreezeRotation(false);
                (this._target.mobility as ShipEngineModule).HaltAcceleration(false);
            }

            // Damage and knockback data come from ReusableObjectBase pools.
            DamageInfo ejectionDamages = ReusableObjectBase<DamageInfo>.NewObject();
            ejectionDamages._damageID = this.gameObject.GetInstanceID();
            ejectionDamages._damageTypes.Add(DamageTypes.Explosion);
            ejectionDamages._dealKnockback = true;
            KnockbackStatusEffectData knockbackData = ReusableObjectBase<KnockbackStatusEffectData>.NewObject();
            knockbackData._knockbackForce = ejectionDirection * ejectionForce;
            ejectionDamages._knockbackType = ForceMode.VelocityChange;
            ejectionDamages._statusEffects.Add(knockbackData);

            _targetToEject.damage.DealDamage(ejectionDamages);
        }
        // Cleared whether or not the ejection ran.
        _target = null;

        if(_animationSequencer)
        {
            _animationSequencer.SetBool("HasTarget", false);
        }
    }

    public void OnEntityTriggerExit(Entity triggerEntity)
    {
        // Only the pending candidate is forgotten; a held target is unaffected.
        if (triggerEntity == _collidedTarget)
        {
            _collidedTarget = null;
        }
    }
}
