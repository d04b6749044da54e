/*
 * Drives a homing creature through a ship engine module. Each managed update, unless disabled,
 * first refreshes the damage-dodge timer, then picks one behavior: leave a lava pool, home on and
 * attack a sensed target, head for the closest recent sound or damage event, or wander. Wandering
 * cycles through Seeking (a random point plus a short pause), Homing (thrusting toward the point)
 * and Idling (arrived or blocked, which draws a new point). Damage taken and melee strikes build
 * up until a boosted flank dodge starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleHomingBrain : Brain, ICollisionEnterDetailed, IAnimationStringEventKeyReceiver, MonoBehaviourUpdateManager.IUpdateReceiver, MonoBehaviourUpdateManager.IMonoBehaviourReceiverBase
{
	/// <summary>
	/// Homing thrusts toward _targetPos, Idling cuts thrust, and Seeking makes Wander issue no
	/// movement while the Idle coroutine runs.
	/// </summary>
	protected enum HomingStates
	{
		Homing = 0,
		Idling = 1,
		Seeking = 2
	}

	/// <summary>
	/// One health loss recorded by TakingDamage; records are queued in time order so expired ones
	/// sit at the front.
	/// </summary>
	private struct DamageRecord
	{
		public float timestamp;

		public float damageValue;
	}

	/// <summary>
	/// Line-of-sight checks with range limiting fail beyond this distance.
	/// </summary>
	public float _maximumHomingRange = 100f;

	/// <summary>
	/// When set, the creature starts idle with its engine off and does not wander until
	/// SetIdle(false) wakes it on a target or event.
	/// </summary>
	public bool _idleTillAttacking;

	/// <summary>
	/// Drag added while disabled and taken off again on reactivation.
	/// </summary>
	public float _initialDragModifer;

	/// <summary>
	/// Candidates carrying any of these tags are never chosen; candidates with a flee tag are
	/// chosen but fled from.
	/// </summary>
	public List<string> _invalidTargetTags = new List<string>();

	public List<string> _fleeTargetTags = new List<string>();

	/// <summary>
	/// Homing gives way to idling once the move point is within this distance, compared squared.
	/// </summary>
	public float _desiredProximity;

	public float _minimumAttackRange;

	public float minWanderDistance = 20f;

	public float maxWanderDistance = 50f;

	/// <summary>
	/// Seconds a damage record counts toward maxAversionDamage.
	/// </summary>
	public float trackedAversionDamagePeriod;

	/// <summary>
	/// Dodge length in seconds; a dodge ended early by GetMovementDirection is followed by a
	/// cooldown of the same length.
	/// </summary>
	public float avoidDamageInterval;

	public float maxAversionDamage = 2f;

	public int maxAttacksBeforeDodge = 3;

	public LayerMask _losBlockingLayers;

	public LayerMask _targetLayers;

	/// <summary>
	/// Hides the entity from camera tracking until SetIdle first wakes it.
	/// </summary>
	public bool _blockTrackingUntilActive;

	public string bodyMaterialTag;

	public bool debugPrint;

	protected float _desiredProximitySqr;

	protected float _minimumAttackRangeSqr;

	protected Vector3 _targetPos;

	protected HomingStates _homingState;

	protected bool _attacking;

	protected float _rotationThrottle;

	protected float _homingThrottle;

	protected float _idlingThrottle;

	protected bool _idle;

	protected bool _disabled;

	protected float _currentDragModifier;

	/// <summary>
	/// Set by any ToggleTrackableObjectActive call so PostInitialize does not override an explicit
	/// state.
	/// </summary>
	protected bool _initialActiveStateSet;

	/// <summary>
	/// Melee strikes counted from animation events since the last dodge.
	/// </summary>
	protected int _strikeCount;

	protected bool _inLava;

	/// <summary>
	/// Per-sender cap on queued events; GetClosestEventPos drops the oldest beyond it.
	/// </summary>
	private int _maxEventSamples = 20;

	protected Dictionary<GameObject, Queue<CYEvent>> _eventQueue = new Dictionary<GameObject, Queue<CYEvent>>();

	protected const float _WanderIdleThrottle = 0.1f;

	protected const float _WanderHomingThrottle = 0.1f;

	protected const float _WanderQuickTurnAroundThrottle = 10f;

	protected const float _AttackIdleThrottle = 0.5f;

	protected const float _AttackHomingThrottle = 1f;

	public SightReference target;

	protected CYEventManager _eventManager;

	protected BodyAnimationSequencer _animationSequencer;

	protected AcidPool _insideLavaObject;

	private Coroutine _stunRemovalCoroutine;

	/// <summary>
	/// Set when the chosen target has a flee tag; it inverts movement and blocks attacks.
	/// </summary>
	protected bool _runFromTarget;

	/// <summary>
	/// Positive while a dodge runs and counts down, negative during cooldown and counts up, zero
	/// when a dodge may start.
	/// </summary>
	private float _avoidDamageTimer;

	/// <summary>
	/// Health at the last update or hit, the baseline TakingDamage subtracts from.
	/// </summary>
	protected float _lastHealthVal;

	private Queue<DamageRecord> _aversionDamage = new Queue<DamageRecord>();

	/// <summary>
	/// SetIdle here never touches the animation sequencer, which is only assigned in Initialize,
	/// because _idle starts false and so no wake-up can happen yet.
	/// </summary>
	protected void Awake()
	{
		_desiredProximitySqr = _desiredProximity * _desiredProximity;
		_minimumAttackRangeSqr = _minimumAttackRange * _minimumAttackRange;
		SetIdle(_idleTillAttacking);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// The Idle coroutines run on the shared CoroutineManager under this owner; Unity only
		// stops coroutines running on this component itself.
		if (Singleton<CoroutineManager>.Exists)
		{
			Singleton<CoroutineManager>.Instance.StopAllCoroutines(this);
		}
	}

	/// <summary>
	/// At the end of the first frame, enables the entity unless a state was already set explicitly.
	/// </summary>
	private IEnumerator PostInitialize()
	{
		yield return new WaitForEndOfFrame();
		if (!_initialActiveStateSet)
		{
			ToggleTrackableObjectActive(true);
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		// Uses the first BodyAnimationSequencer socket; strike events under the key registered
		// next increment _strikeCount.
		_animationSequencer = entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0].GetComponent<BodyAnimationSequencer>();
		_animationSequencer.RegisterForAnimationEventKey(this, "meleeStrikeTriggered");
		if (_idleTillAttacking)
		{
			((ShipEngineModule)entity.mobility).ToggleEngineActive(false);
		}
		entity.GetComponent<TrackableObject>().trackableByCamera = !_blockTrackingUntilActive;
		entity.GetComponent<TrackableObject>().isVisible = !_blockTrackingUntilActive;
		_eventManager = CYEventManager.Register(base.gameObject);
		if (!_idleTillAttacking)
		{
			// An active creature draws its first wander point at once, which also starts its idle
			// pause.
			SelectRandomTargetPosition();
			_animationSequencer.SetBool("Awake", true);
		}
		else
		{
			_idle = true;
		}
		// Each damage notification records the health lost since the last update for the dodge
		// logic.
		entity.damage.OnTakeDamage += TakingDamage;
		StartCoroutine(PostInitialize());
		if (bodyMaterialTag != string.Empty)
		{
			_animationSequencer.SetTextureSetState("BodyMaterial", bodyMaterialTag);
			_animationSequencer.SetTextureSetState("EyesMaterial", bodyMaterialTag);
		}
	}

	public override void Detach()
	{
		base.Detach();
		if (Application.isPlaying)
		{
			entity.DetachModule(Entity.ModuleType.Mobility);
			entity.DetachAbilityModuleByType(AbilityModule.AbilityType.PrimaryWeapon);
			_animationSequencer = null;
		}
	}

	/// <summary>
	/// Stunned is set directly on moduleState instead of through the base; adding it while already
	/// stunned changes nothing.
	/// </summary>
	public override void AddModuleState(ModuleStates state)
	{
		if (state != ModuleStates.Stunned)
		{
			base.AddModuleState(state);
		}
		else if (!HasState(state))
		{
			moduleState |= state;
		}
	}

	/// <summary>
	/// Clearing Stunned waits 1.5 s; a repeated removal restarts that wait rather than starting a
	/// second coroutine.
	/// </summary>
	public override void RemoveModuleState(ModuleStates state)
	{
		if (state != ModuleStates.Stunned)
		{
			base.RemoveModuleState(state);
		}
		else if (HasState(ModuleStates.Stunned))
		{
			if (_stunRemovalCoroutine != null)
			{
				StopCoroutine(_stunRemovalCoroutine);
			}
			_stunRemovalCoroutine = StartCoroutine(DelayStunRemoval());
		}
	}

	private IEnumerator DelayStunRemoval()
	{
		yield return new WaitForSeconds(1.5f);
		moduleState &= ~ModuleStates.Stunned;
		_stunRemovalCoroutine = null;
	}

	/// <summary>
	/// Damage bookkeeping runs first, so a dodge started this update already steers this update's
	/// movement.
	/// </summary>
	public virtual void UpdateManaged()
	{
		if (!_disabled)
		{
			DetermineDamageAmount();
			UpdateBehavior();
		}
	}

	protected virtual void UpdateBehavior()
	{
		// A stunned creature issues no engine commands and makes no target changes.
		if (HasState(ModuleStates.Stunned))
		{
			return;
		}
		if (_insideLavaObject != null)
		{
			// Aims one threat radius behind the pool along its forward axis; lava overrides
			// targets and events.
			_targetPos = _insideLavaObject.transform.position - _insideLavaObject.threatTriggerRadius * _insideLavaObject.transform.forward;
			MoveTowardTarget(_targetPos);
		}
		else
		{
			// A destroyed target object compares equal to null under Unity's operator, so the
			// stale reference is dropped.
			if (target != null && target.gameObject == null)
			{
				target = null;
			}
			if (entity.sensors.InRangeList.Count > 0)
			{
				SelectTarget();
			}
			if (target != null)
			{
				SetIdle(false);
				HomeAndAttack(target);
			}
			else if (_eventManager.Count > 0)
			{
				Vector3? eventPos = null;
				// Drains every pending event; only MajorSound events and TakingDamage events from
				// senders tagged intelligentFaction are queued, all others are discarded.
				while (_eventManager.Count > 0)
				{
					CYEvent cyEvent = _eventManager.Remove();
					string eventName = cyEvent.Type.Name;
					if (eventName == "MajorSound")
					{
						if (!_eventQueue.ContainsKey(cyEvent.Sender))
						{
							_eventQueue.Add(cyEvent.Sender, new Queue<CYEvent>());
						}
						_eventQueue[cyEvent.Sender].Enqueue(cyEvent);
						SetIdle(false);
						// Recomputed after each queued event, so the last relevant one leaves the
						// closest fresh position as the goal.
						eventPos = GetClosestEventPos();
						if (eventPos.HasValue)
						{
							_targetPos = eventPos.Value;
							_targetPos.y = 0f;
							_homingState = HomingStates.Homing;
						}
					}
					else if (eventName == "TakingDamage" && CYTagsManager.CheckTag(cyEvent.Sender, "intelligentFaction"))
					{
						if (!_eventQueue.ContainsKey(cyEvent.Sender))
						{
							_eventQueue.Add(cyEvent.Sender, new Queue<CYEvent>());
						}
						_eventQueue[cyEvent.Sender].Enqueue(cyEvent);
						SetIdle(false);
						eventPos = GetClosestEventPos();
						if (eventPos.HasValue)
						{
							_targetPos = eventPos.Value;
							_targetPos.y = 0f;
							_homingState = HomingStates.Homing;
						}
					}
				}
				if (!_idleTillAttacking || !_idle)
				{
					// Wander turns at full rotation speed when an event supplied a position.
					Wander(eventPos.HasValue);
				}
			}
			else if (!_idleTillAttacking || !_idle)
			{
				Wander();
			}
		}
	}

	/// <summary>
	/// Keeps an existing target; with none, the first in-range candidate that is visible within
	/// range and has no invalid tag becomes the target and later candidates are skipped. A change
	/// made here is announced with an EnemyTargetChangeEvent, passing null for an invalid previous
	/// or new object.
	/// </summary>
	protected void SelectTarget()
	{
		SightReference previousTarget = target;
		foreach (KeyValuePair<int, SightReference> entry in entity.sensors.InRangeList)
		{
			SightReference candidate = entry.Value;
			if (!candidate.gameObject || target != null || !HasLOStoTarget(candidate))
			{
				continue;
			}
			bool invalidTarget = false;
			bool fleeTarget = false;
			for (int i = 0; i < _invalidTargetTags.Count; i++)
			{
				if (CYTagsManager.CheckTag(candidate.gameObject, _invalidTargetTags[i]))
				{
					invalidTarget = true;
					break;
				}
			}
			if (invalidTarget)
			{
				continue;
			}
			for (int j = 0; j < _fleeTargetTags.Count; j++)
			{
				if (CYTagsManager.CheckTag(candidate.gameObject, _fleeTargetTags[j]))
				{
					fleeTarget = true;
					break;
				}
			}
			if (target != null && !((candidate.gameObject.transform.position - entity.body.position).sqrMagnitude < (entity.body.position - target.gameObject.transform.position).sqrMagnitude))
			{
				continue;
			}
			target = candidate;
			if (fleeTarget)
			{
				_runFromTarget = true;
			}
			else
			{
				_runFromTarget = false;
			}
		}
		if (target != previousTarget)
		{
			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<EnemyTargetChangeEvent>.NewObject().Init(EnemyTargetChangeEvent.TargetType.SelfTarget, entity, previousTarget != null && CustomExtensions.EntityGameObjectExtensions.IsValid(previousTarget.gameObject) ? previousTarget.gameObject : null, target != null && CustomExtensions.EntityGameObjectExtensions.IsValid(target.gameObject) ? target.gameObject : null));
		}
	}

	/// <summary>
	/// Per sender, trims to the newest _maxEventSamples, then among events at most 2 s old takes
	/// the location nearest the sender's current position; across senders, the candidate nearest
	/// this object wins, e.g. 5 units beats 12. Returns null when no event is fresh.
	/// </summary>
	protected Vector3? GetClosestEventPos()
	{
		Vector3? result = null;
		ReusableContainer<List<GameObject>, GameObject> destroyedSenders = ReusablePrioritizedObjectBase<ReusableContainer<List<GameObject>, GameObject>>.NewObject();
		foreach (KeyValuePair<GameObject, Queue<CYEvent>> senderEvents in _eventQueue)
		{
			// Destroyed senders are removed after the loop because the dictionary cannot change
			// while it is enumerated.
			if (senderEvents.Key == null)
			{
				destroyedSenders.Add(senderEvents.Key);
				continue;
			}
			Vector3? senderEventPos = null;
			while (senderEvents.Value.Count > _maxEventSamples)
			{
				senderEvents.Value.Dequeue();
			}
			foreach (CYEvent queuedEvent in senderEvents.Value)
			{
				if (!(Time.time - queuedEvent.TimeStamp > 2f) && (!senderEventPos.HasValue || (queuedEvent.Location - senderEvents.Key.transform.position).sqrMagnitude < (senderEventPos.Value - senderEvents.Key.transform.position).sqrMagnitude))
				{
					senderEventPos = queuedEvent.Location;
				}
			}
			if (!senderEventPos.HasValue || (result.HasValue && !((senderEventPos.Value - base.transform.position).sqrMagnitude < (result.Value - base.transform.position).sqrMagnitude)))
			{
				continue;
			}
			result = senderEventPos.Value;
		}
		for (int i = 0; i < destroyedSenders.container.Count; i++)
		{
			_eventQueue.Remove(destroyedSenders.container[i]);
		}
		ReusablePrioritizedObjectBase<ReusableContainer<List<GameObject>, GameObject>>.Recycle(destroyedSenders);
		return result;
	}

	/// <summary>
	/// Falls back to the current target when no candidate is given; false for no target or a
	/// destroyed object.
	/// </summary>
	protected bool HasLOStoTarget(SightReference potentialTarget = null, bool limitRange = true)
	{
		if (potentialTarget == null)
		{
			potentialTarget = target;
		}
		if (potentialTarget == null)
		{
			return false;
		}
		if (potentialTarget.gameObject == null)
		{
			return false;
		}
		return HasLOStoPoint(potentialTarget.gameObject.transform.position, limitRange);
	}

	/// <summary>
	/// False when range limiting is on and the point is beyond _maximumHomingRange, or when a
	/// _losBlockingLayers collider lies in between. The body's raycast mode is Hide for the cast
	/// and restored to Normal on both return paths.
	/// </summary>
	protected bool HasLOStoPoint(Vector3 point, bool limitRange)
	{
		Ray losRay = default(Ray);
		Vector3 toPoint = point - entity.body.position;
		losRay.direction = toPoint;
		losRay.origin = entity.body.position;
		RaycastHit hitInfo = default(RaycastHit);
		entity.body.SetRaycastMode(LOSHelper.RaycastMode.Hide);
		if ((limitRange && toPoint.magnitude > _maximumHomingRange) || Physics.Raycast(losRay, out hitInfo, toPoint.magnitude, _losBlockingLayers))
		{
			entity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
			return false;
		}
		entity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
		return true;
	}

	/// <summary>
	/// Switches to attack throttles, clips the move point along the line to the target short of
	/// terrain walls, then moves and tries a strike.
	/// </summary>
	protected void HomeAndAttack(SightReference attackedTarget)
	{
		_attacking = true;
		_rotationThrottle = 1f;
		_homingThrottle = _AttackHomingThrottle;
		_idlingThrottle = _AttackIdleThrottle;
		Vector3 position = ((!_attacking) ? _targetPos : attackedTarget.gameObject.transform.position);
		Vector3 ownPosition = entity.body.position;
		ownPosition.y = 0f;
		Vector3 direction = (position - entity.body.position).normalized;
		float distance = (position - entity.body.position).magnitude;
		ValidateTargetPosition(direction, distance);
		MoveTowardTarget(_targetPos);
		AttackTargetIfWithinRange(attackedTarget);
	}

	/// <summary>
	/// While Seeking this does nothing, so the creature holds still during the Idle pause; on
	/// arrival (Idling) it draws a new point, otherwise it re-clips the current one against walls.
	/// </summary>
	protected void Wander(bool useAttackSpeed = false)
	{
		if (_homingState != HomingStates.Seeking)
		{
			_attacking = false;
			_homingThrottle = _WanderHomingThrottle;
			_idlingThrottle = _WanderIdleThrottle;
			_rotationThrottle = ((!useAttackSpeed) ? 0.5f : 1f);
			Vector3 toTarget = _targetPos - entity.body.position;
			if (_homingState == HomingStates.Idling)
			{
				SelectRandomTargetPosition();
			}
			else
			{
				ValidateTargetPosition(toTarget.normalized, toTarget.magnitude);
			}
			MoveTowardTarget(_targetPos);
		}
	}

	/// <summary>
	/// Heading is the body's forward angle in the x-z plane plus 80 to 180 degrees, so the point
	/// lies beside or behind it; e.g. forward 0° and a roll of 120° give direction ≈ (-0.5, 0,
	/// 0.87).
	/// </summary>
	protected void SelectRandomTargetPosition()
	{
		float forwardAngle = Mathf.Atan2(entity.body.forward.z, entity.body.forward.x) * Mathf.Rad2Deg;
		float headingAngle = forwardAngle + Random.Range(80f, 180f);
		float headingRadians = headingAngle * Mathf.Deg2Rad;
		Vector3 direction = new Vector3(Mathf.Cos(headingRadians), 0f, Mathf.Sin(headingRadians));
		float distance = Random.Range(minWanderDistance, maxWanderDistance);
		ValidateTargetPosition(direction, distance);
		_homingState = HomingStates.Seeking;
		// Runs on the shared CoroutineManager, which OnDestroy clears for this owner.
		Singleton<CoroutineManager>.Instance.StartCoroutine(Idle(), this);
	}

	/// <summary>
	/// Keeps the Moving animation off for 0.5 to 1.5 s of frame time, then switches to Homing; if
	/// the state left Seeking earlier it only restores the animation.
	/// </summary>
	private IEnumerator Idle()
	{
		_animationSequencer.SetBool("Moving", false);
		float idleCount = Random.Range(0.5f, 1.5f);
		while (idleCount > 0f)
		{
			if (_homingState != HomingStates.Seeking)
			{
				_animationSequencer.SetBool("Moving", true);
				yield break;
			}
			idleCount -= Time.deltaTime;
			yield return null;
		}
		_homingState = HomingStates.Homing;
		_animationSequencer.SetBool("Moving", true);
	}

	/// <summary>
	/// Stops the body's largest radius short of the first terrain wall hit, using the deep-wall
	/// mask while in lava; e.g. distance 40, wall 25 units away and radius 2 give 23. Height is
	/// flattened to zero.
	/// </summary>
	protected void ValidateTargetPosition(Vector3 randomDirection, float randomDistance)
	{
		Ray ray = default(Ray);
		ray.direction = randomDirection;
		ray.origin = entity.body.position;
		RaycastHit hitInfo = default(RaycastHit);
		entity.body.SetRaycastMode(LOSHelper.RaycastMode.Hide);
		LayerMaskManager.Masks mask = ((!_inLava) ? LayerMaskManager.Masks.ShallowTerrainWall : LayerMaskManager.Masks.DeepTerrainWall);
		if (Physics.Raycast(ray, out hitInfo, randomDistance, LayerMaskManager.GetMask(mask)))
		{
			randomDistance = (hitInfo.point - entity.body.position).magnitude - entity.body.collisionInfo.RadiusMax;
		}
		entity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
		// Ray normalizes its direction, so the point lies exactly randomDistance away.
		_targetPos = entity.body.position + ray.direction * randomDistance;
		_targetPos.y = 0f;
	}

	/// <summary>
	/// Uses the drift-adjusted heading once speed exceeds 1. Outside desired proximity, or while
	/// dodging, it thrusts toward the point; otherwise it hands over to CheckForIdle.
	/// </summary>
	protected void MoveTowardTarget(Vector3 position)
	{
		ShipEngineModule engine = (ShipEngineModule)entity.mobility;
		Vector3 movementDirection = GetMovementDirection(position);
		if (entity.mobility.velocity.sqrMagnitude > 1f)
		{
			Vector3 headingToTarget = GetHeadingToTarget(movementDirection);
			// _rotationThrottle scales the heading vector, so changes made below take effect on
			// the next call.
			engine.SetHeading(headingToTarget * _rotationThrottle);
		}
		else
		{
			engine.SetHeading(movementDirection * _rotationThrottle);
		}
		if ((position - entity.body.position).sqrMagnitude > _desiredProximitySqr || _avoidDamageTimer > 0f)
		{
			_homingState = HomingStates.Homing;
			_targetPos = position;
			Vector3 toTarget = _targetPos - entity.body.position;
			if (!_attacking)
			{
				// While wandering, a point behind the body triggers a hard turn with throttles of
				// 10 and 0.95 stabilization.
				if (Vector3.Dot(toTarget, entity.body.forward) < 0f)
				{
					_homingThrottle = _WanderQuickTurnAroundThrottle;
					_rotationThrottle = _WanderQuickTurnAroundThrottle;
					engine.SetStabilizationThrottle(0.95f);
				}
				else
				{
					_homingThrottle = _WanderHomingThrottle;
					_rotationThrottle = 1f;
					engine.SetStabilizationThrottle(0f);
				}
			}
			else
			{
				engine.SetStabilizationThrottle(0f);
			}
			engine.SetThrustThrottle(_homingThrottle);
			((ShipEngineModule)entity.mobility).ToggleEngineActive(true);
		}
		else
		{
			CheckForIdle(engine);
		}
	}

	/// <summary>
	/// Drops a target no longer visible within range, marks Idling so Wander draws a new point, and
	/// cuts thrust while stabilizing at the idle throttle.
	/// </summary>
	private void CheckForIdle(ShipEngineModule engines)
	{
		if (!HasLOStoTarget(target))
		{
			target = null;
		}
		_homingState = HomingStates.Idling;
		engines.SetStabilizationThrottle(_idlingThrottle);
		engines.SetThrustThrottle(0f);
	}

	private Vector3 GetMovementDirection(Vector3 position)
	{
		// A dodge needs a valid target, so without one the timer is cleared.
		if (_avoidDamageTimer > 0f && (target == null || !CustomExtensions.EntityGameObjectExtensions.IsValid(target.gameObject)))
		{
			_avoidDamageTimer = 0f;
		}
		// Dodging moves 45° off the line to the target on the side the body faces; e.g. target at
		// 0° and forward at 30° give a heading of 45°. Once the body faces 125° or more away, the
		// dodge ends, cooldown starts and normal movement resumes.
		if (_avoidDamageTimer > 0f)
		{
			Vector3 toTarget = target.gameObject.transform.position - entity.body.position;
			float targetAngle = Mathf.Atan2(toTarget.z, toTarget.x) * Mathf.Rad2Deg;
			float forwardOffset = Mathf.DeltaAngle(targetAngle, entity.body.angleOfForward);
			if (Mathf.Abs(forwardOffset) < 125f)
			{
				float dodgeRadians = (targetAngle + 45f * Mathf.Sign(forwardOffset)) * Mathf.Deg2Rad;
				return new Vector3(Mathf.Cos(dodgeRadians), 0f, Mathf.Sin(dodgeRadians));
			}
			_avoidDamageTimer = 0f - avoidDamageInterval;
			Vector3 dodgeEndDirection = (position - entity.body.position).normalized;
			if (_runFromTarget)
			{
				dodgeEndDirection *= -1f;
			}
			return dodgeEndDirection;
		}
		Vector3 moveDirection = (position - entity.body.position).normalized;
		// Fleeing reverses the direction away from the point.
		if (_runFromTarget)
		{
			moveDirection *= -1f;
		}
		return moveDirection;
	}

	/// <summary>
	/// Fires the first ability only while attacking, not fleeing and not dodging, with a valid
	/// target within the minimum attack range of this transform.
	/// </summary>
	protected virtual void AttackTargetIfWithinRange(SightReference attackedTarget)
	{
		if (!(_attacking && !_runFromTarget && !(_avoidDamageTimer > 0f)) || attackedTarget == null || !CustomExtensions.EntityGameObjectExtensions.IsValid(attackedTarget.gameObject))
		{
			return;
		}
		float distanceSqr = (attackedTarget.gameObject.transform.position - base.transform.position).sqrMagnitude;
		if (distanceSqr <= _minimumAttackRangeSqr)
		{
			entity.abilities[0].ActivateAbility();
		}
	}

	/// <summary>
	/// Under a 90° gap between velocity and target direction, the heading overshoots the target by
	/// half the gap, e.g. velocity 0° and target 40° give 60°; otherwise it is the target
	/// direction.
	/// </summary>
	protected Vector3 GetHeadingToTarget(Vector3 targetDirection)
	{
		float targetAngle = Mathf.Atan2(targetDirection.z, targetDirection.x) * Mathf.Rad2Deg;
		float velocityAngle = Mathf.Atan2(entity.mobility.velocity.z, entity.mobility.velocity.x) * Mathf.Rad2Deg;
		float angleGap = Mathf.DeltaAngle(velocityAngle, targetAngle);
		float overshoot = ((!(Mathf.Abs(angleGap) < 90f)) ? 0f : (angleGap * 0.5f));
		float headingRadians = (targetAngle + overshoot) * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(headingRadians), 0f, Mathf.Sin(headingRadians));
	}

	/// <summary>
	/// Waking from idle sets the Awake animation flag and, when tracking was blocked, makes the
	/// entity trackable and visible; other calls only store the flag.
	/// </summary>
	protected void SetIdle(bool state)
	{
		if (!state && _idle)
		{
			_animationSequencer.SetBool("Awake", true);
			if (_blockTrackingUntilActive)
			{
				entity.gameObject.GetComponent<TrackableObject>().trackableByCamera = true;
				entity.gameObject.GetComponent<TrackableObject>().isVisible = true;
			}
		}
		_idle = state;
	}

	/// <summary>
	/// Acts only on a real change, since active equal to _disabled means the request differs from
	/// the current state. Enabling removes the drag, resumes physics and zeroes throttles and
	/// velocity; disabling adds the drag and, when it applies it, makes the body kinematic and
	/// stops the engine.
	/// </summary>
	public override void ToggleTrackableObjectActive(bool active)
	{
		_initialActiveStateSet = true;
		if (active == _disabled)
		{
			entity.sensors.ToggleSensorsManager(active);
			((DamageModule)entity.damage).ToggleDamageModuleActive(active);
			if (active)
			{
				if (_currentDragModifier != 0f)
				{
					entity.mobility.ApplyDragModifier(0f - _initialDragModifer);
					_currentDragModifier = 0f;
				}
				_disabled = false;
				entity.SetEntityActive(true);
				entity.mobility.isKinematic = false;
				((ShipEngineModule)entity.mobility).ToggleEngineActive(true);
				((ShipEngineModule)entity.mobility).SetStabilizationThrottle(0f);
				((ShipEngineModule)entity.mobility).SetThrustThrottle(0f);
				entity.mobility.velocity = Vector3.zero;
			}
			else
			{
				if (_currentDragModifier != _initialDragModifer)
				{
					entity.mobility.ApplyDragModifier(_initialDragModifer);
					_currentDragModifier = _initialDragModifer;
					entity.mobility.isKinematic = true;
					((ShipEngineModule)entity.mobility).ToggleEngineActive(false);
				}
				entity.SetEntityActive(false);
				_disabled = true;
			}
		}
	}

	/// <summary>
	/// Records health lost since the last update or hit, except during a dodge; e.g. 50 at the last
	/// update and 47 now records 3.
	/// </summary>
	public virtual void TakingDamage()
	{
		if (_avoidDamageTimer <= 0f)
		{
			DamageRecord record = default(DamageRecord);
			record.timestamp = Time.time;
			record.damageValue = _lastHealthVal - entity.damage.currentEffectiveHealth;
			_aversionDamage.Enqueue(record);
		}
		_lastHealthVal = entity.damage.currentEffectiveHealth;
	}

	/// <summary>
	/// Resets the baseline each update so the next hit measures only new damage.
	/// </summary>
	private void DetermineDamageAmount()
	{
		_lastHealthVal = entity.damage.currentEffectiveHealth;
		UpdateAvoidanceTimer();
	}

	private void UpdateAvoidanceTimer()
	{
		// Moves the timer toward zero from either side, turning boost off when a dodge expires.
		if (_avoidDamageTimer > 0f)
		{
			_avoidDamageTimer -= Time.deltaTime;
			if (_avoidDamageTimer <= 0f)
			{
				_avoidDamageTimer = 0f;
				((ShipEngineModule)entity.mobility).SetBoost(false);
			}
		}
		else if (_avoidDamageTimer < 0f)
		{
			_avoidDamageTimer += Time.deltaTime;
			if (_avoidDamageTimer > 0f)
			{
				_avoidDamageTimer = 0f;
			}
		}
		// Expired records are counted from the front, then dequeued, because the queue cannot
		// change while being enumerated.
		float cutoff = Time.time - trackedAversionDamagePeriod;
		int expiredCount = 0;
		foreach (DamageRecord record in _aversionDamage)
		{
			if (record.timestamp < cutoff)
			{
				expiredCount++;
				continue;
			}
			break;
		}
		for (int i = 0; i < expiredCount; i++)
		{
			_aversionDamage.Dequeue();
		}
		float recentDamage = 0f;
		foreach (DamageRecord record in _aversionDamage)
		{
			recentDamage += record.damageValue;
		}
		// E.g. records of 1.5 and 0.8 against maxAversionDamage 2 sum to 2.3 and start a dodge if
		// no cooldown runs and the first ability is idle.
		if (target != null && CustomExtensions.EntityGameObjectExtensions.IsValid(target.gameObject) && (_strikeCount >= maxAttacksBeforeDodge || recentDamage >= maxAversionDamage) && _avoidDamageTimer >= 0f && !entity.abilities[0].abilityActive)
		{
			StartFlankDodge();
		}
	}

	/// <summary>
	/// Clears damage records and strike count so the next dodge needs fresh hits.
	/// </summary>
	private void StartFlankDodge()
	{
		_avoidDamageTimer = avoidDamageInterval;
		_aversionDamage.Clear();
		((ShipEngineModule)entity.mobility).SetBoost(true);
		_strikeCount = 0;
	}

	public void AnimationEventPassthrough(string eventKey)
	{
		if (eventKey == "meleeStrikeTriggered")
		{
			_strikeCount++;
		}
	}

	/// <summary>
	/// Hitting a collider whose root is tagged hardEnvironment forces idling, so Wander picks a new
	/// point.
	/// </summary>
	public void OnCollisionEnter(Collision collisionInfo)
	{
		if (collisionInfo.contacts.Length > 0 && CYTagsManager.CheckTag(collisionInfo.contacts[0].otherCollider.transform.GetRootParent(false, true).gameObject, "hardEnvironment"))
		{
			CheckForIdle((ShipEngineModule)entity.mobility);
		}
	}

	public override bool IsPlayerTarget()
	{
		return target != null && CustomExtensions.EntityGameObjectExtensions.IsValid(target.gameObject) && CYTagsManager.CheckTag(target.gameObject, "player");
	}

	/// <summary>
	/// Registration with MonoBehaviourUpdateManager is what drives UpdateManaged.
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
	/// Switches wall checks to the deep-wall mask and makes UpdateBehavior steer out of the pool.
	/// </summary>
	public void OnEnterLava(AcidPool lavaObj)
	{
		_inLava = true;
		_insideLavaObject = lavaObj;
	}

	public void OnExitLava()
	{
		_inLava = false;
		_insideLavaObject = null;
	}
}
