/*
 * Drives a ship's movement under Unity physics. Each fixed step it turns the physics facing toward
 * a requested heading and builds that step's acceleration from thrust, strafe, boost or
 * stabilization input. It adds a velocity-squared drag tuned so each input settles at its terminal
 * speed, bends the result along a wall being slid on, and applies it as a force. Callers set
 * throttles, boost and heading through the Set methods; FixedUpdateManaged consumes them,
 * UpdateManaged copies the resulting facing onto the body, and LateUpdateManaged drives engine
 * effects and controller rumble from the flags of the last step. Collision callbacks keep two
 * pooled lists of wall contacts that damp turning into walls and redirect motion along them, while
 * module states such as Background, Stunned, Grabbed and RigidbodyOverride freeze rotation, halt
 * acceleration or switch the engine off. A separate roll path tilts the model from bank angle,
 * drift and an explicit roll curve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

[LinkedComponent(typeof(MobilityModule))]
public class ShipEngineModule : MobilityModule, IShipEngineModule,
    MonoBehaviourUpdateManager.ILateUpdateReceiver, ICollisionEnterDetailed, ICollisionStayDetailed, ICollisionExitDetailed
{
	/// <summary>
	/// Cap on acceleration size: FixedUpdateManaged clamps the per-step acceleration to this value
	/// divided by fixedDeltaTime, and UpdateDragForce clamps drag so that drag times fixedDeltaTime
	/// stays at or below it.
	/// </summary>
	private static float k_maxAccelerationThreshold = 5000000.0f;
    
    public enum EngineEffectType
    {
        Thrust,
        Reverse,
        Boost,
        ReverseBoost,
        Stabilize,
        StrafeLeft,
        StrafeRight,
        StrafeBoostLeft,
        StrafeBoostRight,
        Juke,
        EngineInactive
    }

    public enum ThrustDirection
    {
        Normal,
        Inverted
    }

    public enum VelocityGrowth
    {
        Positive,
        Negative,
        Neutral
    }

    public enum VelocitySource
    {
        Normal,
        Boost
    }

    [SharedComponentMember]
    protected EngineEffectType medialEngineState = EngineEffectType.EngineInactive;
    [SharedComponentMember]
    protected EngineEffectType lateralEngineState = EngineEffectType.EngineInactive;

    /// <summary>
    /// These are inputs only; SetMaxThrustSpeed and SetMaxBoostSpeed copy them into the effective
    /// terminal speeds that drag and slowdown actually read, so editing these fields alone changes
    /// nothing until a setter or a Recalculate method runs.
    /// </summary>
    public float thrustTerminalVelocity;
    public float boostTerminalVelocity;
    /// <summary>
    /// Speed lost per second by the running terminal speed after boost ends, set as (boost terminal
    /// − thrust terminal) / boostToThrustInterval, e.g. (20 − 10) / 0.5 = 20 per second, and 0 when
    /// the interval is not positive.
    /// </summary>
    protected float boostSlowdownRate;

    /// <summary>
    /// Unscaled accelerations; SetThrustAcceleration and SetBoostAcceleration multiply them by
    /// accelerationScalar (100 × rigidbody mass) to get the values fed into the per-step force.
    /// ApplyStatTable overwrites these defaults.
    /// </summary>
    public float thrustAcceleration = 5.0f;
    public float boostAcceleration = 10.0f;
    /// <summary>
    /// Requested as PerPhysicsFrame energy on each step that boost is held; applyBoost only reports
    /// boost when UseEnergy succeeds.
    /// </summary>
    public float boostEnergyCost = 10.0f;
    public float boostToThrustInterval = 0.5f;

    /// <summary>
    /// Evaluated on |bankAngle| / 90 clamped to 1 to scale strafe acceleration, only when
    /// splitMedialAndLateral is set and the raw thrust throttle is nonzero.
    /// </summary>
    public AnimationCurve _StrafeImpactCurve;
    public bool splitMedialAndLateral = false;
    
    /// <summary>
    /// Base turn rate; the rotate methods multiply it by Rad2Deg and the fixed step, so 8 with a
    /// 0.02 s step turns at most about 9.2 degrees per step before dampening. ApplyStatTable
    /// overwrites it.
    /// </summary>
    public float rotationSpeed = 8;
    // Normally, angle outputed from the double joystick is normalized to a uniform distance
    // Allow invididual classes to decided if they want the more natural evolving magnitude being output from the controller
    public bool useRotationHeadingMagnitude = true;
    /// <summary>
    /// Shapes how thrust rumble moves from its starting values toward 0.1 over the first 0.6 s of
    /// thrust.
    /// </summary>
    public AnimationCurve thrustRumbleCurve;
    /// <summary>
    /// Lowest speed-retention factor on a wall impact: at the steepest hit the change from
    /// post-impact speed to slide speed is multiplied by this instead of by 1.
    /// </summary>
    public float minWallAccelerationReduction = 0.1f;
    /// <summary>
    /// Maps impact angle / 90 (clamped 0..1) to the blend between factor 1 and
    /// minWallAccelerationReduction.
    /// </summary>
    public AnimationCurve wallSlidingAccelerationCurve = new AnimationCurve();
    /// <summary>
    /// Gates wall bookkeeping: collider registration in ResetModule and the enter and stay handlers
    /// return early when false.
    /// </summary>
    public bool wallSlidingEnabled = false;

    /// <summary>
    /// Pooled record of one contact between a ship collider and a wall collider. collisionFrame is
    /// the step counter up to which the record stays valid, relativeCollisionPoint is kept in
    /// entity-local space so it moves with the ship, and impactSide is the turn direction that
    /// points into the wall.
    /// </summary>
    [Serializable]
    private class WallCollision : ReusableObjectBase<WallCollision>
    {
        public Collider selfCollider;
        public Collider wallCollider;
        public Vector3 relativeCollisionPoint;
        public float impactSide;
        public int collisionFrame;

        /// <summary>
        /// Two records are equal when they pair the same self and wall colliders, the same pairing
        /// the collision handlers match on.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            WallCollision wallCollision = obj as WallCollision;
            if (wallCollision != null)
            {
                return wallCollision.wallCollider == wallCollider && wallCollision.selfCollider == selfCollider;
            }
            
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Runs when the record goes back to the pool; clearing the colliders and setting the frame
        /// to 0 makes a recycled record read as stale.
        /// </summary>
        public override void ObjectPoolRecycle()
        {
            collisionFrame = 0;
            selfCollider = null;
            wallCollider = null;
        }
    }

    /// <summary>
    /// Turn direction (−1 or +1) taken from the first rotate call that finds it zero; with momentum
    /// preservation a target on the other side is reached by turning the long way in this
    /// direction. _currentRotationDirectionAbsolute holds the shortest-path sign from the latest
    /// call.
    /// </summary>
    [SharedComponentMember]
    protected float _currentRotationDirection = 0.0f;
    protected float _currentRotationDirectionAbsolute = 0.0f;
    /// <summary>
    /// Set to 90 in each rotate call; within this many degrees of the target the turn rate scales
    /// down linearly.
    /// </summary>
    protected float dampenAngleRange = 0.0f;

    protected bool _rotationLockDisabled = false;

    /// <summary>
    /// Contacts made by a collider whose root is not this entity; the newest valid entry decides
    /// which side rotation drag applies to.
    /// </summary>
    private List<WallCollision> _grappleCollisions = new List<WallCollision>();
    /// <summary>
    /// Contacts used to bend acceleration along a wall; entries are appended, so the last one is
    /// the newest and is checked first.
    /// </summary>
    private List<WallCollision> _slideCollisions = new List<WallCollision>();

    /// <summary>
    /// When set, the rotate methods keep turning in the remembered direction even if the target is
    /// nearer the other way.
    /// </summary>
    public bool _perserveRotationMomentum = false;
    public bool perserveRotationMomentum { get { return _perserveRotationMomentum; } set { _perserveRotationMomentum = value; } }
    
    /// <summary>
    /// Signed angle between physics forward and velocity (or reversed velocity), refreshed by
    /// CalculateBodyRotation while ship rolling is enabled.
    /// </summary>
    [SharedComponentMember]
    protected float _bankAngle;
    public virtual float bankAngle
    {
        get
        {
            return _bankAngle;
        }
    }

    public float rotationAngle { get; set; }

    /// <summary>
    /// Takes the model's local z rotation minus 90 degrees and round-trips it through a direction
    /// so the result lands in −180..180; z = 90 gives 0, z = 300 gives −150.
    /// </summary>
    public float rollHeadingAngle
    {
        get
        {
            var rads = (entity.body.modelSpaceRoot.localRotation.eulerAngles.z - 90.0f) * Mathf.Deg2Rad;
            Vector3 headingDir = new Vector3(Mathf.Cos(rads), 0, Mathf.Sin(rads));

            return Mathf.Atan2(headingDir.z, headingDir.x) * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// Evaluated on |_shipRollDegree| and multiplied by its sign and 360 for an extra roll; a curve
    /// value of 0.25 at degree −0.5 gives −90 degrees.
    /// </summary>
    public AnimationCurve explicitRollCurve;
    [SharedComponentMember]
    protected float _shipRollDegree;
    /// <summary>
    /// Drift roll in degrees, built up by UpdateRollAngle and pulled toward 0 by
    /// CalculateSideViewAngle as the heading is reached.
    /// </summary>
    protected float _currentRollAngle = 0.0f;
    /// <summary>
    /// Target model rotation last computed; kept while enableShipRolling is false so the model
    /// keeps easing toward it.
    /// </summary>
    private Quaternion _savedRollAngle;
    public float baseRollSpeed;
    public float maxRollSpeed;
    /// <summary>
    /// maxRollSpeed − baseRollSpeed, set in ResetModule and scaled by rollSpeedCurve on top of the
    /// base speed.
    /// </summary>
    private float _additionalRollSpeedRange;
    protected bool _overrideRollSpeed;
    protected float _rollSpeedOverride;
    /// <summary>
    /// An override wins outright; otherwise base speed plus the range scaled by the curve at |roll
    /// % 360| / 360, e.g. base 100, max 300 and a curve value of 0.5 at roll 180 give 200.
    /// </summary>
    protected virtual float rollSpeed
    {
        get
        {
            if (_overrideRollSpeed)
            {
                return _rollSpeedOverride;
            }
            
            float additionalSpeed = _additionalRollSpeedRange * rollSpeedCurve.Evaluate(Mathf.Abs(_currentRollAngle % 360.0f) / 360.0f);
            
            return baseRollSpeed + additionalSpeed;
        }
    }
    public AnimationCurve rollSpeedCurve;
    public AnimationCurve rollSpeedDampenCurve;

    /// <summary>
    /// Optional sibling component found in Initialize; LateUpdateManaged only drives effects when
    /// it is present.
    /// </summary>
    protected ShipEngineEffects _engineEffects;

    /// <summary>
    /// _shipDirection is the world facing produced by rotation this step; _thrustDirection is the
    /// world direction the last applied push used, forward for thrust and body right for strafe.
    /// </summary>
    [SharedComponentMember]
    protected Vector3 _shipDirection;
    [SharedComponentMember]
    protected Vector3 _thrustDirection;
    
    /// <summary>
    /// Raw throttles as callers last set them; the public throttle properties read 0 unless
    /// MoveShip marked that movement active this step.
    /// </summary>
    [SharedComponentMember]
    protected float _thrustThrottle;
    [SharedComponentMember]
    protected float _strafeThrottle;
    [SharedComponentMember]
    protected float _stabilizationThrottle;
    /// <summary>
    /// _boostEngaged is the request; _boostActive is whether boost was actually paid for this step.
    /// </summary>
    [SharedComponentMember]
    protected bool _boostEngaged;
    [SharedComponentMember]
    protected bool _thrustActive;
    [SharedComponentMember]
    protected bool _strafeActive;
    [SharedComponentMember]
    protected bool _stabilizationActive;
    [SharedComponentMember]
    protected bool _boostActive;
    /// <summary>
    /// Facing used by physics, in world space, or in _relativeHeadingParent's local space while a
    /// parent is set; rotation updates it each fixed step and UpdateManaged copies it to the body.
    /// </summary>
    [SharedComponentMember]
    protected Vector3 _physicsForward;
    [SharedComponentMember]
    protected bool _engineActive;
    protected bool _enginesSpoofed;
    [SharedComponentMember]
    protected bool _medialMovement = false;
    [SharedComponentMember]
    protected bool _lateralMovement = false;

    /// <summary>
    /// Requested world heading; its length scales the turn rate when useRotationHeadingMagnitude is
    /// true.
    /// </summary>
    [SharedComponentMember] protected Vector3 _currentHeading;
    public Transform _relativeHeadingParent;
    /// <summary>
    /// Requested heading in _relativeHeadingParent's local space, used instead of _currentHeading
    /// while that parent is set.
    /// </summary>
    protected Vector3 _currentRelativeHeading;

    /// <summary>
    /// accelerationScalar is this times the rigidbody mass, turning unscaled accelerations into
    /// force-sized values; mass 2 gives 200.
    /// </summary>
    protected readonly float accelerationUnitOfMeasure = 100;
    /// <summary>
    /// Speeds at or below this skip drag entirely.
    /// </summary>
    protected float velocityEpsilon = 0.1f;
    /// <summary>
    /// Coefficient k in drag = 0.5 × k × speed²; CalculateDrag picks k so drag equals the
    /// acceleration exactly at the terminal speed.
    /// </summary>
    protected float thrustDragActual;
    /// <summary>
    /// Below 1 only when SetRotationMassScalar is given a mass heavier than the rigidbody, which
    /// slows turning.
    /// </summary>
    protected float _rotationMassScalar = 1.0f;
    protected float _rotationSpeedScalar = 1.0f;
    /// <summary>
    /// Multiplier on the turn step toward a wall; set to 0.1 on a grapple contact and raised by 2
    /// per second back to 1 once no grapple contacts remain.
    /// </summary>
    private float _currRotationDrag = 1.0f;
    
    private float effectiveThrustTerminalVelocityIntern;
    /// <summary>
    /// Terminal speeds in force, filled by the SetMax methods or directly by the private
    /// terminal-velocity setters.
    /// </summary>
    public float effectiveThrustTerminalVelocity 
    { 
        get { return effectiveThrustTerminalVelocityIntern; } 
        protected set { effectiveThrustTerminalVelocityIntern = value; }
    }

    private float effectiveBoostTerminalVelocityIntern;
    public float effectiveBoostTerminalVelocity 
    { 
        get { return effectiveBoostTerminalVelocityIntern; } 
        protected set { effectiveBoostTerminalVelocityIntern = value; }
    }

    /// <summary>
    /// Layer bits for "Obstacles" and "Asteroids", built in Initialize; only walls on these layers
    /// are tracked, and the slide raycasts only hit these layers.
    /// </summary>
    [SharedComponentMember]
    protected int _collisionGlancingLayerMask = 0;

    private const float StatTableSpeedMultiplier = 1.5f; 

    /// <summary>
    /// The Scaled values are the unscaled accelerations times accelerationScalar; the Actual values
    /// mirror the unscaled ones.
    /// </summary>
    protected float thrustAccelerationActualScaled;
    protected float boostAccelerationActualScaled;
    protected float thrustAccelerationActual;
    protected float boostAccelerationActual;
    protected float accelerationScalar;
    /// <summary>
    /// _frameAcceleration gathers thrust, strafe or braking plus drag for the current step;
    /// _forwardAcceleration keeps the sum from before drag, which effects and roll use as the push
    /// direction.
    /// </summary>
    protected Vector3 _frameAcceleration;
    protected Vector3 _forwardAcceleration;
    /// <summary>
    /// Speed from the previous UpdateBankSpace call, compared to tell whether speed is rising or
    /// falling.
    /// </summary>
    protected float _lastSpeed;

    [SharedComponentMember]
    protected bool _freezeRotation;
    /// <summary>
    /// While set, MoveShip skips drag and FixedUpdateManaged applies no force.
    /// </summary>
    [SharedComponentMember]
    protected bool _haltAcceleration;

    /// <summary>
    /// Tracks thrust reversals to decide when bank angles use reversed velocity.
    /// </summary>
    [SharedComponentMember]
    protected VelocityInfo _velocityInfo = new VelocityInfo();
    
    /// <summary>
    /// These expose a throttle only for the movement MoveShip actually applied this step, so with
    /// stabilization engaged thrustThrottle reads 0 even when _thrustThrottle is nonzero.
    /// </summary>
    public virtual float thrustThrottle { get { return _thrustActive ? _thrustThrottle : 0; } }
    public virtual float strafeThrottle { get { return _strafeActive ? _strafeThrottle : 0; } }
    public virtual float stabilizeThrottle { get { return _stabilizationActive ? _stabilizationThrottle : 0; } }
    public virtual bool boostEngaged { get { return _boostActive; } }

    /// <summary>
    /// Running terminal speed that drag is tuned to; it sits at boost speed while boosting and
    /// decays back toward thrust speed afterwards.
    /// </summary>
    protected float _currentTerminalVelocity;
    /// <summary>
    /// True while the RigidbodyOverride state is held; most engine effects switch off and the
    /// Struggle direction points away from the holder.
    /// </summary>
    [SharedComponentMember]
    protected bool _rigidbodyDeferred = false;

    private bool _engineEnabled = true;

    private ObjectInfoItem _speedInfo;

    /// <summary>
    /// Velocity expected at the end of this step: set to the current velocity at the start of each
    /// fixed step and to velocity plus the applied acceleration / accelerationScalar once a force
    /// is applied. Wall slides treat it as the velocity intended before impact.
    /// </summary>
    private Vector3 _lastSavedVelocity = Vector3.zero;
    /// <summary>
    /// Step counter advanced at most once per rendered frame; contacts carry collisionFrame =
    /// counter + 1 and count as stale once the counter passes it.
    /// </summary>
    private int _currentPhysicsFrame;
    private int _lastPhysicsUpdateFrame;

    /// <summary>
    /// Side of the last valid grapple contact, kept after that contact expires so drag keeps
    /// applying toward the same side while it recovers.
    /// </summary>
    private float _grappleImpactSide;

    private ControllerRumbleEvent _engineRumble;
    private float _thrustEngagedCounter = 0.0f;
    private bool _thrustEngaged = false;

    private bool _boostRumbleEngaged = false;
    private float _boostEngagedCounter = 0.0f;
    float _lastRumbleValue;
    private Coroutine _rotationCourtine;
    private float _collisionAngleOffset;
    
    /// <summary>
    /// Order matters: the acceleration setter fills thrustAccelerationActualScaled before
    /// SetMaxThrustSpeed derives the drag coefficient from it.
    /// </summary>
    public virtual void RecalculateThrustSpeed()
    {
        SetThrustAcceleration(thrustAcceleration);
	    SetMaxThrustSpeed(thrustTerminalVelocity);
    }

    /// <summary>
    /// CalculateEngineSpeeds runs this after RecalculateThrustSpeed, so boostSlowdownRate ends up
    /// computed from both fresh terminal speeds.
    /// </summary>
    public virtual void RecalculateBoostSpeed()
    {
        SetBoostAcceleration(boostAcceleration);
        SetMaxBoostSpeed(boostTerminalVelocity);
    }

    public virtual void SetThrustThrottle(float degree)
    {
        _thrustThrottle = degree;
    }

    public virtual void SetStrafeThrottle(float degree)
    {
        _strafeThrottle = degree;
    }

    public virtual void SetBoost(bool apply)
    {
        _boostEngaged = apply;
    }

    /// <summary>
    /// Checks without spending; applyBoost is what consumes the energy.
    /// </summary>
    public bool CanAffordBoost()
    {
        return entity.energy.EnergyAvailable(boostEnergyCost, EnergyUseageType.PerPhysicsFrame);
    }

    /// <summary>
    /// Braking overrides thrust: any nonzero stabilization throttle makes this false, and the same
    /// holds for strafe below.
    /// </summary>
    protected virtual bool applyThrust
    {
		get
		{
			return (_stabilizationThrottle == 0) ? _thrustThrottle != 0 : false;
		}
    }

	protected virtual bool applyStrafe
	{
		get
		{
			return (_stabilizationThrottle == 0) ? _strafeThrottle != 0 : false;
		}
	}

	/// <summary>
	/// Stored as an absolute value, so the sign of the input is ignored.
	/// </summary>
	public virtual void SetStabilizationThrottle(float degree)
	{
		_stabilizationThrottle = Mathf.Abs(degree);
    }

	protected virtual bool applyStabilization
	{
		get
		{
			return _stabilizationThrottle != 0;
		}
	}

    /// <summary>
    /// Reading this spends boostEnergyCost whenever boost is requested, and MoveShip reads it once
    /// per step; false when boost is not requested or the energy is not available.
    /// </summary>
    protected virtual bool applyBoost
    {
        get
        {
            if (_boostEngaged)
            {                
                bool boostSuccess = entity.energy.UseEnergy(boostEnergyCost, EnergyUseageType.PerPhysicsFrame);
                return boostSuccess;
            }
            return false;
        }
    }

    public virtual void SetHeading(Vector3 heading)
    {
        _currentHeading = heading;
    }

    public virtual void SetRelativeHeading(Vector3 heading)
    {
        _currentRelativeHeading = heading;
    }

    /// <summary>
    /// Re-expresses _physicsForward when the parent changes so the facing is kept: world to new
    /// local when gaining a parent, old local through world to new local when swapping, local to
    /// world when dropping one. The last branch falls back to the body's forward.
    /// </summary>
    public virtual void SetRelativeHeadingParent(Transform headingParent)
    {
        if (headingParent != _relativeHeadingParent)
        {
            if (headingParent && !_relativeHeadingParent)
            {
                _physicsForward = headingParent.InverseTransformDirection(_physicsForward);
            }
            else if (headingParent && _relativeHeadingParent)
            {
                _physicsForward = headingParent.InverseTransformDirection(_relativeHeadingParent.TransformDirection(_physicsForward));
            }
            else if (_relativeHeadingParent)
            {
                _physicsForward = _relativeHeadingParent.TransformDirection(_physicsForward);
            }
            else
            {
                _physicsForward = entity.body.forward;
            }

            _relativeHeadingParent = headingParent;
        }
    }

    /// <summary>
    /// Also rebuilds the drag coefficient from the scaled thrust acceleration, e.g. 1000 at speed
    /// 10 gives 2 × 1000 / 100 = 20, and refreshes the boost slowdown rate.
    /// </summary>
    public void SetMaxThrustSpeed(float speed)
    {
        thrustTerminalVelocity = speed;
        effectiveThrustTerminalVelocity = thrustTerminalVelocity;

        thrustDragActual = CalculateDrag(effectiveThrustTerminalVelocity, thrustAccelerationActualScaled);

        boostSlowdownRate = boostToThrustInterval > 0.0f ? (effectiveBoostTerminalVelocity - effectiveThrustTerminalVelocity) / boostToThrustInterval : 0.0f;
    }

    public void SetMaxBoostSpeed(float speed)
    {
        boostTerminalVelocity = speed;
        effectiveBoostTerminalVelocity = boostTerminalVelocity;

        boostSlowdownRate = boostToThrustInterval > 0.0f ? (effectiveBoostTerminalVelocity - effectiveThrustTerminalVelocity) / boostToThrustInterval : 0.0f;
    }

    /// <summary>
    /// The scaled value depends on accelerationScalar, which is only set once CalculateEngineSpeeds
    /// has run with a rigidbody.
    /// </summary>
    public void SetThrustAcceleration(float acceleration)
    {
        thrustAcceleration = acceleration;
        thrustAccelerationActualScaled = thrustAcceleration * accelerationScalar;
        thrustAccelerationActual = thrustAcceleration;
    }

    public void SetBoostAcceleration(float acceleration)
    {
        boostAcceleration = acceleration;
        boostAccelerationActualScaled = boostAcceleration * accelerationScalar;
        boostAccelerationActual = boostAcceleration;
    }

    /// <summary>
    /// While set, rollSpeed returns this value and ignores the curve until
    /// ReleaseRollSpeedOverride.
    /// </summary>
    public void SetRollSpeedOverride(float rollSpeed)
    {
        _rollSpeedOverride = rollSpeed;
        _overrideRollSpeed = true;
    }

    public void ReleaseRollSpeedOverride()
    {
        _overrideRollSpeed = false;
    }

    public void SetShipRollDegree(float rollDegree)
    {
        _shipRollDegree = rollDegree;
    }

    /// <summary>
    /// Subscribes to the engine-effects performance toggle; OnDestroy removes the subscription.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        
        PerformanceSettingsManager.SubscribeToToggleEvent(PerformanceSettingsManager.PerformanceToggles.EngineEffects, HandlePerformanceToggleChange);
    }
    
    /// <summary>
    /// Effects come back on only when the toggle is active and the engine is enabled; any other
    /// combination switches them off.
    /// </summary>
    public void HandlePerformanceToggleChange(PerformanceSettingsManager.PerformanceToggles toggleType, bool toggleActive)
    {
        if (toggleType == PerformanceSettingsManager.PerformanceToggles.EngineEffects)
        {
            if (_engineEffects)
            {
                if (toggleActive && _engineEnabled)
                {
                    _engineEffects.EnableEngineEffects();
                }
                else
                {
                    _engineEffects.DisableEngineEffects(true);
                }
            }
        }
    }

    /// <summary>
    /// Builds the glancing layer mask and hooks up the effects component, then loads stats, which
    /// ends in ResetModule.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        _collisionGlancingLayerMask = 1 << LayerMask.NameToLayer("Obstacles") | 1 << LayerMask.NameToLayer("Asteroids");
        
        _engineEffects = GetComponent<ShipEngineEffects>();
        if (_engineEffects)
        {
            _engineEffects.engineModule = this;
            _engineEffects.InitializeEngineEffects();
        }
        
        ApplyStatTable();
    }

    /// <summary>
    /// Aura multipliers combine as (1 − enemy) × (1 − ally); modifiers of 0.2 and 0.1 give 0.8 ×
    /// 0.9 = 0.72.
    /// </summary>
    public override void ApplyStatTable()
    {
        var speedMultiplier = (1 - entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraMovementSpeedEnemyModifier)) * 
                              (1 - entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraMovementSpeedAllyModifier));
        
        thrustAcceleration = entity.statTable.GetFloat(EntityStatKeys.EngineAcceleration) * speedMultiplier;
        thrustTerminalVelocity = entity.statTable.GetFloat(EntityStatKeys.EngineMaxSpeed) * speedMultiplier;
        boostAcceleration = entity.statTable.GetFloat(EntityStatKeys.EngineBoostSpeed)  * speedMultiplier;
        // Boost terminal speed starts equal to the boost stat, then gets the same scaling as the
        // other three values.
        boostTerminalVelocity = boostAcceleration;

        // All four speed values are multiplied by this factor and by 0.4; with no auras, a
        // player's max-speed stat of 30 becomes 30 × 2/3 × 0.4 = 8.
        float difficultyScalar = entity is PlayerEntity ? 2 / 3f : 1.0f;
        const float perfectGunProj = 0.4f;

        thrustAcceleration *= difficultyScalar * perfectGunProj;
        thrustTerminalVelocity *= difficultyScalar * perfectGunProj;
        boostAcceleration *= difficultyScalar * perfectGunProj;
        boostTerminalVelocity *= difficultyScalar * perfectGunProj;

        var rotationMultiplier = (1 - entity._auraModifyStatsHandler.GetAppliedAuraEffectEnemyModifierValue(EntityStatKeys.AuraRotationSpeedEnemyModifier)) * 
                              (1 - entity._auraModifyStatsHandler.GetAppliedAuraEffectAllyModifierValue(EntityStatKeys.AuraRotationSpeedAllyModifier));
        rotationSpeed = entity.statTable.GetFloat(EntityStatKeys.RotationSpeed) * rotationMultiplier;

        if (_engineEffects)
        {
            _engineEffects.ApplyStatTable(entity);
        }

        // ResetModule recomputes drag and terminal speeds from the new values when a rigidbody is
        // active.
        ResetModule();
    }

    public override void Attach()
    {
        base.Attach();
        ResetModule();
    }

    /// <summary>
    /// Detaches engine effects and unregisters this module from each damage collider socket, the
    /// same sockets ResetModule registers when wall sliding is on.
    /// </summary>
    public override void Detach()
    {
        base.Detach();
        
        if (_engineEffects)
        {
            _engineEffects.DetachEngineEffects();
        }

        foreach (Socket socket in entity.body.GetSockets(Socket.InputType.DamageCollider))
        {
            entity.UnregisterCollider(socket.GetComponent<Collider>(), this);
        }
    }

    public virtual void DetachEngineEffects()
    {
    }

    /// <summary>
    /// accelerationScalar must be set first because both Recalculate calls scale by it; the running
    /// terminal speed then restarts at the thrust terminal speed.
    /// </summary>
    void CalculateEngineSpeeds()
    {
        accelerationScalar = accelerationUnitOfMeasure * _activeRigidbody.mass;
        
        RecalculateThrustSpeed();
        RecalculateBoostSpeed();
        
        _currentTerminalVelocity = effectiveThrustTerminalVelocity;
	}

    /// <summary>
    /// Used by Attach and ApplyStatTable: refreshes speeds when a rigidbody exists, points heading
    /// and physics forward at the body's forward, and registers enter, stay and exit callbacks on
    /// each damage collider socket when wall sliding is on.
    /// </summary>
    private void ResetModule()
    {
        if (_activeRigidbody)
        {
            CalculateEngineSpeeds();
        }
        
        _currentHeading = entity.body.forward;
        _physicsForward = _currentHeading;

        _additionalRollSpeedRange = maxRollSpeed - baseRollSpeed;

        if (_engineEffects)
        {
            _engineEffects.AttachEngineEffects();
        }

        if (wallSlidingEnabled)
        {
            foreach (Socket socket in entity.body.GetSockets(Socket.InputType.DamageCollider))
            {
                entity.RegisterCollider(socket.GetComponent<Collider>(), this, Entity.CollisionType.OnEnter);
                entity.RegisterCollider(socket.GetComponent<Collider>(), this, Entity.CollisionType.OnStay);
                entity.RegisterCollider(socket.GetComponent<Collider>(), this, Entity.CollisionType.OnExit);
            }
        }
    }
    
    /// <summary>
    /// Replaces any existing speed readout so one item exists per module; does nothing unless
    /// ObjectInfoManager.LogInfo is on.
    /// </summary>
    private void EnableObjectInfo()
    {
        if (ObjectInfoManager.LogInfo)
        {
            if (_speedInfo != null)
            {
				_speedInfo.RemoveInfoItem();
                _speedInfo = null;
            }
			
            _speedInfo = new ObjectInfoItem();
			_speedInfo.UpdateItemCallback += UpdateObjectInfo;
			_speedInfo.SetDefaultColor(Color.yellow);
			
			Singleton<ObjectInfoManager>.Instance.AddInfoItem(entity.gameObject,_speedInfo);
		}
	}

	private void DisableObjectInfo()
	{
		if (_speedInfo != null)
		{
			_speedInfo.RemoveInfoItem();
			
			_speedInfo = null;
		}
	}

	private void UpdateObjectInfo(ObjectInfoItem infoItem)
	{
		infoItem.itemText = string.Format("Speed: {0}", entity.mobility.velocity.magnitude );
    }

    /// <summary>
    /// After base cleanup, an application that is quitting skips the unsubscribe.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        if (_quit)
        {
            return;
        }
        
        PerformanceSettingsManager.UnsubscribeFromToggleEvent(PerformanceSettingsManager.PerformanceToggles.EngineEffects, HandlePerformanceToggleChange);
    }

    /// <summary>
    /// Background applies only when not already set and no module on the entity is Locked; it
    /// switches the engine off, zeroes rumble and hides the speed readout.
    /// </summary>
    public override void AddModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if ((moduleState & state) == 0 && (entity.GetModulesWithState(ModuleStates.Locked).Count == 0))
                {
                    moduleState |= state;
                    ToggleEngineActive(false);
                    if (_rigidbodyDeferred)
                    {
                        AddModuleState(ModuleStates.RigidbodyOverride);
                    }

                    if (_engineRumble != null)
                    {
                        _engineRumble.SetZeroRumble();
                    }

                    DisableObjectInfo();
                }
                break;

            // Rotation freezes only on the first Stunned; Vulnerable just applies the state.
            case ModuleStates.Stunned:
            case ModuleStates.Vulnerable:
                if (state == ModuleStates.Stunned && !HasState(ModuleStates.Stunned))
                {
					FreezeRotation(true);
				}
                    
                ApplyState(state);
                break;

            case ModuleStates.Grabbed:
                FreezeRotation(true);
                ApplyState(state);
                break;
            
            // Guarded by _rigidbodyDeferred so repeated calls are ignored; while overridden,
            // acceleration halts and rotation freezes.
            case ModuleStates.RigidbodyOverride:
                if (!_rigidbodyDeferred)
                {
                    _rigidbodyDeferred = true;
                    moduleState |= ModuleStates.RigidbodyOverride;
                    
                    HaltAcceleration(true);
                    FreezeRotation(true);
                }
                break;

            default:
                base.AddModuleState(state);
                break;
        }
    }

    /// <summary>
    /// Leaving Background re-enables the engine, pushes _physicsForward back onto the body,
    /// recomputes engine speeds when a rigidbody exists and restores the speed readout.
    /// </summary>
    public override void RemoveModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if ((moduleState & state) != 0)
                {
                    moduleState &= ~state;

                    ToggleEngineActive(true);

                    if (!_rigidbodyDeferred)
                    {
                        RemoveModuleState(ModuleStates.RigidbodyOverride);
                    }
                    
					entity.body.forward = _physicsForward;
                    
                    if (_activeRigidbody)
                    {
                        CalculateEngineSpeeds();
                    } 

                    EnableObjectInfo();
                }
                break;
            
            case ModuleStates.Stunned:
            case ModuleStates.Vulnerable:
                if (state == ModuleStates.Stunned && HasState(ModuleStates.Stunned))
                {
                    _physicsForward = entity.body.forward;
                    UnApplyState(state);
                    FreezeRotation(false);
                }
                    
                UnApplyState(state);
                break;
                
            case ModuleStates.Grabbed:
                // Taking physics forward from the body before unfreezing lets rotation resume from
                // wherever the body ended up while grabbed, not from the older physics facing.
                _physicsForward = entity.body.forward;
                UnApplyState(state);
                FreezeRotation(false);
                break;
            
            // Clears the override, releases acceleration and rotation (FreezeRotation still
            // refuses while other freezing states are held) and resyncs physics forward from the
            // body.
            case ModuleStates.RigidbodyOverride:
                if (_rigidbodyDeferred)
                {
                    _rigidbodyDeferred = false;
                    moduleState &= ~ModuleStates.RigidbodyOverride;
                    
                    HaltAcceleration(false);
                    FreezeRotation(false);
                    
                    _physicsForward = entity.body.forward;
                }
                break;
            
            default:
                base.RemoveModuleState(state);
                break;
        }
    }

    public override void FixedUpdateManaged()
    {
        base.FixedUpdateManaged();

        // Only the first fixed step of a rendered frame advances the counter, so two fixed steps
        // in one frame share a counter and a contact refreshed in either stays valid.
        if (_lastPhysicsUpdateFrame < Time.frameCount)
        {
            _currentPhysicsFrame++;
            _lastPhysicsUpdateFrame = Time.frameCount;
        }
        
        // Reset each step so wall slides start from the velocity physics produced.
        _lastSavedVelocity = velocity;

        // Background and Stunned skip rotation and force entirely.
        if ((moduleState & (ModuleStates.Background | ModuleStates.Stunned)) != 0)
        {
            return;
        }

        // With the engine off, facing jumps straight to the requested heading (unless rotation is
        // frozen) instead of turning gradually, and no force is applied.
        if (!_engineEnabled)
        {
            if (Vector3.Angle(_currentHeading, _physicsForward) > 0.01f && !_freezeRotation)
            {
                _shipDirection = _currentHeading;
                _physicsForward = _shipDirection;
                _thrustDirection = _shipDirection;
            }

            return;
        }
        
        if (!_freezeRotation)
        {
            if (_relativeHeadingParent)
            {
                RotateTowardRelativeHeading(_currentRelativeHeading);
            }
            else
            {
                RotateTowardHeading(_currentHeading);
            }
        }

        // Rotation has already run; movement further needs a rigidbody and no StalledEngine state.
        if (!_activeRigidbody || HasState(ModuleStates.StalledEngine))
        {
            return;
        }
        
        MoveShip();

        if (_shipRollActive)
        {
            UpdateShipRoll(Time.fixedDeltaTime);
        }

        // A force is only built when acceleration is not halted and this step's acceleration is
        // nonzero; finalFrameAccel is the per-step amount.
        if (!_haltAcceleration && _activeRigidbody != null && _frameAcceleration.sqrMagnitude > 0)
        {
            Vector3 finalFrameAccel = _frameAcceleration * Time.fixedDeltaTime;
            
            if (_stabilizationActive)
            {
                // Treats acceleration / accelerationScalar as this step's speed change; if braking
                // would reverse the ship, velocity is set to zero and no force is applied. Speed
                // 0.3 with a change of 0.5 stops the ship.
                if (finalFrameAccel.magnitude / accelerationScalar > _activeRigidbody.velocity.magnitude)
                {
                    velocity = new Vector3(0,0,0);
                    return;
                }
            }

			// An oversized step pauses the editor and is clamped to the threshold divided by the
			// step time.
			if (finalFrameAccel.magnitude > k_maxAccelerationThreshold / Time.fixedDeltaTime)
			{
				Debug.Break();
				finalFrameAccel = finalFrameAccel.normalized * (k_maxAccelerationThreshold / Time.fixedDeltaTime);
			}

			// Wall sliding and the force apply only when no other forces are active and knockback
			// is not running; otherwise the engine applies nothing this step.
			if (_activeForces.Count == 0 && !entity.damage.StatusEffectActive(StatusEffects.Knockback))
            {
                // Let's see if we're "sliding" against a wall
                WallCollision slideCollisionToUse = null;
                // Walks back from the newest slide contact, recycling stale or destroyed entries,
                // until a valid one is found or the list is empty.
                while (slideCollisionToUse == null && _slideCollisions.Count > 0)
                {
                    slideCollisionToUse = _slideCollisions[_slideCollisions.Count - 1];
                    // If the collision is stale or invalid, remove it
                    if (slideCollisionToUse.collisionFrame < _currentPhysicsFrame ||
                        slideCollisionToUse.wallCollider == null || slideCollisionToUse.selfCollider == null)
                    {
                        _slideCollisions.RemoveAt(_slideCollisions.Count - 1);
                        slideCollisionToUse.Recycle();
                        slideCollisionToUse = null;
                    }
                }

                if (slideCollisionToUse != null)
                {
                    // The contact point is restored to world space from its entity-local copy, so
                    // it follows the ship as it moves.
                    Vector3 point = entity.transform.TransformPoint(slideCollisionToUse.relativeCollisionPoint);
                    
                    // Account for the change in angle due to input this frame
                    Vector3 accelDir = finalFrameAccel.normalized;
                    
                    // I notice that if the angle between the acceleration direction and collision normal is small, this
                    // function produces results for the other collider instead (by searching for the edge between the two
                    // colliders). It sounds like a local minimum type problem, but I haven't been able to figure out a way
                    // to solve it via casting directly. Increasing the distance of the casts from the contact point doesn't help.
                    Vector3 wallSlideVector = Vector3.zero;
                    // Only the direction changes: the acceleration keeps its size and is pointed
                    // along the wall, and when GetWallSlideVector declines the acceleration is
                    // applied unchanged.
                    float collisionAngle = 0;
                    if (GetWallSlideVector(ref wallSlideVector, ref collisionAngle,  slideCollisionToUse.wallCollider, slideCollisionToUse.selfCollider, point, accelDir, accelDir))
                    {
                        Debug.DrawLine(point, point + wallSlideVector * 10, Color.green, 0.0f, true);
                        finalFrameAccel = wallSlideVector * finalFrameAccel.magnitude;
                    }
                }
                
                ApplyForce(finalFrameAccel, Vector3.zero, ForceMode.Force);
                
                // Predicts the post-step velocity for the next wall contact, e.g. velocity (5,0,0)
                // plus a step acceleration of (0,0,200) with accelerationScalar 100 gives (5,0,2).
                _lastSavedVelocity = velocity + finalFrameAccel / accelerationScalar;
            }
        }
    }

    /// <summary>
    /// Runs per rendered frame: while the engine drives rotation, physics forward (converted to
    /// world when a parent is set) is written to the body; otherwise the body's forward is read
    /// back so the physics facing follows outside rotation.
    /// </summary>
    public override void UpdateManaged()
    {
        base.UpdateManaged();

        if (_engineEnabled && !_freezeRotation)
        {
            if (_relativeHeadingParent)
            {
                entity.body.forward = _relativeHeadingParent.TransformDirection(_physicsForward);
            }
            else
            {
                entity.body.forward = _physicsForward;
            }
        }
        else
        {
            if (_relativeHeadingParent)
            {
                _physicsForward = _relativeHeadingParent.InverseTransformDirection(entity.body.forward);
            }
            else
            {
                _physicsForward = entity.body.forward;
            }
        }
    }
    
    /// <summary>
    /// Effects run only when the engine is enabled, effects are present and neither Background nor
    /// Stunned is set.
    /// </summary>
    public virtual void LateUpdateManaged()
    {
		if (_engineEnabled && _engineEffects && (moduleState & (ModuleStates.Background | ModuleStates.Stunned)) == 0)
		{
			UpdateEngineEffects();
		}
	}

	/// <summary>
	/// BankAngle maps |bank| / 180 inversely, so 90 degrees gives 0.5 and level flight gives 1;
	/// without an energy component the energy axis reads full.
	/// </summary>
	public virtual float GetInterpolationTValue(ParticleInterpolationAxes axis)
	{
		switch (axis)
		{
			case ParticleInterpolationAxes.BankAngle:
				return 1 - Mathf.Clamp01(Mathf.Abs(bankAngle / 180));

			case ParticleInterpolationAxes.EnergyResource:
				return entity.energy != null ? entity.energy.PercentageEnergyAvailable() : 1;

			case ParticleInterpolationAxes.Health:
				return entity.damage.healthPercentage;
			
			case ParticleInterpolationAxes.Velocity:
				return VelocityPercentageOfTerminal();

			case ParticleInterpolationAxes.ThrustThrottle:
				return Mathf.Abs(thrustThrottle);
			
			default:
				return 0;
		}
	}

	/// <summary>
	/// Direction an effect should face per state: thrust, boost and strafe point opposite the
	/// pre-drag acceleration, and Rotate points to the body's right when the heading has a larger
	/// XZ angle than physics forward, left otherwise.
	/// </summary>
	public virtual Vector3 GetStateForward(EngineStates state)
	{
		switch (state)
		{
			case EngineStates.Stabilize:
				return velocity.normalized;
			
			case EngineStates.Thrust:
			case EngineStates.Boost:
			case EngineStates.Strafe:
				return -_forwardAcceleration.normalized;
			
			case EngineStates.Rotate:
			{
				float degrees = Mathf.Atan2(_currentHeading.z, _currentHeading.x) * Mathf.Rad2Deg;
				
				if (Mathf.DeltaAngle(GetAngle(_physicsForward), degrees) > 0)
				{
					return entity.body.right;
				}
				else
				{
					return entity.body.right * -1;
				}
            }
			
			// While held, points from the holder's body toward this ship; otherwise straight back.
			case EngineStates.Struggle:
				if (_rigidbodyDeferred)
				{
					return entity.body.position - (_deferredRigidbodyProperties.entityHolder as Module).entity.body.position;
				}
                
                return -entity.body.forward;

			case EngineStates.Spoofed:
                return -entity.body.forward;

			default:
				return Vector3.zero;
		}
	}

    /// <summary>
    /// Only the first contact is examined; walls must be on the glancing layers and either have no
    /// deferred rigidbody or a kinematic one.
    /// </summary>
    public override void OnCollisionEnter(Collision collisionInfo)
    {
        base.OnCollisionEnter(collisionInfo);
        if (!wallSlidingEnabled)
        {
            return;
        }
        
        Collider selfCollider = collisionInfo.contacts[0].thisCollider;
        Collider wallCollider = collisionInfo.contacts[0].otherCollider;
        
        Transform wallRootParent = wallCollider.transform.GetRootParent();
        
        if ((1 << wallCollider.gameObject.layer & _collisionGlancingLayerMask) != 0)
        {
            Rigidbody wallRigidbody = wallRootParent.GetDeferredRigidbody();
            if (wallRigidbody != null && !wallRigidbody.isKinematic)
            {
                // We only care about kinematic rigidbodies (IE: shrink walls. 
                return;
            }

            // A contact from a collider whose root is not this entity becomes a grapple contact:
            // impactSide records whether the wall lies at a larger or smaller XZ angle than
            // physics forward, and rotation drag drops to 0.1 at once.
            if (selfCollider.transform.GetRootParent() != entity.transform)
            {
                WallCollision newCollision = WallCollision.NewObject();
                newCollision.selfCollider = selfCollider;
                newCollision.wallCollider = wallCollider;
                newCollision.collisionFrame = _currentPhysicsFrame + 1;
                _grappleCollisions.Add(newCollision);
            
                Vector3 collisionPoint = collisionInfo.contacts[0].point;
                Vector3 currentForward = _physicsForward;
                Vector3 impactNormal = collisionPoint - selfCollider.bounds.center;
                float impactAngle = GetAngle(impactNormal);
                newCollision.impactSide = Mathf.Sign(Mathf.DeltaAngle(GetAngle(currentForward), impactAngle));

                _currRotationDrag = 0.1f;
            }
            else if (CYTagsManager.CheckTag(wallRootParent.gameObject, "wallSpike"))
            {
                // A wall whose root carries the wallSpike tag gets no slide handling when this
                // entity's own colliders hit it.
                return;
            }

            
            // Update wall slides
            if (UpdateWallSlide(collisionInfo, true))
            {
                // Grapple contacts fall through to here as well. A slide record is kept only when
                // UpdateWallSlide redirected the velocity; its contact point is stored
                // entity-local and stays valid through the next step counter.
                WallCollision newCollision = WallCollision.NewObject();
                newCollision.selfCollider = collisionInfo.contacts[0].thisCollider;
                newCollision.relativeCollisionPoint = entity.transform.InverseTransformPoint(collisionInfo.contacts[0].point);
                newCollision.wallCollider = wallCollider;
                newCollision.collisionFrame = _currentPhysicsFrame + 1;
                _slideCollisions.Add(newCollision);
            }
        }
    }
    
    /// <summary>
    /// Refreshes matching records so they survive another step. Grapple impact sides are recomputed
    /// from the body position, and only the newest grapple contact re-runs the slide (without
    /// impact reduction) so the next fixed step uses the wall's current orientation.
    /// </summary>
    public void OnCollisionStay(Collision collisionInfo)
    {
        if (!wallSlidingEnabled)
        {
            return;
        }
        
        Collider selfCollider = collisionInfo.contacts[0].thisCollider;
        Collider wallCollider = collisionInfo.contacts[0].otherCollider;
        
        for (int i = 0; i < _grappleCollisions.Count; i++)
        {
            WallCollision collision = _grappleCollisions[i];
            if (wallCollider == collision.wallCollider && selfCollider == collision.selfCollider)
            {                
                // Update the frame so that it isn't invalidated on next frame
                collision.collisionFrame = _currentPhysicsFrame + 1;

                // Update the impact data, since the normal can change
                Vector3 collisionPoint = collisionInfo.contacts[0].point;
                Vector3 currentForward = entity.body.position;
                Vector3 impactNormal = collisionPoint - currentForward;
                float impactAngle = GetAngle(impactNormal);
                collision.impactSide = Mathf.Sign(Mathf.DeltaAngle(GetAngle(_physicsForward), impactAngle));

                // If this collision is the most current grapple collision, recalculate the wall sliding data, since this is the
                // orientation of the wall that will be used in force calculations next FixedUpdate
                if (i == _grappleCollisions.Count - 1)
                {
                    UpdateWallSlide(collisionInfo, false);
                }
            }
        }

        // Slide records only get a new frame and contact point; the slide direction itself is
        // recomputed each fixed step.
        foreach (WallCollision slideCollision in _slideCollisions)
        {
            if (wallCollider == slideCollision.wallCollider && selfCollider == slideCollision.selfCollider)
            {
                // Update the frame so that it isn't invalidated on next frame
                slideCollision.collisionFrame = _currentPhysicsFrame + 1;

                // We don't reset the hitNormal unless we think we've moved this frame
                slideCollision.relativeCollisionPoint = entity.transform.InverseTransformPoint(collisionInfo.contacts[0].point);
            }
        }
    }

    /// <summary>
    /// Turns the velocity expected before impact into a velocity along the wall and writes it to
    /// both the rigidbody and _lastSavedVelocity; returns false and leaves velocity alone when no
    /// slide applies.
    /// </summary>
    private bool UpdateWallSlide(Collision collisionInfo, bool reduceVelocityByAngle)
    {
        Collider selfCollider = collisionInfo.contacts[0].thisCollider;
        Collider wallCollider = collisionInfo.contacts[0].otherCollider;
        Vector3 collisionPoint = collisionInfo.contacts[0].point;
        
        // The acceleration we're trying to get the ship to follow
        Vector3 finalFrameVelocity = _lastSavedVelocity;
        // Angle of the intended velocity, later compared with the chosen slide direction to
        // measure how head-on the hit was.
        float currentVelocityAngle = Mathf.Atan2(finalFrameVelocity.z, finalFrameVelocity.x) * Mathf.Rad2Deg;
        Vector3 wallSlideVector = Vector3.zero;
        float collisionAngle = 0;
        if (GetWallSlideVector(ref wallSlideVector, ref collisionAngle, wallCollider, selfCollider, collisionPoint, finalFrameVelocity, collisionInfo.contacts[0].normal))
        {
            finalFrameVelocity = wallSlideVector * finalFrameVelocity.magnitude;
            Debug.DrawLine(collisionPoint, collisionPoint + finalFrameVelocity.normalized * 5, Color.white, 0.0f, true);

            if (reduceVelocityByAngle)
            {
                // Account for impact angle
                float vectorAngleDifference = Mathf.Abs(Mathf.DeltaAngle(currentVelocityAngle, collisionAngle));
                // A curve output of 0 keeps factor 1 and an output of 1 gives
                // minWallAccelerationReduction. Speed = post-impact speed + (slide speed −
                // post-impact speed) × factor, so post-impact 4, intended 10 and factor 0.5 give 4
                // + 6 × 0.5 = 7.
                float reductionPercent = Mathf.Lerp(1.0f, minWallAccelerationReduction, wallSlidingAccelerationCurve.Evaluate(Mathf.Clamp01(vectorAngleDifference / 90.0f)));
                float baseVelocity = velocity.magnitude;
                float differenceInVelocity = finalFrameVelocity.magnitude - baseVelocity;
                finalFrameVelocity = finalFrameVelocity.normalized * (baseVelocity + differenceInVelocity * reductionPercent);
            }

            velocity = finalFrameVelocity;
            _lastSavedVelocity = finalFrameVelocity;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks a direction along the wall in the XZ plane, with heights flattened to 0. Two tangents
    /// are built, one from the wall's normal and one from this collider's normal, each found by
    /// raycasting back through the impact point; the one nearer the away-from-wall direction on the
    /// velocity's side wins. Returns false when the velocity already points further from the wall
    /// than both, as when moving away.
    /// </summary>
    private bool GetWallSlideVector(ref Vector3 slideVector, ref float slideAngle, Collider otherCollider, Collider selfCollider, Vector3 impactPoint, Vector3 velocityDir, Vector3 collisionNormal)
    {
        // Collision normal is defined from the collider's isTrigger status; which can trip up our implementation, so we have to do our own raycasting to
        // get the correct colliders
        impactPoint = new Vector3(impactPoint.x, 0.0f, impactPoint.z);
        
        // Centers take the flattened impact height so the rays travel in the plane.
        Vector3 myCenter = selfCollider.bounds.center;
        myCenter = new Vector3(myCenter.x, impactPoint.y, myCenter.z);
        
        Vector3 otherCenter = otherCollider.bounds.center;
        otherCenter = new Vector3(otherCenter.x, impactPoint.y, otherCenter.z);
        
        Vector3 myPosition = entity.body.position;
        myPosition.y = 0;

        // aimDir points from the impact toward the ship, away from the wall; every final
        // comparison is measured from this angle.
        Vector3 aimDir = (myPosition - impactPoint).normalized;
        float aimAngle = Mathf.Atan2(aimDir.z, aimDir.x) * Mathf.Rad2Deg;
        // Holds the angle of velocityDir.
        float wallAngle = Mathf.Atan2(velocityDir.z, velocityDir.x) * Mathf.Rad2Deg;
        
        // Perform raycasts to determine which colliders collided with us. Cast from our position to the wall, and from the wall position to our
        // position. The raycast that produces the collider we are hitting should give us the collision normal we want to use.

        Ray ray = new Ray();
        // Falls back to the contact normal when the ray misses the wall collider.
        Vector3 properWallNormal = collisionNormal;
        
        Vector3 shorterNormal = impactPoint - otherCenter;
        // Starts 1 unit past the impact point on the line from the wall's center, nudged half a
        // unit along the velocity, and casts back toward that center so it strikes the wall's
        // surface from outside.
        ray.origin = otherCenter + shorterNormal.normalized * (shorterNormal.magnitude + 1);
        ray.origin += velocityDir.normalized * 0.5f;
        Vector3 hitCheckDir = otherCenter - ray.origin;
        ray.direction = hitCheckDir;
        Debug.DrawLine(ray.origin, ray.origin + hitCheckDir, Color.red, 0.0f, true);
        RaycastHit[] hits = Physics.RaycastAll(ray, hitCheckDir.magnitude, _collisionGlancingLayerMask); 
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider == otherCollider)
            {
                properWallNormal = hit.normal;
                break;
            }
        }

        float wallSurfaceAngle = Mathf.Atan2(properWallNormal.z, properWallNormal.x) * Mathf.Rad2Deg;
        float clipSlideAngle = Mathf.DeltaAngle(wallAngle, wallSurfaceAngle);
        Vector3 clipSlideVector = Vector3.zero;
        // If the slide angle produces a single vector, rather than pretending like we still want to move parallel to the wall
        if (Mathf.Abs(clipSlideAngle) > 0.1f)
        {
            // Tangent = cross(normal, up), flipped by the sign of the angle from the velocity to
            // the normal; a normal along +X gives a tangent along ±Z.
            clipSlideVector = Vector3.Cross(properWallNormal, Vector3.up).normalized * (clipSlideAngle > 0 ? -1 : 1);
        }
        // We can specifically tell that the two objects are moving perpendicular to each other, we just need to determine which
        // cross product to use. We determine this by measuring if the sum of the object's center and the cross product vector is closer to the wall than the
        // center. It should always be closer to the wall we want to determine.
        else
        {
            // When the velocity lines up with the normal within 0.1 degrees the sign gives no
            // side, so the tangent whose end lies further from this collider's center is taken.
            Vector3 up = Vector3.Cross(properWallNormal, Vector3.up).normalized;
            Vector3 down = up * -1;
            
            if ((impactPoint + up - myCenter).sqrMagnitude < (impactPoint + down - myCenter).sqrMagnitude)
            {
                clipSlideVector = down;
            }
            else
            {
                clipSlideVector = up;
            }
        }
        float clipSlideCollisionAngle = Mathf.Atan2(clipSlideVector.z, clipSlideVector.x) * Mathf.Rad2Deg;
        
        // The second tangent uses this collider's own surface normal, found by casting from
        // outside it back toward its center, nudged half a unit against the velocity.
        Vector3 wallNormal = properWallNormal;
        shorterNormal = impactPoint - myCenter;
        ray.origin = myCenter + shorterNormal.normalized * (shorterNormal.magnitude + 1);
        ray.origin -= velocityDir.normalized * 0.5f;
        hitCheckDir = myCenter - ray.origin;
        ray.direction = hitCheckDir;
        Debug.DrawLine(ray.origin, ray.origin + hitCheckDir, Color.yellow, 0.0f, true);
        hits = Physics.RaycastAll(ray, hitCheckDir.magnitude, _collisionGlancingLayerMask); 
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider == selfCollider)
            {
                wallNormal = hit.normal;
                break;
            }
        }
        
        wallSurfaceAngle = Mathf.Atan2(wallNormal.z, wallNormal.x) * Mathf.Rad2Deg;
        float ejectSlideAngle = Mathf.DeltaAngle(wallAngle, wallSurfaceAngle);
        Vector3 ejectSlideVector = Vector3.zero;

        // If both colliders are moving perpendicular to each other, choose whichever will remove us from the colliding object, and track the angle
        // of the slide vector. Otherwise, we'll be stuck on corners.
        if (Mathf.Abs(Mathf.Abs(ejectSlideAngle) - 180) > 0.1f)
        {
            // Here the side is undecided when the velocity is within 0.1 degrees of opposite this
            // normal, and the same further-from-center rule picks it.
            ejectSlideVector = Vector3.Cross(wallNormal, Vector3.up).normalized * (ejectSlideAngle > 0 ? -1 : 1);
        }
        else
        {
            Vector3 up = Vector3.Cross(wallNormal, Vector3.up).normalized;
            Vector3 down = up * -1;

            if ((impactPoint + up - myCenter).sqrMagnitude < (impactPoint + down - myCenter).sqrMagnitude)
            {
                ejectSlideVector = down;
            }
            else
            {
                ejectSlideVector = up;
            }
        }
        float ejectSlideCollisionAngle = Mathf.Atan2(ejectSlideVector.z, ejectSlideVector.x) * Mathf.Rad2Deg;
        
        // Choose whichever vector is closest to the same angle as our velocity dir.
        float velocityDiff = Mathf.DeltaAngle(aimAngle, wallAngle);
        // Candidates are measured from the away-from-wall angle; one lying on the other side of it
        // from the velocity gets 180 added, so it only wins when the same-side one scores worse.
        float velocitySign = Mathf.Sign(velocityDiff);
        
        float vectorDiff = Mathf.DeltaAngle(aimAngle, ejectSlideCollisionAngle);
        if (Mathf.Sign(vectorDiff) != velocitySign)
        {
            vectorDiff = Mathf.Abs(vectorDiff) + 180;
        }
        else
        {
            vectorDiff = Mathf.Abs(vectorDiff);
        }

        float clipDiff = Mathf.DeltaAngle(aimAngle, clipSlideCollisionAngle);
        if (Mathf.Sign(clipDiff) != velocitySign)
        {
            clipDiff = Mathf.Abs(clipDiff) + 180;
        }
        else
        {
            clipDiff = Mathf.Abs(clipDiff);
        }

        // Since ejector doesn't do anything if the angle is perpendicular to us, we want to default to a clip approach for taking corners
        // and whatnot.
        velocityDiff = Mathf.Abs(velocityDiff);
        // Example: aim 0°, velocity 150° gives velocityDiff 150; an eject tangent at 90° scores 90
        // and a clip tangent at −90° scores 270, so the 90° tangent is returned. With velocity at
        // 30° neither beats 30 and no slide happens.
        if (velocityDiff > vectorDiff || velocityDiff > clipDiff)
        {
            Debug.DrawLine(impactPoint, impactPoint + ejectSlideVector.normalized * 5, Color.yellow, 0.0f, true);
            Debug.DrawLine(impactPoint, impactPoint + clipSlideVector.normalized * 5, Color.red, 0.0f, true);
            slideVector = (vectorDiff < clipDiff) ? ejectSlideVector : clipSlideVector;
            slideAngle = (vectorDiff < clipDiff) ? ejectSlideCollisionAngle : clipSlideCollisionAngle;

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes every grapple and slide record for the exited collider pair, stepping the index back
    /// after each removal so the next entry is not skipped; runs whether or not wall sliding is
    /// enabled.
    /// </summary>
    public void OnCollisionExit(Collision collisionInfo)
    {
        for (int i = 0; i < _grappleCollisions.Count; i++)
        {
            WallCollision collision = _grappleCollisions[i];
            if (collisionInfo.contacts[0].otherCollider == collision.wallCollider &&
                collisionInfo.contacts[0].thisCollider == collision.selfCollider)
            {
				_grappleCollisions.RemoveAt(i);
                i--;
                collision.Recycle();
            }
        }
        
        for (int i = 0; i < _slideCollisions.Count; i++)
        {
            WallCollision collision = _slideCollisions[i];
            if (collisionInfo.contacts[0].otherCollider == collision.wallCollider &&
                collisionInfo.contacts[0].thisCollider == collision.selfCollider)
            {
                _slideCollisions.RemoveAt(i);
                i--;
                collision.Recycle();
            }
        }
    }
    
    /// <summary>
    /// Turns physics forward by at most one step of turn rate toward the heading and writes the
    /// result to the physics, ship and thrust directions. Angles are XZ degrees measured from +X.
    /// </summary>
    private void RotateTowardHeading(Vector3 vector_angle)
    {

        if (!useRotationHeadingMagnitude)
        {
            vector_angle.Normalize();
        }

        // If our angle directions are the same in the current frame and last, we update the forward vector to match the current heading. 
        // This is important for tile setups where there is a low value for rotation speed, wherein we will never "landing" on the correct heading
        // after rotating. Explicitly defining this removes an inconsistency with the comparison of the current heading and the physics vector
        // further down.
        float deltaAngle = Vector3.Angle(vector_angle, _physicsForward);
        // A heading within 0.01 degrees counts as reached and is snapped to the current forward.
        if (deltaAngle < 0.01f)
        {
            vector_angle = _physicsForward;
        }

        // Get our current angle relative to our physics forward, and what angle we want to rotate towards
        float currentAngle = GetAngle(_physicsForward);        
        float desiredAngle = Mathf.Atan2(vector_angle.z, vector_angle.x) * Mathf.Rad2Deg;
        // Shortest signed turn; current 10 and desired 350 give −20.
        float pickedAngle = Mathf.DeltaAngle(currentAngle, desiredAngle);

        if (_currentRotationDirection == 0.0f)
        {
            _currentRotationDirection = Mathf.Sign(pickedAngle);
        }
        _currentRotationDirectionAbsolute = Mathf.Sign(pickedAngle);

        rotationAngle = pickedAngle;
        if (_perserveRotationMomentum && !_rotationLockDisabled)
        {
            if (_currentRotationDirection != 0 && _currentRotationDirection != Mathf.Sign(pickedAngle))
            {
                // With momentum kept and the shortest turn opposite the remembered direction, the
                // turn goes the long way: a pick of 170 with remembered −1 becomes −190.
                pickedAngle = (360.0f - Mathf.Abs(pickedAngle)) * _currentRotationDirection;
            }
        }

        float dampenedRotationMagnitude = 1.0f;
        dampenAngleRange = 90.0f;
        // Within 90 degrees the rate scales linearly, so 45 degrees left gives half speed; the Max
        // that follows keeps at least 20% of the unscaled rate.
        if (Mathf.Abs(pickedAngle) < dampenAngleRange)
        {
            dampenedRotationMagnitude = Mathf.Abs(pickedAngle) / dampenAngleRange;
        }

        float unscaledRotationSpeed = rotationSpeed;
        unscaledRotationSpeed *= _rotationSpeedScalar * _freezeRotationSpeedScalar;

        // Heading length scales the rate here; with useRotationHeadingMagnitude off the heading
        // was normalized beforehand.
        float rotationSpeedRadians = unscaledRotationSpeed * dampenedRotationMagnitude * vector_angle.magnitude * _rotationMassScalar;

        // Impose a 20% threshold to rotation speed so there's a floating point impresision that isn't super noticeable
        // when we reduce our rotation speed to 0
        rotationSpeedRadians = Mathf.Max(rotationSpeedRadians, unscaledRotationSpeed * 0.2f);

        // Keep the rotation speed constant regardless of the physics framerate / time scale
        float deltaRotationSpeed = rotationSpeedRadians * Mathf.Rad2Deg * Time.fixedDeltaTime * Time.timeScale;
        
        float desiredRotationAngle;
        
        // Snaps onto the target when one step would overshoot it, otherwise advances one step in
        // the picked direction; the result is converted to radians.
        if (deltaRotationSpeed > Mathf.Abs(pickedAngle))
        {
            desiredRotationAngle = (currentAngle + pickedAngle) * Mathf.Deg2Rad;
        }
        else
        {
            desiredRotationAngle = (currentAngle + (deltaRotationSpeed * Mathf.Sign(pickedAngle))) * Mathf.Deg2Rad;
        }

        // Drag applies while grapple contacts exist or while the drag has not yet recovered to 1.
        if (_grappleCollisions.Count > 0 || _currRotationDrag < 1.0f)
        {
            // Find the most recent collision that is relevant: Sometimes corner angles can result in enough separation in a single
            // frame to prevent the colliders from thinking they are overlapping.
            WallCollision activeCollision = null;
            // Same stale sweep as for slides; when every entry is stale the previously recorded
            // impact side is kept.
            while (activeCollision == null && _grappleCollisions.Count > 0)
            {
                activeCollision = _grappleCollisions[_grappleCollisions.Count - 1];
                // If the collision is stale or invalid, remove it
                if (activeCollision.collisionFrame < _currentPhysicsFrame ||
                    activeCollision.wallCollider == null || activeCollision.selfCollider == null)
                {
                    _grappleCollisions.RemoveAt(_grappleCollisions.Count - 1);
                    activeCollision.Recycle();
                    activeCollision = null;
                }
            }

            if (activeCollision != null)
            {
                activeCollision = _grappleCollisions[_grappleCollisions.Count - 1];
                _grappleImpactSide = activeCollision.impactSide;
            }
            
            // Inhibit the rotation if we're trying rotate towards the wall at an angle normal to its surface.
            if (Mathf.Sign(pickedAngle) == _grappleImpactSide)
            {
                // Converts the target back to degrees, recovers drag only once no grapple contact
                // remains, and scales the turn: a 9 degree step at drag 0.1 becomes 0.9 degrees,
                // and recovery from 0.1 takes 0.45 s of turning into the wall.
                desiredRotationAngle *= Mathf.Rad2Deg;
                
                if (_grappleCollisions.Count == 0)
                {
                   _currRotationDrag += Time.fixedDeltaTime * 2.0f;
                   _currRotationDrag = Mathf.Clamp01(_currRotationDrag);
                }

                float deltaDesiredRotation = Mathf.DeltaAngle(currentAngle, desiredRotationAngle);
                deltaDesiredRotation *= _currRotationDrag;
                desiredRotationAngle = (currentAngle + deltaDesiredRotation) * Mathf.Deg2Rad;
            }
        }
        
        // Builds the unit XZ forward from the angle.
        _shipDirection = new Vector3((float)Math.Cos(desiredRotationAngle), 0f, (float)Math.Sin(desiredRotationAngle));
        _shipDirection.Normalize();
        
        _physicsForward = _shipDirection;
        _thrustDirection = _shipDirection;
    }

    /// <summary>
    /// Same turning logic as RotateTowardHeading but in _relativeHeadingParent's local space,
    /// without the normalize option or wall drag; _physicsForward stays local while ship and thrust
    /// directions are converted to world.
    /// </summary>
    private void RotateTowardRelativeHeading(Vector3 relative_vector_angle)
    {
		// If our angle directions are the same in the current frame and last, we update the forward vector to match the current heading. 
		// This is important for tile setups where there is a low value for rotation speed, wherein we will never "landing" on the correct heading
		// after rotating. Explicitly defining this removes an inconsistency with the comparison of the current heading and the physics vector
		// further down.
        float deltaAngle = Vector3.Angle(relative_vector_angle, _physicsForward);
        if (deltaAngle < 0.01f )
        {
            relative_vector_angle = _physicsForward;
        }
        
        // Get our current angle relative to our physics forward, and what angle we want to rotate towards
        float currentAngle = GetAngle(_physicsForward);        
		float desiredAngle = Mathf.Atan2(relative_vector_angle.z, relative_vector_angle.x) * Mathf.Rad2Deg;
		float pickedAngle = Mathf.DeltaAngle(currentAngle, desiredAngle);

		if (_currentRotationDirection == 0.0f)
		{
			_currentRotationDirection = Mathf.Sign(pickedAngle);
		}
		_currentRotationDirectionAbsolute = Mathf.Sign(pickedAngle);

        rotationAngle = pickedAngle;
        if (_perserveRotationMomentum && !_rotationLockDisabled)
		{
            if (_currentRotationDirection != 0 && _currentRotationDirection != Mathf.Sign(pickedAngle))
            {
                pickedAngle = (360.0f - Mathf.Abs(pickedAngle)) * _currentRotationDirection;
            }
		}

        float dampenedRotationMagnitude = 1.0f;
        dampenAngleRange = 90.0f;
        if (Mathf.Abs(pickedAngle) < dampenAngleRange)
        {
            dampenedRotationMagnitude = Mathf.Abs(pickedAngle) / dampenAngleRange;
        }

        float unscaledRotationSpeed = rotationSpeed;
        unscaledRotationSpeed *= _rotationSpeedScalar * _freezeRotationSpeedScalar;

        float rotationSpeedRadians = unscaledRotationSpeed * dampenedRotationMagnitude * relative_vector_angle.magnitude * _rotationMassScalar;

        // Impose a 20% threshold to rotation speed so there's a floating point impresision that isn't super noticeable
        // when we reduce our rotation speed to 0
        rotationSpeedRadians = Mathf.Max(rotationSpeedRadians, unscaledRotationSpeed * 0.2f);

        // Keep the rotation speed constant regardless of the physics framerate / time scale
        float deltaRotationSpeed = rotationSpeedRadians * Mathf.Rad2Deg * Time.fixedDeltaTime * Time.timeScale;
        
        float desiredRotationAngle;
        if (deltaRotationSpeed > Mathf.Abs(pickedAngle))
        {
            desiredRotationAngle = (currentAngle + pickedAngle) * Mathf.Deg2Rad;
        }
        else
        {
            desiredRotationAngle = (currentAngle + (deltaRotationSpeed * Mathf.Sign(pickedAngle))) * Mathf.Deg2Rad;
        }
         
        Vector3 localRotation = new Vector3((float)Math.Cos(desiredRotationAngle), 0f, (float)Math.Sin(desiredRotationAngle));
        _shipDirection = _relativeHeadingParent.TransformDirection(localRotation);
        _physicsForward = localRotation;
        _thrustDirection = _shipDirection;
    }

    /// <summary>
    /// Clears every activity flag and accumulator so each step starts from nothing. Stabilization
    /// excludes thrust, strafe and boost; otherwise boost is paid for, thrust and strafe add their
    /// pushes, and drag is added unless acceleration is halted.
    /// </summary>
    protected virtual void MoveShip()
    {
        _shipDirection = _physicsForward;
        _medialMovement = false;
        _lateralMovement = false;
        _engineActive = false;
        _frameAcceleration = Vector3.zero;
        _forwardAcceleration = Vector3.zero;
        _boostActive = false;
        _thrustActive = false;
        _strafeActive = false;
        _stabilizationActive = false;

		if (applyStabilization)
        {
            Stabilize();
        }
		else
		{
            _boostActive = applyBoost;

            if (applyThrust)
			{
				UpdateMedialMovement();
			}

			if (applyStrafe)
			{
				UpdateLateralMovement();
			}

            if (!_haltAcceleration)
            {
                UpdateDragForce(_medialMovement || _lateralMovement);
            }
		}
    }

    private void Stabilize()
    {
        // The flag is set before stabilizeThrottle is read, because that property returns 0 while
        // the flag is false; braking pushes against the velocity with thrust acceleration times
        // the throttle.
        _stabilizationActive = true;

        // Dampening code
        _frameAcceleration -= velocity.normalized * thrustAccelerationActualScaled * stabilizeThrottle;
    }

    /// <summary>
    /// _thrustActive must be set before thrustThrottle is read below. Boost was resolved earlier in
    /// MoveShip, so the boost acceleration is used only when energy was paid; scaled thrust 1000 at
    /// throttle 0.5 pushes 500 along the forward.
    /// </summary>
    private void UpdateMedialMovement()
    {
        _engineActive = true;
        _thrustActive = true;

        float accel = boostEngaged ? boostAccelerationActualScaled : thrustAccelerationActualScaled;

        _medialMovement = true;
        _thrustDirection = _shipDirection;

        float medialMovementImpactValue = 1.0f;
        accel *= thrustThrottle * medialMovementImpactValue * _freezeMovementSpeedScalar;
        _frameAcceleration += _thrustDirection * accel;
    }

    /// <summary>
    /// Strafe pushes along the body's right, with the throttle's sign picking the side;
    /// _strafeActive follows the same set-before-read rule as thrust.
    /// </summary>
    private void UpdateLateralMovement()
    {
        _engineActive = true;
        _strafeActive = true;

		float accel = boostEngaged ? boostAccelerationActualScaled : thrustAccelerationActualScaled;

        _lateralMovement = true;
        _thrustDirection = entity.body.right;

        float lateralMovementImpactValue = 1.0f;
        
        if (_thrustThrottle != 0.0f && splitMedialAndLateral)
        {
            // Example: a bank of 45 gives 0.5, which the curve then maps to the actual strafe
            // share.
            lateralMovementImpactValue = Mathf.Abs(_bankAngle) / 90.0f;
            if (lateralMovementImpactValue > 1.0f)
            {
                lateralMovementImpactValue = 1.0f;
            }
            
            lateralMovementImpactValue = _StrafeImpactCurve.Evaluate(lateralMovementImpactValue);
        }
        
        accel *= strafeThrottle * lateralMovementImpactValue * _freezeMovementSpeedScalar;
        _frameAcceleration += _thrustDirection * accel;
    }

    /// <summary>
    /// Tunes drag each step so speed settles at the running terminal speed; skipped entirely at
    /// speeds up to velocityEpsilon.
    /// </summary>
    protected virtual void UpdateDragForce(bool movement)
    {
        if (_activeRigidbody.velocity.sqrMagnitude > velocityEpsilon * velocityEpsilon)
		{
            // With input, the target speed scales with the larger throttle magnitude: terminal 10
            // at half throttle gives 5.
            float modifiedThrottleTVel = movement ? effectiveThrustTerminalVelocity * Mathf.Max(Mathf.Abs(thrustThrottle), Mathf.Abs(strafeThrottle)) : effectiveThrustTerminalVelocity;
			
			// Coasting above thrust terminal speed lowers the running terminal speed to the
			// current speed whenever that is lower, so drag never pulls the ship back up.
			if (!movement)
			{
				if (_activeRigidbody.velocity.sqrMagnitude > effectiveThrustTerminalVelocity * effectiveThrustTerminalVelocity)
				{
					if (_activeRigidbody.velocity.magnitude < _currentTerminalVelocity )
					{
						_currentTerminalVelocity = _activeRigidbody.velocity.magnitude;
                    }
				}
			}

			// Handle boost terminal velocity and slowdown
            if (!boostEngaged)
            {
                // After boost the running terminal speed falls by boostSlowdownRate per second but
                // not below the input-based target; during boost it sits at the boost terminal
                // speed.
                _currentTerminalVelocity -= boostSlowdownRate * Time.fixedDeltaTime;
                if (_currentTerminalVelocity < modifiedThrottleTVel)
                {
                    _currentTerminalVelocity = modifiedThrottleTVel;
                }
            }
            else
            {
                _currentTerminalVelocity = effectiveBoostTerminalVelocity;
            }
            
            // clamp to a minimum terminal velocity for some edge cases
            if (_currentTerminalVelocity < 0.5f)
            {
				// Keeps CalculateDrag away from dividing by zero or a tiny square.
				_currentTerminalVelocity = 0.5f;
            }
            
			// With acceleration, k makes drag equal it at the running terminal speed: 1000 at
			// terminal 5 gives k = 80, and 0.5 × 25 × 80 = 1000. Coasting above that speed uses
			// the thrust acceleration; coasting below it gets no drag, so speed holds.
			if (_frameAcceleration.sqrMagnitude > 0)
			{
				thrustDragActual = CalculateDrag(_currentTerminalVelocity, _frameAcceleration.magnitude);
			}
			else if (_activeRigidbody.velocity.sqrMagnitude > _currentTerminalVelocity * _currentTerminalVelocity)
			{
				thrustDragActual = CalculateDrag(_currentTerminalVelocity, thrustAccelerationActualScaled);
            }
            else
            {
                thrustDragActual = 0.0f;
            }

            float dragMagnitude = 0.5f * _activeRigidbody.velocity.sqrMagnitude * thrustDragActual;
			if (dragMagnitude * Time.fixedDeltaTime > k_maxAccelerationThreshold)
			{
				dragMagnitude = k_maxAccelerationThreshold / Time.fixedDeltaTime;
			}

            // _forwardAcceleration keeps the sum from before drag is added.
            Vector3 dragForce = -_activeRigidbody.velocity.normalized * dragMagnitude;

            _forwardAcceleration = _frameAcceleration;
            _frameAcceleration += dragForce;
        }
    }
    
    /// <summary>
    /// Rebuilds rumble and effect states each late update from flags set in the last fixed step.
    /// The rumble event is created once and only registered with the player input manager for
    /// player entities.
    /// </summary>
    protected virtual void UpdateEngineEffects()
    {
        if (_engineRumble == null)
        {
            _engineRumble = ControllerRumbleEvent.NewObject();
            _engineRumble.recurring = true;
            _engineRumble.rumbleDuration = 0;

            if (entity is PlayerEntity)
            {
                InputManager.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(_engineRumble);
            }
        }
        
        // Rumble is zeroed first so states switched off this frame leave nothing behind; with the
        // engine-effects toggle off the method stops right after.
        _engineRumble.SetZeroRumble();
        _engineRumble.switchFrequencyLow = 60.0f;
        _engineRumble.switchFrequencyHigh = 88.0f;
        
        // The actual engine effect used on the combined throttle values (if needed)
        float combinedThrottle = 0.0f;
        
        if (!PerformanceSettingsManager.Instance.ToggleIsActive(PerformanceSettingsManager.PerformanceToggles.EngineEffects))
        {
            return;
        }

        // Stabilize plays while braking at nonzero speed, and Stopped replaces it once speed is
        // exactly zero; neither plays while RigidbodyOverride is held.
        if (_stabilizationActive && (velocity.sqrMagnitude != 0 && !_rigidbodyDeferred))
        {
            _engineEffects.SetEngineStateActive(EngineStates.Stabilize, true);
            
            _engineRumble.startingSmallMotorIntensity = Mathf.Lerp(0.0f, 0.15f, _stabilizationThrottle);
            _engineRumble.switchAmplitudeLow = Mathf.Lerp(0.0f, 0.35f, _stabilizationThrottle);
            _engineRumble.switchAmplitudeHigh = Mathf.Lerp(0.0f, 0.35f, _stabilizationThrottle);
        }
        else
        {
            _engineEffects.SetEngineStateActive(EngineStates.Stabilize, false);
        }

        if (_stabilizationActive && (velocity.sqrMagnitude == 0 && !_rigidbodyDeferred))
        {
            _engineEffects.SetEngineStateActive(EngineStates.Stopped, true, false);
        }
        else
        {
            _engineEffects.SetEngineStateActive(EngineStates.Stopped, false);
        }

        if (thrustThrottle != 0 && !_boostActive && !_rigidbodyDeferred)
        {
            _engineEffects.SetEngineStateActive(EngineStates.Thrust, true);
            combinedThrottle = Mathf.Abs(thrustThrottle);
        }
        else
        {
            _engineEffects.SetEngineStateActive(EngineStates.Thrust, false);
        }

        // The strafe effect needs a throttle above 0.35; the thrust effect stays off while
        // boosting.
        if (Mathf.Abs(strafeThrottle) > 0.35f && !_rigidbodyDeferred)
        {
            _engineEffects.SetEngineStateActive(EngineStates.Strafe, true);
            combinedThrottle = Mathf.Max(Mathf.Abs(thrustThrottle), Mathf.Abs(strafeThrottle));
        }
        else
        {
            _engineEffects.SetEngineStateActive(EngineStates.Strafe, false);
        }

        if (_boostActive && !_rigidbodyDeferred)
        {
            _engineEffects.SetEngineStateActive(EngineStates.Boost, true);
            
            // Inversely proportional to the ship's energy
            float audioPitchIntensityBonus = (entity.energy.PercentageEnergyAvailable() * 2) - 2;
            // Pitch rises as energy drains: full energy gives 0.75, half gives 1.75, empty gives
            // 2.75.
            float boostEngineSfxPitch = 0.75f - audioPitchIntensityBonus;
            _engineEffects.SetEngineStateAudioPitch(EngineStates.Boost, boostEngineSfxPitch);

            if (!_boostRumbleEngaged)
            {
                _boostRumbleEngaged = true;
                _boostEngagedCounter = 0.0f;
            }
            else
            {
                _boostEngagedCounter += Time.deltaTime;
            }
            
            float energyRumbleLowIntensity = 0.45f;
            float energyRumbleMiddleConstIntensity = 0.4f;
            float energyRumbleMiddleFluxIntensity = 0.8f;
            float energyPercentage = entity.energy.PercentageEnergyAvailable();
            // Rumble swings with a 0.65 s period between two levels set by energy: at full energy
            // both are 0.4, so it is steady, and at empty it swings between 0.45 and 0.8.
            float rumbleIntensitySelectionFactor = Mathf.Lerp(energyRumbleMiddleFluxIntensity, energyRumbleMiddleConstIntensity, energyPercentage);
            
            float energyRumbleIntensity = Mathf.Lerp(energyRumbleLowIntensity, rumbleIntensitySelectionFactor, energyPercentage);
            float energyRumbleFrequencyInSeconds = 0.65f;
            float timeFactor = Mathf.Sin(_boostEngagedCounter * Mathf.PI * 2 / energyRumbleFrequencyInSeconds) * 0.5f + 0.5f;

            float rumbleIntensity = Mathf.Lerp(energyRumbleIntensity, rumbleIntensitySelectionFactor, timeFactor);
            _lastRumbleValue = rumbleIntensity;
            _engineRumble.startingSmallMotorIntensity = rumbleIntensity;
            _engineRumble.switchAmplitudeLow = rumbleIntensity;
            _engineRumble.switchAmplitudeHigh = rumbleIntensity;
            
            // Zeroing the combined throttle keeps the thrust rumble below from overwriting the
            // boost rumble.
            combinedThrottle = 0.0f;
        }
        else
        {
            _engineEffects.SetEngineStateActive(EngineStates.Boost, false);
            _boostRumbleEngaged = false;
        }

        // Over the first 0.6 s of thrust the curve moves the small motor from 0.33 toward 0 and
        // both amplitudes from the last boost rumble level toward 0.1; the counter restarts once
        // thrust stops.
        if (combinedThrottle > 0.0f)
        {
            if (!_thrustEngaged)
            {
                _thrustEngaged = true;
                _thrustEngagedCounter = 0.0f;
            }
            
            _engineRumble.startingSmallMotorIntensity = Mathf.Lerp(0.33f, 0.0f,
                thrustRumbleCurve.Evaluate(Mathf.Clamp01(_thrustEngagedCounter / 0.6f)));
            _engineRumble.switchAmplitudeLow = Mathf.Lerp(_lastRumbleValue, 0.1f,
                thrustRumbleCurve.Evaluate(Mathf.Clamp01(_thrustEngagedCounter / 0.6f)));
            _engineRumble.switchAmplitudeHigh = Mathf.Lerp(_lastRumbleValue, 0.1f,
                thrustRumbleCurve.Evaluate(Mathf.Clamp01(_thrustEngagedCounter / 0.6f)));
            
            _thrustEngagedCounter += Time.deltaTime;
        }
        else
        {
            _thrustEngaged = false;
        }

        _engineEffects.SetEngineStateActive(EngineStates.Ambient, true);
    }

    /// <summary>
    /// Without boost this is the unused share of terminal speed, (terminal − speed) / terminal
    /// clamped, so 4 of 10 gives 0.6. With boost it is measured in the band between thrust and
    /// boost terminal speeds: 15 between 10 and 20 gives 0.5. A zero-width band returns 0.
    /// </summary>
    float VelocityPercentageOfTerminal()
    {
        float maxVelocity = boostEngaged ? effectiveBoostTerminalVelocity : effectiveThrustTerminalVelocity;
        float minVelocity = boostEngaged ? effectiveThrustTerminalVelocity : 0;

		return maxVelocity - minVelocity != 0 ? Mathf.Clamp01((maxVelocity - velocity.magnitude) / (maxVelocity - minVelocity)) : 0;
    }
    
    public void SetEngineStruggleIntensity(bool struggling)
    {
        _engineEffects.SetEngineStateActive(EngineStates.Struggle, struggling);
    }

    /// <summary>
    /// Eases the model's local rotation toward the target roll; the remaining angle is divided by a
    /// range that shrinks with accumulated roll (90 at roll 0, 45 at roll 180), and the dampen
    /// curve at that ratio scales rollSpeed.
    /// </summary>
    private void UpdateShipRoll(float deltaTime)
    {
        if (enableShipRolling)
        {
            Quaternion bodyRotation = CalculateBodyRotation();
            _savedRollAngle = bodyRotation;
        }

        float angleToTarget = Quaternion.Angle(entity.body.modelSpaceRoot.localRotation, _savedRollAngle);
        float dampenRange = 90.0f * (1.0f - Mathf.Abs(_currentRollAngle) % 360.0f / 360.0f);
        float currentRollSpeed = rollSpeed * rollSpeedDampenCurve.Evaluate(Mathf.Clamp01(angleToTarget / dampenRange));

        entity.body.RotateBodyTowardLocalState(_savedRollAngle, currentRollSpeed * deltaTime, false);
    }

    /// <summary>
    /// Updates velocity bookkeeping and the bank angle first, then returns a rotation about z only.
    /// </summary>
    private Quaternion CalculateBodyRotation()
    {
        UpdateBankSpace();
        _bankAngle = GetBankRollAngle();

        Quaternion bodyRotation = Quaternion.identity;
        bodyRotation.eulerAngles += new Vector3(0.0f, 0.0f, CalculateBodyRotationAngle());

        return bodyRotation;
    }

    protected virtual float CalculateBodyRotationAngle()
    {
        return CalculateSideViewAngle() + GetExplicitRollAngle();
    }

    private float GetExplicitRollAngle()
    {
        return explicitRollCurve.Evaluate(Mathf.Abs(_shipRollDegree)) * Mathf.Sign(_shipRollDegree) * 360.0f;
    }

    /// <summary>
    /// Decides when bank calculations switch to reversed velocity after the thrust direction flips.
    /// </summary>
    public class VelocityInfo
    {
        public VelocityGrowth _velocityGrowth;
        public ThrustDirection _currentThrustSpace;
        public ThrustDirection _thrustDir;
        public bool _invertVelocityAngle;
        protected bool _thrustDirFlip;
        protected bool _flipped;

        public VelocityInfo()
        {
            _velocityGrowth = VelocityGrowth.Negative;
        }

        /// <summary>
        /// A direction change away from the current thrust space marks a flip as pending; it
        /// completes when speed turns from falling to rising in that direction, toggling the
        /// inversion and adopting the new space. Flying forward in Normal space and thrusting back
        /// sets the flip; speed drops, then rises, and Inverted becomes the space. Switching back
        /// first clears it.
        /// </summary>
        public void UpdateVelocityInfo(VelocityGrowth newGrowth, ThrustDirection newDir)
        {
            if (newDir != _thrustDir)
            {
                if (newDir != _currentThrustSpace)
                {
                    _thrustDirFlip = true;
                }
                else
                {
                    _thrustDirFlip = false;
                }
            }

            if (_thrustDirFlip && newGrowth == VelocityGrowth.Positive && _velocityGrowth == VelocityGrowth.Negative && 
                newDir == _thrustDir)
            {
                _invertVelocityAngle = !_invertVelocityAngle;
                _thrustDirFlip = false;
                _currentThrustSpace = newDir;
            }
            
            _velocityGrowth = newGrowth;
            _thrustDir = newDir;
        }
    }

    // "Bank" refers to the roll of a ship while it is rotating. Currently, we take this data, plus velocity data - where we are moving - to determine how to roll our model.
    public bool enableShipRolling = true;
    /// <summary>
    /// Only updated while the engine pushed this step; equal speeds and a zero throttle keep the
    /// previous growth and direction.
    /// </summary>
    protected void UpdateBankSpace()
    {
        if (_engineActive)
        {
            VelocityGrowth vGrowth = _velocityInfo._velocityGrowth;
            float velMag = velocity.magnitude;
            if (velMag > _lastSpeed)
            {
                vGrowth = VelocityGrowth.Positive;
            }
            else if (velMag < _lastSpeed)
            {
                vGrowth = VelocityGrowth.Negative;
            }
            _lastSpeed = velMag;

            ThrustDirection newDir = _velocityInfo._thrustDir;
            if (thrustThrottle < 0)
            {
                newDir = ThrustDirection.Inverted;
            }
            else if (thrustThrottle > 0)
            {
                newDir = ThrustDirection.Normal;
            }

            _velocityInfo.UpdateVelocityInfo(vGrowth, newDir);
        }
    }
    /// <summary>
    /// Signed angle between physics forward and velocity; once inverted, reversed velocity is used
    /// and the argument order swaps, which negates the sign convention.
    /// </summary>
    protected float GetBankRollAngle()
    {
        float _rotationOffsetRelativeMovement = GetAngle(_physicsForward);
		float velocityAngle = (float)Math.Atan2(velocity.z, velocity.x) * Mathf.Rad2Deg;

		float angleDifference;
		if (_velocityInfo._invertVelocityAngle)
		{
			Vector3 invertedVelocity = -velocity;
			float invVelocityAngle = (float)Math.Atan2(invertedVelocity.z, invertedVelocity.x) * Mathf.Rad2Deg;
			angleDifference = Mathf.DeltaAngle(invVelocityAngle, _rotationOffsetRelativeMovement);
		}
		else
		{
			angleDifference = Mathf.DeltaAngle(_rotationOffsetRelativeMovement, velocityAngle);
		}

        return angleDifference;
    }

    // Ship rotation:
    // Get all of our rotation data for the current update frame. Includes current forward, and our current velocity
    protected void UpdateRollAngle()
	{
        // This local shadows the velocity property and is reversed while the inversion flag is
        // set.
        Vector3 velocity = _velocityInfo._invertVelocityAngle ? -this.velocity : this.velocity;
        
        float velocityAngle = Mathf.Atan2(velocity.z, velocity.x) * Mathf.Rad2Deg;
        float accelerationAngle = Mathf.Atan2(_forwardAcceleration.z, _forwardAcceleration.x) * Mathf.Rad2Deg;
        // Drift is the angle from the pre-drag acceleration to the velocity; under reverse thrust
        // it moves 180 degrees toward zero, so 170 becomes −10.
        float driftAngle = Mathf.DeltaAngle(accelerationAngle, velocityAngle);
        if (thrustThrottle < 0.0f)
        {
            driftAngle -= 180.0f * Mathf.Sign(driftAngle);
        }
        
        // Multiply our drift angle by our acceleration / velocity percentage
        float maxVelocity = effectiveBoostTerminalVelocity;
        // Both percentages are relative to the boost terminal speed and the boost acceleration.
        float currentVelocity = velocity.magnitude;
        float velocityPercentage = (maxVelocity != 0) ? (currentVelocity / maxVelocity) : 0; 
           
        float maxAcceleration = boostAccelerationActualScaled;
        float currentAcceleration = _forwardAcceleration.magnitude;
        float accelerationPercentage = (maxAcceleration != 0) ? (currentAcceleration / maxAcceleration) : 0;
        
        float largerPercentage = Mathf.Max(accelerationPercentage, velocityPercentage);
        float accelerationPercentOfHighest = (largerPercentage != 0) ? Mathf.Abs(accelerationPercentage / largerPercentage) : 0;
        float velocityPercentOfHightest = (largerPercentage != 0) ? Mathf.Abs(velocityPercentage / largerPercentage) : 0;
        float smallerValue = Mathf.Min(accelerationPercentOfHighest, velocityPercentOfHightest);
        float largerValue = Mathf.Max(accelerationPercentOfHighest, velocityPercentOfHightest);
        
        float normalizedValue = (largerValue != 0) ? (smallerValue / largerValue) : 0;
        // The scale is the smaller percentage over the larger, but at least the acceleration
        // percentage: 0.5 acceleration with 1.0 speed gives 0.5, and with no acceleration it is 0,
        // so a coasting ship builds no drift roll.
        normalizedValue = Mathf.Max(normalizedValue, accelerationPercentage);

        driftAngle *= normalizedValue;
        
        // Smooth the roll towards the drift angle
        float desiredRollSpeed = Mathf.DeltaAngle(_currentRollAngle, driftAngle);
        // Closes a fraction of the gap proportional to |drift| / 360: drift 90 from roll 0 steps
        // 90 × 0.25 = 22.5.
        desiredRollSpeed *= Mathf.Abs(driftAngle / 360.0f);

        _currentRollAngle += desiredRollSpeed;
	}

    /// <summary>
    /// Produces the model's z angle from physics forward, drift roll and the camera's orientation.
    /// </summary>
    protected virtual float CalculateSideViewAngle()
    {
        UpdateRollAngle();
        
        float currentAngle = GetAngle(_physicsForward);
        // With a zero heading the roll angle itself serves as the target angle.
        float desiredAngle = (_currentHeading.sqrMagnitude == 0) ? _currentRollAngle : Mathf.Atan2(_currentHeading.z, _currentHeading.x) * Mathf.Rad2Deg;
        
        // Lerp the roll angle to the ship's current forward
        float rollAngleDegreeDiff = Mathf.Clamp(Mathf.Abs(Mathf.DeltaAngle(currentAngle, desiredAngle)), 0, 30.0f);
        // Roll fades as the heading is reached: 15 degrees from the heading halves it each call,
        // and 30 or more keeps it.
        _currentRollAngle *= rollAngleDegreeDiff / 30.0f;
        currentAngle -= _currentRollAngle;
        
        // We need to rotate the negative roll if the camera's up turns to the left of the positive X axis.
        Vector3 cameraDir = GameCameraManager.GetGameCameraController().primaryCamera.transform.up;
        // Offsets by the angle from the camera's up, projected onto XZ, to world +Z, then adds 90;
        // a single subtraction brings results just over 360 back into range.
        float cameraTopAngle = Mathf.Atan2(cameraDir.z, cameraDir.x) * Mathf.Rad2Deg;
        float worldForwardAngle = Mathf.Atan2(Vector3.forward.z, Vector3.forward.x) * Mathf.Rad2Deg;
        float cameraTopReferenceToZRotationDiff = Mathf.DeltaAngle(cameraTopAngle, worldForwardAngle);
        currentAngle += cameraTopReferenceToZRotationDiff;
        currentAngle += 90.0f;
        
        if (currentAngle > 360.0f)
        {
            currentAngle -= 360;
        }
        
        return currentAngle;
    }

    /// <summary>
    /// XZ-plane angle in degrees, with +X at 0 and +Z at 90.
    /// </summary>
    private float GetAngle(Vector3 direction)
    {
        return Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
    }
    
    /// <summary>
    /// Takes an already scaled acceleration and recovers the unscaled one by dividing by
    /// accelerationScalar, so 1000 with scalar 200 gives 5; it also refreshes the drag coefficient.
    /// </summary>
    private void SetNormalAcceleration(float value)
    {
        thrustAccelerationActualScaled = value;
        thrustAccelerationActual = thrustAccelerationActualScaled / accelerationScalar;
        thrustAcceleration = thrustAccelerationActual;

		thrustDragActual = CalculateDrag(effectiveThrustTerminalVelocity, thrustAccelerationActualScaled);
    }

    private void SetBoostAccelerationValue(float value)
    {
        boostAccelerationActualScaled = value;
        boostAccelerationActual = boostAccelerationActualScaled / accelerationScalar;
        boostAcceleration = boostAccelerationActual;
    }
    
	/// <summary>
	/// Drag is recomputed from the new terminal speed before the speed is stored.
	/// </summary>
	private void SetNormalTerminalVelocity(float value)
    {
		thrustDragActual = CalculateDrag(value, thrustAccelerationActualScaled);
		effectiveThrustTerminalVelocity = value;
    }

    private void SetBoostTerminalVelocity(float value)
    {
        effectiveBoostTerminalVelocity = value;
    }

    /// <summary>
    /// These three are rearrangements of acceleration = 0.5 × drag × speed²; drag 20 and
    /// acceleration 1000 give a terminal speed of sqrt(100) = 10.
    /// </summary>
    private float CalculateTVel(float drag, float acceleration)
    {
        return (float) Math.Sqrt(2f * acceleration / drag);
    }

    private float CalculateDrag(float tVel, float acceleration)
    {
        return 2 * acceleration / (tVel * tVel);
    }

    private float CalculateAccel(float drag, float tVel)
    {
        return drag * (tVel * tVel) / 2.0f;
    }

    /// <summary>
    /// Only a mass heavier than the rigidbody slows turning, by the ratio: rigidbody 2 and mass 4
    /// give 0.5. Without a rigidbody, or for a lighter or equal mass, the scalar is 1.
    /// </summary>
    public void SetRotationMassScalar(float mass)
    {
        if (_activeRigidbody)
        {
            float massDifference = mass - _activeRigidbody.mass;
            if (massDifference > 0)
            {
                _rotationMassScalar = _activeRigidbody.mass / mass;
            }
            else
            {
                _rotationMassScalar = 1.0f;
            }
        }
        else
        {
            _rotationMassScalar = 1.0f;
        }
    }
    
    /// <summary>
    /// Any running ease-back is stopped first; a scalar of 1 eases back over 0.3 s, and any other
    /// value applies at once.
    /// </summary>
    public void SetRotationSpeedScalar(float scalar)
    {
        if (_rotationCourtine != null)
        {
            StopCoroutine(_rotationCourtine);
        }
        
        if (scalar == 1.0f)
        {
            // If we're using a scalar of 1, remove the scalar over time
            _rotationCourtine = StartCoroutine(RemoveRotationScalarOverTime());
        }
        else
        {
            _rotationSpeedScalar = scalar;
        }
    }
    
    /// <summary>
    /// Lerps from the scalar held at start to 1 over 0.3 s of frame time, then sets exactly 1.
    /// </summary>
    IEnumerator RemoveRotationScalarOverTime()
    {
        float counter = 0.0f;
        float duration = 0.3f;
        float startScalar = _rotationSpeedScalar;
        while (counter < duration)
        {
            yield return null;
            _rotationSpeedScalar = Mathf.Lerp(startScalar, 1.0f, Mathf.Clamp01(counter / duration));
            counter += Time.deltaTime;
        }

        _rotationSpeedScalar = 1.0f;
    }

    /// <summary>
    /// Freezing is unconditional; unfreezing is refused while HasState reports the combined
    /// Stunned, RigidbodyOverride and Grabbed mask.
    /// </summary>
    public void FreezeRotation(bool freeze)
    {
        if (freeze)
        {
            _freezeRotation = true;
        }
        else
        {
            if (!HasState(ModuleStates.Stunned | ModuleStates.RigidbodyOverride | ModuleStates.Grabbed))
            {
                _freezeRotation = false;
            }
        }
    }
    
    /// <summary>
    /// Optionally mirrors the halt onto the base isKinematic flag.
    /// </summary>
    public void HaltAcceleration(bool halt, bool setKinematicState = false)
    {
        _haltAcceleration = halt;
        if (setKinematicState)
        {
            isKinematic = halt;
        }
    }

    /// <summary>
    /// Thrust and boost report the larger throttle magnitude; strafe reports its own.
    /// </summary>
    public virtual float GetEngineStateAverage(EngineStates state)
    {
        switch (state)
        {
            case EngineStates.Thrust:
            case EngineStates.Boost:
                return Mathf.Max(Mathf.Abs(thrustThrottle), Mathf.Abs(strafeThrottle));
            
            case EngineStates.Strafe:
                return Mathf.Abs(strafeThrottle);
            
            default:
                return 0;
        }
    }
    
    /// <summary>
    /// Turning on from off zeroes a non-kinematic rigidbody's velocity and restores effects when
    /// the performance toggle allows; turning off disables effects. The flag is stored last.
    /// </summary>
    public void ToggleEngineActive(bool isActive) 
    {
        if (!_engineEnabled && isActive)
        {
            if (GetComponent<Rigidbody>() && GetComponent<Rigidbody>() && !GetComponent<Rigidbody>().isKinematic)
            {
                GetComponent<Rigidbody>().velocity = Vector3.zero;
            }
            if (_engineEffects && PerformanceSettingsManager.Instance.ToggleIsActive(PerformanceSettingsManager.PerformanceToggles.EngineEffects))
            {
                _engineEffects.EnableEngineEffects();
            }
        }
        else if (_engineEnabled && !isActive && _engineEffects)
        {
            _engineEffects.DisableEngineEffects(true);
        }

        _engineEnabled = isActive;
    }
    
    public void EnableEngineEffects()
    {
        if (_engineEffects != null)
        {
            _engineEffects.EnableEngineEffects();
        }
    }

    /// <summary>
    /// Clears input and boost without touching _engineEnabled, so rotation toward the heading and
    /// drag keep running.
    /// </summary>
    public void DisableEngine()
    {
        _thrustThrottle = 0.0f;
        _strafeThrottle = 0.0f;
        _boostEngaged = false;
        _boostActive = false;

        if (_engineEffects != null)
        {
            _engineEffects.SetEngineStateActive(EngineStates.Boost, false);
            _engineEffects.SetEngineStateActive(EngineStates.Thrust, false);
            _engineEffects.SetEngineStateActive(EngineStates.Strafe, false);
        }
    }
    
    /// <summary>
    /// Gates UpdateShipRoll on each fixed step.
    /// </summary>
    private bool _shipRollActive = true;
    public int _averageSampleMax = 10;

    public void ToggleShipRollActive(bool rotationActive)
    {
        _shipRollActive = rotationActive;
    }

    /// <summary>
    /// Drops from both lists every contact record whose self collider is the released one.
    /// </summary>
    public void ColliderReleased(Collider heldCollider)
    {
        for (int i = 0; i < _grappleCollisions.Count; i++)
        {
            WallCollision collision = _grappleCollisions[i];
            if (collision.selfCollider == heldCollider)
            {
                _grappleCollisions.RemoveAt(i);
                i--;
                collision.Recycle();
            }
        }
        
        for (int i = 0; i < _slideCollisions.Count; i++)
        {
            WallCollision collision = _slideCollisions[i];
            if (collision.selfCollider == heldCollider)
            {
                _slideCollisions.RemoveAt(i);
                i--;
                if (collision.inUse)
                {
                    collision.Recycle();
                }
            }
        }
    }
}
