/*
 * Drives a sentinel's animator from its body module on each managed update. The update checks the
 * distance to the AI target to start or reset a melee attack, copies the module's Stunned state
 * into an animator bool, sets Alerted from the sensors, and eases blend-tree floats for throttle,
 * rotation, lean and strafe toward targets read from the engine module. A melee attack is a small
 * state machine: the MeleeAttack trigger locks the module and picks the melee attack object, the
 * "meleeAttackReady" and "meleeAttackComplete" events switch swing 0's colliders on and off, and
 * "attackComplete" or the target moving out of range resets everything. Start must run before
 * attacks, since it builds the attack lookup and collects the colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BazookaSentinelAnimationSequencer : BodyAnimationSequencer, MonoBehaviourUpdateManager.IUpdateReceiver, MonoBehaviourUpdateManager.IMonoBehaviourReceiverBase
{
	public override void SetTrigger(string parameterName, bool triggerActive = true)
	{
		// Starts an attack only when none is current; while one is running, repeat triggers return
		// early and never reach the animator. The indexer needs an entry of type meleeAttack (key
		// 0) in _attacks, or it throws KeyNotFoundException.
		if (parameterName == "MeleeAttack" && triggerActive)
		{
			if (this._currentAttackObj == null)
			{
				this._bodyModule.AddModuleState(ModuleStates.Locked);
				this._currentAttackObj = this._attackObjs[0];
			}
			else
			{
				return;
			}
		}
		else if (parameterName == "Countered" && this._attacking)
		{
			((ShipEngineModule)this._bodyModule.entity.mobility).SetThrustThrottle(0f);
			// Calls the base handler directly, so this class's own event switch below does not see
			// this key.
			base.AnimationEventPassthrough("AttackComplete");
		}
		base.SetTrigger(parameterName, triggerActive);
	}

	public override void SetBool(string parameterName, bool value)
	{
		// Being stunned while not Frozen counts as a counter and cancels an attack in progress.
		if (parameterName == "Stunned")
		{
			this._stunned = value;
			if (value && !this._bodyModule.HasState(ModuleStates.Frozen, ModuleStates.None))
			{
				this.SetTrigger("Countered", true);
			}
		}
		base.SetBool(parameterName, value);
	}

	public override void OnEnable()
	{
		// Updates come from the manager rather than Unity's Update, so registration has to match
		// OnEnable and OnDisable.
		MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
		base.OnEnable();
	}

	public void OnDisable()
	{
		MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
	}

	protected override void Start()
	{
		base.Start();
		// The first entry of each attack type wins; later duplicates are skipped along with their
		// collider setup.
		foreach (BazookaSentinelAnimationSequencer.AttackObject attackObject in this._attacks)
		{
			if (!this._attackObjs.ContainsKey((int)attackObject._attackType))
			{
				this._attackObjs.Add((int)attackObject._attackType, attackObject);
				foreach (BazookaSentinelAnimationSequencer.AttackObject.AttackAction attackAction in attackObject._attackActions)
				{
					this.SetupAttackColliderSet(attackAction._normalAttackObject);
					this.SetupAttackColliderSet(attackAction._mirrorAttackObject);
				}
			}
		}
	}

	/// <summary>
	/// Every direct child of the set's root becomes a collider: it is recorded, switched off until
	/// a swing enables it, and bound to this entity. Each child must carry PunchPlaneProperties.
	/// </summary>
	protected void SetupAttackColliderSet(BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet colliderSet)
	{
		foreach (Transform child in colliderSet._attackObject.transform)
		{
			colliderSet._attackColliders.Add(child.gameObject);
			child.gameObject.SetActive(false);
			child.GetComponent<PunchPlaneProperties>().Initialize(this._bodyModule.entity);
		}
	}

	public void UpdateManaged()
	{
		this.CheckThreatProximity();
		// Changes SetBool only on a change of state, so a counter fires once when a stun begins,
		// not on every frame.
		if (this._bodyModule.HasState(ModuleStates.Stunned, ModuleStates.None) && !this._stunned)
		{
			this.SetBool("Stunned", true);
		}
		else if (!this._bodyModule.HasState(ModuleStates.Stunned, ModuleStates.None) && this._stunned)
		{
			this.SetBool("Stunned", false);
		}
		this.SetBool("Alerted", this._bodyModule.entity.sensors.IsAttacking());
		this.UpdateBlendTree();
	}

	/// <summary>
	/// Any exception is swallowed, for example an InvalidCastException when the brain is not an
	/// AIBrain. With no target, nothing changes and a running attack keeps going.
	/// </summary>
	private void CheckThreatProximity()
	{
		try
		{
			Transform target = ((AIBrain)this._bodyModule.entity.brain).shipAiBase.Target;
			if (target)
			{
				// Within 15 units it (re)triggers the melee attack; farther away it resets, which
				// does nothing when no attack is current.
				if ((target.position - this._bodyModule.position).magnitude < 15f)
				{
					this.SetTrigger("MeleeAttack", true);
				}
				else
				{
					this.ResetAttack();
				}
			}
		}
		catch
		{
		}
	}

	private void UpdateBlendTree()
	{
		float throttleIntensity = 0f;
		float medialThrottleDirection = 0f;
		float throttleType = 0f;
		ShipEngineModule engineModule = this._bodyModule.entity.mobility as ShipEngineModule;
		// Priority is strafe, then forward, then reverse; each sets half intensity. Boost, or
		// drifting faster than 0.5 units per second (sqrMagnitude 0.25) with no throttle, raises
		// intensity to 1.
		if (engineModule.strafeThrottle != 0f)
		{
			throttleIntensity = 0.5f;
			throttleType = 1f;
		}
		else if (engineModule.thrustThrottle > 0f)
		{
			throttleIntensity = 0.5f;
			medialThrottleDirection = 1f;
		}
		else if (engineModule.thrustThrottle < 0f)
		{
			throttleIntensity = 0.5f;
			medialThrottleDirection = -1f;
		}
		if (engineModule.boostEngaged)
		{
			throttleIntensity = 1f;
		}
		if (throttleIntensity == 0f && this._bodyModule.entity.mobility.velocity.sqrMagnitude > 0.25f)
		{
			throttleIntensity = 1f;
		}
		// The != check guards the division below against zero. Mathf.Lerp clamps t to [0,1], so t
		// = rate / distance × dt moves the value by rate×dt per second's share: with rate 3, dt
		// 0.02 and 0 → 0.5, t = 0.12 and the value becomes 0.06, a step of exactly 3×0.02,
		// snapping to the target once the step would overshoot.
		if (this._throttleIntensity != throttleIntensity)
		{
			this._throttleIntensity = Mathf.Lerp(this._throttleIntensity, throttleIntensity, this.thrustPoseAcceleration / Mathf.Abs(this._throttleIntensity - throttleIntensity) * Time.deltaTime);
		}
		if (this._throttleType != throttleType)
		{
			this._throttleType = Mathf.Lerp(this._throttleType, throttleType, this.thrustPoseAcceleration / Mathf.Abs(this._throttleType - throttleType) * Time.deltaTime);
		}
		if (this._medialThrottleDirection != medialThrottleDirection)
		{
			this._medialThrottleDirection = Mathf.Lerp(this._medialThrottleDirection, medialThrottleDirection, this.thrustPoseAcceleration / Mathf.Abs(this._medialThrottleDirection - medialThrottleDirection) * Time.deltaTime);
		}
		this.SetFloat("ThrottleIntensity", this._throttleIntensity);
		this.SetFloat("ThrottleType", this._throttleType);
		this.SetFloat("MedialThrottleDir", this._medialThrottleDirection);
		// The angle between facing and velocity, 0–180°, is scaled into 0–1.
		this.SetFloat("BankDegree", Vector3.Angle(this._bodyModule.entity.body.forward, this._bodyModule.entity.mobility.velocity) / 180f);
		float headingAngle = engineModule.rollHeadingAngle;
		float rotationAngle = engineModule.rotationAngle;
		// Beyond minRotationAngle the target is a full ±1; inside it the target scales linearly.
		// With minRotationAngle 10 and rotationAngle −5, Clamp01(0.5) × −1 gives −0.5.
		float targetRotationDir = (Mathf.Abs(rotationAngle) > this.minRotationAngle) ? Mathf.Sign(rotationAngle) : (Mathf.Clamp01(Mathf.Abs(rotationAngle / this.minRotationAngle)) * Mathf.Sign(rotationAngle));
		// Reversing, full intensity or strafing suppresses the rotation pose.
		if (medialThrottleDirection < 0f || throttleIntensity == 1f || throttleType == 1f)
		{
			targetRotationDir = 0f;
		}
		// It keeps the stored magnitude but takes the target's sign, so a change of direction
		// flips at once instead of easing through zero.
		float currentRotationDir = Mathf.Abs(this._currentRotationDir) * Mathf.Sign(targetRotationDir);
		if (currentRotationDir != targetRotationDir)
		{
			if (targetRotationDir > -1f && targetRotationDir < 1f)
			{
				// A partial target eases at a rate blended from deceleration up to acceleration by
				// current intensity times target size; a full ±1 target below always uses
				// acceleration.
				float rotationRate = Mathf.Lerp(this.rotationDeceleration, this.rotationAcceleration, this._throttleIntensity * Mathf.Abs(targetRotationDir));
				this._currentRotationDir = Mathf.Lerp(currentRotationDir, targetRotationDir, rotationRate / Mathf.Abs(currentRotationDir - targetRotationDir) * Time.deltaTime);
			}
			else
			{
				this._currentRotationDir = Mathf.Lerp(currentRotationDir, targetRotationDir, this.rotationAcceleration / Mathf.Abs(currentRotationDir - targetRotationDir) * Time.deltaTime);
			}
		}
		this.SetLeanState(headingAngle);
		this.SetStrafeState(headingAngle);
	}

	private void SetLeanState(float headingAngle)
	{
		// Gives 0 when the heading is ±90° and 1 at 0° or 180°. For heading −135, DeltaAngle(135,
		// 90) is −45, so the result is 45/90 = 0.5 before the curve.
		float profileDegree = Mathf.Abs(Mathf.DeltaAngle(Mathf.Abs(headingAngle), 90f)) / 90f;
		this.SetFloat("ProfileDegree", this.profileCurve.Evaluate(profileDegree));
		// The explicit zero check matters because Mathf.Sign(0) returns 1.
		float horizontalLean = (this._currentRotationDir == 0f) ? 0f : Mathf.Sign(this._currentRotationDir);
		float verticalLean = horizontalLean;
		// Horizontal lean mirrors for non-positive headings and vertical lean for headings at or
		// past ±90°.
		if (headingAngle <= 0f)
		{
			horizontalLean *= -1f;
		}
		if (this._horizontalLean != horizontalLean)
		{
			this._horizontalLean = Mathf.Lerp(this._horizontalLean, horizontalLean, this.leanAcceleration / Mathf.Abs(this._horizontalLean - horizontalLean) * Time.deltaTime);
		}
		if (Mathf.Abs(headingAngle) >= 90f)
		{
			verticalLean *= -1f;
		}
		if (this._verticalLean != verticalLean)
		{
			this._verticalLean = Mathf.Lerp(this._verticalLean, verticalLean, this.leanAcceleration / Mathf.Abs(this._verticalLean - verticalLean) * Time.deltaTime);
		}
		this.SetFloat("HorizontalLeanDegree", this._horizontalLean);
		this.SetFloat("VerticalLeanDegree", this._verticalLean);
		this.SetFloat("LeanDegree", this.UpdateLeanDegreeAverage(this.rotationSpeedCurve.Evaluate(Mathf.Abs(this._currentRotationDir))));
	}

	/// <summary>
	/// A moving average over the last _maxLeanDegreeFrames values, with a running total. The queue
	/// grows to at most 10, since the 11th enqueue dequeues the oldest. For inputs 0.3, 0.6 and 0.9
	/// the result is 1.8/3 = 0.6.
	/// </summary>
	private float UpdateLeanDegreeAverage(float currentLeanDegree)
	{
		this._leanDegreeAverageTotal += currentLeanDegree;
		this._leanDegreeAverages.Enqueue(currentLeanDegree);
		if (this._leanDegreeAverages.Count > this._maxLeanDegreeFrames)
		{
			this._leanDegreeAverageTotal -= this._leanDegreeAverages.Dequeue();
		}
		return this._leanDegreeAverageTotal / (float)this._leanDegreeAverages.Count;
	}

	private void SetStrafeState(float headingAngle)
	{
		ShipEngineModule engineModule = this._bodyModule.entity.mobility as ShipEngineModule;
		// Mathf.Sign returns 1 for zero, so an idle strafe throttle still targets +1 before the
		// heading flips.
		float horizontalStrafeDirection = Mathf.Sign(engineModule.strafeThrottle);
		float verticalStrafeDirection = horizontalStrafeDirection;
		if (headingAngle <= 0f)
		{
			horizontalStrafeDirection *= -1f;
		}
		if (this._horizontalStrafeDirection != horizontalStrafeDirection)
		{
			this._horizontalStrafeDirection = Mathf.Lerp(this._horizontalStrafeDirection, horizontalStrafeDirection, this.thrustPoseAcceleration / Mathf.Abs(this._horizontalStrafeDirection - horizontalStrafeDirection) * Time.deltaTime);
		}
		if (Mathf.Abs(headingAngle) >= 90f)
		{
			verticalStrafeDirection *= -1f;
		}
		if (this._verticalStrafeDirection != verticalStrafeDirection)
		{
			this._verticalStrafeDirection = Mathf.Lerp(this._verticalStrafeDirection, verticalStrafeDirection, this.thrustPoseAcceleration / Mathf.Abs(this._verticalStrafeDirection - verticalStrafeDirection) * Time.deltaTime);
		}
		this.SetFloat("HorizontalStrafeDir", this._horizontalStrafeDirection);
		// The vertical value is sent negated.
		this.SetFloat("VerticalStrafeDir", -this._verticalStrafeDirection);
	}

	public void EnableAttack(int swingNum)
	{
		if (this._currentAttackObj != null)
		{
			float angleOfForward = this._bodyModule.angleOfForward;
			bool mirrored = false;
			// The mirrored colliders are used when angleOfForward is in [45, 180] or below −135.
			// For example, 90 and −150 are mirrored, while 0 and −100 use the normal set.
			if (angleOfForward >= 45f || angleOfForward < -135f)
			{
				mirrored = true;
			}
			this._currentAttackObj._attackActions[swingNum].ToggleAttackSetActive(mirrored, true);
		}
	}

	public void DisableAttack(int swingNum)
	{
		if (this._currentAttackObj != null)
		{
			// The mirrored flag is ignored when disabling; the set chosen at enable time is
			// switched off.
			this._currentAttackObj._attackActions[swingNum].ToggleAttackSetActive(false, false);
		}
	}

	/// <summary>
	/// It switches off and clears the punched lists of every swing, drops the current attack,
	/// clears the animator trigger and unlocks the module, in that order. It does nothing when no
	/// attack is current.
	/// </summary>
	private void ResetAttack()
	{
		if (this._currentAttackObj != null)
		{
			foreach (BazookaSentinelAnimationSequencer.AttackObject.AttackAction attackAction in this._currentAttackObj._attackActions)
			{
				attackAction.ToggleAttackSetActive(false, false);
				attackAction.ResetAttack();
			}
			this._currentAttackObj = null;
			this._attacking = false;
			this.SetTrigger("MeleeAttack", false);
			this._bodyModule.RemoveModuleState(ModuleStates.Locked);
		}
	}

	public override void AnimationEventPassthrough(string eventKey)
	{
		// The base handler runs before this class reacts to the key.
		base.AnimationEventPassthrough(eventKey);
		if (eventKey == "meleeAttackReady")
		{
			// "meleeAttackReady" with no current attack is ignored.
			if (this._currentAttackObj != null)
			{
				this._attacking = true;
				this.EnableAttack(0);
				return;
			}
		}
		else if (eventKey == "meleeAttackComplete")
		{
			this.DisableAttack(0);
			return;
		}
		else if (eventKey == "attackComplete")
		{
			this.ResetAttack();
		}
	}

	public override void SetTextureSetState(string setName, string stateName)
	{
		base.SetTextureSetState(setName, stateName);
		// Body material state changes are copied onto the BazookaMaterial set as well.
		if (setName == "BodyMaterial")
		{
			base.SetTextureSetState("BazookaMaterial", stateName);
		}
	}

	/// <summary>
	/// Lets the update manager reach this component.
	/// </summary>
	public MonoBehaviour receiver
	{
		get
		{
			return this;
		}
	}

	public AnimationCurve rotationSpeedCurve;

	public AnimationCurve profileCurve;

	/// <summary>
	/// Rates are in units per second and feed the constant-speed easing above.
	/// </summary>
	public float rotationAcceleration = 3f;

	public float rotationDeceleration = 1f;

	public float leanAcceleration = 3f;

	public float thrustPoseAcceleration = 3f;

	public float shieldPoseAcceleration = 3f;

	private float _currentRotationDir;

	/// <summary>
	/// It backs UpdateLeanDegreeAverage together with _leanDegreeAverageTotal.
	/// </summary>
	private Queue<float> _leanDegreeAverages = new Queue<float>();

	private int _maxLeanDegreeFrames = 10;

	private float _medialThrottleDirection;

	private float _throttleType;

	private float _throttleIntensity;

	private float _leanDegreeAverageTotal;

	private float _horizontalLean;

	private float _verticalLean;

	private float _horizontalStrafeDirection;

	private float _verticalStrafeDirection;

	public List<BazookaSentinelAnimationSequencer.AttackObject> _attacks = new List<BazookaSentinelAnimationSequencer.AttackObject>();

	/// <summary>
	/// It is keyed by (int)AttackTypes and filled once in Start.
	/// </summary>
	private Dictionary<int, BazookaSentinelAnimationSequencer.AttackObject> _attackObjs = new Dictionary<int, BazookaSentinelAnimationSequencer.AttackObject>();

	private bool _stunned;

	/// <summary>
	/// It is non-null from MeleeAttack until ResetAttack, and it gates enabling and disabling the
	/// colliders.
	/// </summary>
	private BazookaSentinelAnimationSequencer.AttackObject _currentAttackObj;

	/// <summary>
	/// This is the rotation angle at which the rotation pose reaches full strength; below it the
	/// pose scales linearly.
	/// </summary>
	public float minRotationAngle;

	/// <summary>
	/// It is set when the swing becomes ready, and it lets "Countered" act only during a swing.
	/// </summary>
	private bool _attacking;

	public enum AttackTypes
	{
		meleeAttack
	}

	[Serializable]
	public class AttackObject
	{
		[Serializable]
		public class AttackAction
		{
			[Serializable]
			public class AttackColliderSet
			{
				public GameObject _attackObject;

				[HideInInspector]
				public List<GameObject> _attackColliders = new List<GameObject>();
			}
            
			/// <summary>
			/// A set is chosen only when enabling; disabling reuses the remembered set, so the two
			/// must be paired.
			/// </summary>
			public void ToggleAttackSetActive(bool mirrored, bool enabled)
			{
				if (enabled)
				{
					this._activeColliderSet = (mirrored ? this._mirrorAttackObject : this._normalAttackObject);
				}
				this.ToggleAttackColliders(enabled);
			}

			private void ToggleAttackColliders(bool enabled)
			{
				if (this._activeColliderSet != null)
				{
					foreach (GameObject attackCollider in this._activeColliderSet._attackColliders)
					{
						attackCollider.SetActive(enabled);
					}
				}
			}

			/// <summary>
			/// It clears each collider's punched list so the next swing can hit the same targets
			/// again, then forgets the active set.
			/// </summary>
			public void ResetAttack()
			{
				if (this._activeColliderSet != null)
				{
					foreach (GameObject attackCollider in this._activeColliderSet._attackColliders)
					{
						attackCollider.GetComponent<PunchPlaneProperties>().ResetPunchedList();
					}
					this._activeColliderSet = null;
				}
			}

			public BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet _normalAttackObject;

			public BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet _mirrorAttackObject;

			private BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet _activeColliderSet;
		}

		public BazookaSentinelAnimationSequencer.AttackTypes _attackType;

		public List<BazookaSentinelAnimationSequencer.AttackObject.AttackAction> _attackActions = new List<BazookaSentinelAnimationSequencer.AttackObject.AttackAction>();
	}
}
