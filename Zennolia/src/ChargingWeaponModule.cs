/*
 * Fires a charged shot through a state machine driven by animation events. The "StartCharge" event
 * locks the module, starts the charge sound and effect, and schedules ChargeComplete after
 * chargeDuration, which fires and moves to recoiling. Update returns the weapon to idle once
 * "FireWeapon" stops, or cancels if "AimWeapon" stops while charging. While an AI target is held,
 * Update also steers the ship toward a blended lead point each frame. ResetModule must run first,
 * since it finds the sequencer and spawns the charge effect that Detach destroys.
 */
using UnityEngine;
using CustomExtensions;
using Interface = CYDefinitions.Interface;

public class ChargingWeaponModule : ProjectileWeaponModule, IAnimationStringEventKeyReceiver {

    public GameObject chargeEffect;
    public float chargeDuration;
    private float _chargeCounter;
    private BodyAnimationSequencer _bodySequencer;
    private IWeaponChargeEffect _chargeEffect;
    private GameObject _chargeEffectObj;
    public AnimationCurve aimLeadCurve;
    /// <summary>
    /// Animator bool that requests the charge animation; ActivateAbility sets it and the release,
    /// fire, recoil-end and cancel paths clear it.
    /// </summary>
    private const string _chargeKey = "ChargeAttack";
    private Transform _targetTransform;
    /// <summary>
    /// Fraction of chargeDuration during which AimAtTarget keeps steering; at 0.5 with a 2 s
    /// charge, the heading freezes after 1 s.
    /// </summary>
    public float followTargetPortion = 1.0f;


    public float recoilDuration;

    private WeaponState _currentState = WeaponState.idle;

    protected override void ResetModule()
    {
        base.ResetModule();
        // Takes the first socket of each type, so the body needs at least one
        // BodyAnimationSequencer and one ChargeEffect socket or the index throws.
        _bodySequencer = (entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0] as Component).GetComponent<BodyAnimationSequencer>();
        Transform effectTransform = (entity.body.GetSockets(Socket.InputType.ChargeEffect)[0] as Component).transform;
        _chargeEffectObj =
            Instantiate(chargeEffect, effectTransform.position, effectTransform.rotation);
        // Parenting keeps the spawned effect attached to the socket as the body moves.
        _chargeEffectObj.transform.parent = effectTransform;
        _chargeEffect = _chargeEffectObj.GetComponent(typeof(IWeaponChargeEffect)) as IWeaponChargeEffect;
        if( _bodySequencer )
        {
            // AnimationEventPassthrough receives only the keys registered here.
            _bodySequencer.RegisterForAnimationEventKey(this, "ShootStart");
            _bodySequencer.RegisterForAnimationEventKey(this, "EndRecoil");
            _bodySequencer.RegisterForAnimationEventKey(this, "StartCharge");
        }
    }

    public override void Detach()
    {
        base.Detach();
        _bodySequencer = null;
        gameObject.DestroyPooled(_chargeEffectObj);
        _chargeEffect = null;
    }

    public void Update()
    {
        if( _targetTransform != null )
        {
            AimAtTarget();
        }

        if( _bodySequencer )
        {
            // The animator leaving its fire or aim state is what ends recoil or aborts a charge,
            // so these checks need a sequencer.
            if( _currentState == WeaponState.recoiling && !_bodySequencer.CheckStateActive("FireWeapon") ) {
                EndRecoil();
            }
            else if ( _currentState == WeaponState.charging && !_bodySequencer.CheckStateActive("AimWeapon") )
            {
                CancelCharge();
            }
        }
    }

    public override void ActivateAbility()
    {
        if (entity.damage.StatusEffectActive(StatusEffects.Electrified))
        {
            return;
        }

        // Charging starts only from idle and only when no module on the entity is locked, so this
        // module's own lock from StartCharge also blocks other modules.
        if ( _currentState == WeaponState.idle
             && entity.GetModulesWithState(ModuleStates.Locked).Count == 0
             && _bodySequencer != null )
        {
            _bodySequencer.SetBool(_chargeKey, true);
        }
    }

    public override void DeactivateAbility()
    {

        // Calling this for the weapon group
        base.DeactivateAbility();

        // Once charging has begun, releasing does not cancel it; the charge runs on until
        // ChargeComplete fires.
        if ( _currentState == WeaponState.idle )
        {
            _bodySequencer.SetBool(_chargeKey, false);
        }
    }

    private void StartCharge()
    {
        AddModuleState(ModuleStates.Locked);
        if (entity.brain is AIBrain)
        {
            _targetTransform = ((AIBrain)entity.brain).GetComponent<ShipAIBase>().Target;

            if (_targetTransform != null)
            {
                // Restarts the timer that AimAtTarget uses for its steering cutoff and its
                // aimLeadCurve input.
                _chargeCounter = 0;
                SetTargetLockOverride();
            }
        }

        _currentState = WeaponState.charging;
        PlayMuzzleChargeSound(chargeDuration);
        // Called by name, so CancelCharge must cancel this same string to stop a pending shot.
        Invoke("ChargeComplete", chargeDuration);
        (entity as IAIEntity).CYGameInterfaceComponent.InitiatePrimaryWeaponFire();
        _chargeEffect.Charge(chargeDuration);
    }

    private void PlayMuzzleChargeSound(float chargeDuration)
    {

        for ( int i = 0; i < _launchPointGroups.Count; ++i )
        {

            var launchPointGroup = _launchPointGroups[i];

            for ( int j = 0; j < launchPointGroup.Count; ++j )
            {
                var muzzleScript = launchPointGroup[j].gameObject.GetComponent<MuzzleScript>();
                if ( muzzleScript != null )
                {
                    muzzleScript.PlayChargeSound(chargeDuration);
                }
            }
        }
    }

    private void SetTargetLockOverride()
    {
        (entity as AIEntity).CYGameInterfaceComponent.SetEngineOverride(true);
    }

    private void ChargeComplete()
    {
        // The weapon has charged already when its released early
        if( _bodySequencer != null && _currentState == WeaponState.charging )
        {
            _bodySequencer.SetBool(_chargeKey, false);
            // Fires only if the state is still charging, so a charge already cancelled or ended
            // does not fire.
            FireProjectile(true, true);
            (entity as IAIEntity).CYGameInterfaceComponent.EndFirePrimaryWeapon();
            _currentState = WeaponState.recoiling;
        }
    }

    public void AnimationEventPassthrough(string eventKey)
    {
        // A "ShootStart" event during recoil fires another volley, and the state stays recoiling.
        if ( eventKey == "ShootStart" && _currentState == WeaponState.recoiling )
        {
            FireProjectile(true, true);
            _currentState = WeaponState.recoiling;
        }
        else if ( eventKey == "StartCharge" && _currentState == WeaponState.idle )
        {
            StartCharge();
        }
    }

    private void EndRecoil()
    {
        if( _bodySequencer != null )
        {
            _bodySequencer.SetBool(_chargeKey, false);
            _currentState = WeaponState.idle;
        }

        (entity as AIEntity).CYGameInterfaceComponent.SetEngineOverride(false);
        if ( _targetTransform != null )
        {
            _targetTransform = null;
        }

        RemoveModuleState(ModuleStates.Locked);
    }

    private void CancelCharge()
    {

        if ( _bodySequencer != null )
        {
            _currentState = WeaponState.idle;
            _bodySequencer.SetBool(_chargeKey, false);
        }
        (entity as AIEntity).CYGameInterfaceComponent.SetEngineOverride(false);

        if( _targetTransform != null)
        {
            _targetTransform = null;
        }

        RemoveModuleState(ModuleStates.Locked);
        // Without this, a cancelled charge would still fire when the scheduled ChargeComplete ran.
        CancelInvoke("ChargeComplete");

        if( _chargeEffect != null )
        {
            _chargeEffect.CancelCharge();
            StopMuzzleChargeSound();
        }
        (entity as IAIEntity).CYGameInterfaceComponent.EndFirePrimaryWeapon();
    }

    private void AimAtTarget()
    {

        _chargeCounter += Time.deltaTime;

        ShipEngineModule engines = (entity.mobility as ShipEngineModule);
        // Full stabilization is set every frame a target is held, even after steering stops.
        engines.SetStabilizationThrottle(1.0f);

        // Past the follow portion the heading is no longer updated, so the final aim stays fixed
        // for the rest of the charge.
        if ( _chargeCounter > (followTargetPortion * chargeDuration) )
        {
            return;
        }

        Vector3 delta = Vector3.zero;
        Vector3 vr = Vector3.zero;
        Vector3 targetPos = Vector3.zero;
        // Uses only the first current muzzle point; its offset from the body centre is treated as
        // the launch offset.
        Vector3 muzzlePoint = GetCurrentMuzzlePoints()[0].position;
        Vector3 firingSolution = ( muzzlePoint - entity.body.position );
        if ( CYTagsManager.CheckTag(_targetTransform.gameObject, "entity") ) // This is cheaper, but in a pinch we could use an interface
        {
            targetPos = _targetTransform.GetComponent<Entity>().body.position;
            var sqrDist = ( targetPos - entity.body.position ).sqrMagnitude;
            // A target closer than the muzzle offset is skipped, because subtracting the offset
            // would move the aim point behind the ship.
            if ( sqrDist < firingSolution.sqrMagnitude ) // We can't fire yet, the origin of the projectiles are too far in front
            {
                return;
            }
            // Shifts the aim point back by the muzzle offset so the heading is taken from the body
            // centre.
            targetPos -= firingSolution; // Minus muzzle launch offset
            delta = ( targetPos - entity.body.position );
            vr = _targetTransform.GetComponent<Entity>().mobility.velocity - entity.mobility.velocity;
        }
        else
        {
            targetPos = _targetTransform.position;
            if ( (targetPos - entity.body.position).sqrMagnitude < firingSolution.sqrMagnitude )// We can't fire yet, the origin of the projectiles are too far in front
            {
                return;
            }
            targetPos -= firingSolution; // Minus muzzle launch offset
            delta = ( _targetTransform.position - entity.body.position ); 
            vr = _targetTransform.GetComponent<Rigidbody>().velocity - entity.mobility.velocity; // assume this is a rigidbody
        }

        // Sanity check: is the shot even possible?
        float timeOfImpact = CalculateTimeOfImpact(delta, vr);
        // A non-positive time means no intercept, so the code aims straight at targetPos instead.
        if (timeOfImpact > 0)
        {
            var targetVelocity = vr;
            Vector3 impactWorldLoc = targetPos + ( timeOfImpact * targetVelocity );


            // Lerp between aiming right at the target and aiming at the calculated impact location
            float lerpVal = aimLeadCurve.Evaluate(Mathf.Clamp01(_chargeCounter / chargeDuration));
            // The curve takes the charge progress and sets how far the aim moves toward the lead
            // point; a value of 0.25 aims a quarter of the way from the target to the intercept
            // point.
            impactWorldLoc = Vector3.Lerp(targetPos, impactWorldLoc, lerpVal);
            engines.SetHeading((impactWorldLoc - entity.body.position).normalized);
        }
        else
        {
            engines.SetHeading((targetPos - entity.body.position).normalized);
        }
    }

    /// <summary>
    /// Solves |delta + vr t| = MuzzleVelocity t as a t² + b t + c = 0. For delta (100,0,0), vr zero
    /// and muzzle speed 50: a = -2500, b = 0, c = 10000, discriminant 1e8, t = 20000 / 10000 = 2.
    /// </summary>
    float CalculateTimeOfImpact(Vector3 delta, Vector3 vr)
    {
        float a = vr.sqrMagnitude - ( MuzzleVelocity * MuzzleVelocity );
        float b = 2 * Vector3.Dot(vr, delta);
        float c = delta.sqrMagnitude;

        float discriminant = ( b * b ) - ( 4 * a * c );
        if ( discriminant > 0 )
        {
            return ( 2 * c ) / ( Mathf.Sqrt(discriminant) - b );
        }
        // -1 is the no-solution marker tested by AimAtTarget.
        return -1;
    }

    enum WeaponState
    {
        charging,
        recoiling,
        releasing,
        idle,
        charged
    }
}
