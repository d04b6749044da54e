/*
 * Tracks other entities that enter this ship's sensor trigger fields and keeps two tables keyed by
 * the instance ID of each entity's root object: one for everything in range and one for the subset
 * in line of sight. Trigger events come through the root handler that ResetModule registers. Each
 * new entry gets a SightReference and starts one coroutine that re-casts rays at a fixed interval
 * while anything is in range. Each cast adds or removes "heat", scaled by distance through
 * heatGainCurve, and AddHeat calls the protected virtual hooks that subclasses override as
 * thresholds are crossed. Hits, sounds and rope tugs add event references with a direct heat
 * amount, and these expire on a timer. Separately, the primary sensor cone is turned toward a
 * target heading each frame, and an optional search light is attached to it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYE.LOD;
using CustomExtensions;
using UnityEngine;

public abstract class SensorsModule : Module, ISensorsModule, IEntityTriggerCollisionListener, IShipSensors
{
	/// <summary>
	/// Key passed to LogSettings.Log and LogSettings.LogError, so every debug message in this class
	/// is switched on or off together.
	/// </summary>
	private static string typename = typeof(SensorsModule).Name;
	public static ISensorsModule dummyModule = new DummySensorsModule();

	/// <summary>
	/// Selects the cast DoLineOfSightCast uses; SphereCast uses sphereCastRadius, so thin gaps that
	/// let a ray through can still block it.
	/// </summary>
	public enum RaycastType
	{
		Raycast,
		SphereCast
	}

	public GameObject searchLightPrefab;
	public float searchLightScale = 1.0f;
	public bool _alwaysSeePlayer;
	/// <summary>
	/// Seconds between sweeps in RunLoSChecks and also the time step for each heat change, so
	/// changing it changes both how often heat moves and how far it moves per check.
	/// </summary>
	public float timeBetweenLoSChecks = 0.25f;
	/// <summary>
	/// Per-check gain is timeBetweenLoSChecks × rate × curve multiplier; with defaults and
	/// multiplier 1, a low-urgency target gains 0.25 per check, and an unseen one loses 0.25 × 0.5
	/// = 0.125.
	/// </summary>
	public float heatGainRateLow = 1.0f;
	public float heatGainRateMedium = 1.5f;
	public float heatGainRateHigh = 2.0f;
	public float heatLossRate = 0.5f;
	/// <summary>
	/// AddHeat compares heat with these using strict greater-than, from identified down to
	/// curiosity; heat is clamped to 0..1, so a threshold of 1 or more can never fire.
	/// </summary>
	public float curiosityHeatThreshold = 0.2f;
	public float awareHeatThreshold = 0.3f;
	public float identifiedHeatThreshold = 0.9f;
	/// <summary>
	/// When set, ToggleSensorsManager(false) returns without doing anything.
	/// </summary>
	public bool sensorsAlwaysEnabled;
	/// <summary>
	/// RunLoSChecks yields a frame only once the count exceeds this value, so the default of 2
	/// allows three casts per frame.
	/// </summary>
	public int _maxRaycastsPerFrame = 2;
	/// <summary>
	/// Delay used both before a trigger exit takes effect and between expiry checks for event
	/// references.
	/// </summary>
	public float eventReferenceTimeout = 1.0f;
	public RaycastType castType = RaycastType.Raycast;

	private ShipAIBase _shipAIBase;
	/// <summary>
	/// Stays -1 until ResetModule reads the entity's faction; OnEntityTriggerEnter ignores objects
	/// whose faction matches it.
	/// </summary>
	private int _faction = -1;
	/// <summary>
	/// Mirrors the component's enabled flag; ToggleSensorsManager only acts when the requested
	/// state differs from it.
	/// </summary>
	private bool activeState = true;
	/// <summary>
	/// Keys come from GetObjReference(...).GetInstanceID(), so colliders on child parts of one ship
	/// share one entry; inLOSList holds the same SightReference objects, not copies.
	/// </summary>
	protected Dictionary<int, SightReference> inRangeList = new Dictionary<int, SightReference>();
	protected Dictionary<int, SightReference> inLOSList = new Dictionary<int, SightReference>();
	/// <summary>
	/// Shared by every cast: DoLineOfSightCast overwrites hitInfo, and callers read it immediately
	/// afterwards, so it only describes the most recent cast.
	/// </summary>
	protected Ray rayObject = new Ray();
	protected RaycastHit hitInfo = new RaycastHit();
	protected Vector3 raycastOriginOffset = new Vector3(0, .5f, 0);
	protected float sphereCastRadius = 0.2f;
	public float raycastDistance = 100.0f;
	/// <summary>
	/// Evaluated in CalculateHeat at distance divided by view distance, so its input is roughly 0
	/// at the ship and 1 at the edge of the cone.
	/// </summary>
	public AnimationCurve heatGainCurve;

	private GameObject _searchLight;
	private Transform _forwardCone;
	private Vector3 _forwardConeRotation;
	/// <summary>
	/// Colliders that ToggleSensorsManager(false) switched off, kept so that only those are
	/// switched back on; the list is emptied after re-enabling.
	/// </summary>
	private List<Collider> _sensorColliders = new List<Collider>();
	/// <summary>
	/// Headings live in the world XZ plane; Update moves the current heading toward the target one.
	/// </summary>
	private Vector3 _currentSensorsHeading;
	private Vector3 _targetSensorsHeading;
	/// <summary>
	/// Angle in degrees between the primary sensor socket and the body's forward, computed in
	/// ResetModule and added back in SetSensorsHeading.
	/// </summary>
	private float _primarySensorDefaultRotation;
	/// <summary>
	/// Read only by CreateSightReference, so an assignment affects only references created after
	/// it.
	/// </summary>
	private GameObject assignedObject;
	private UrgencyEnum assignedUrgency;
	/// <summary>
	/// Guards against starting a second RunLoSChecks coroutine; the coroutine clears it when the
	/// in-range table empties.
	/// </summary>
	private bool runningLoSChecks;
	/// <summary>
	/// When false, CheckLineOfSight treats every in-range reference as visible without casting,
	/// CalculateHeat ignores distance, and trigger exits are ignored.
	/// </summary>
	private bool _needsLoS = true;
	/// <summary>
	/// Supplied by subclasses; these are the layers the line-of-sight casts can hit.
	/// </summary>
	protected abstract int layerMask { get; set; }
	protected AlertnessStateEffects _alertnessStateEffects;


	public virtual Dictionary<int, SightReference> InRangeList { get {return inRangeList; } }

	/// <summary>
	/// True when anything is in line of sight, or when any in-range reference has reached at least
	/// CuriosityTriggered; this relies on the VisibilityStates values being ordered.
	/// </summary>
	public virtual bool HaveObjectsOfInterest
	{
		get
		{
			// See if anyone is in line of sight
			if(inLOSList.Count > 0)
			{
				return true;
			}
			// See if anyone is in range and alerted
			foreach (KeyValuePair<int, SightReference> kvp in inRangeList)
			{
				SightReference sightRef = kvp.Value;
				if(sightRef.visibilityState >= VisibilityStates.CuriosityTriggered)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Subscribes to the VisionCones performance toggle; OnDestroy unsubscribes unless the
	/// application is quitting.
	/// </summary>
	protected virtual void Awake()
	{
		_alertnessStateEffects = GetComponent<AlertnessStateEffects>();

		PerformanceSettingsManager.SubscribeToToggleEvent(PerformanceSettingsManager.PerformanceToggles.VisionCones, HandlePerformanceToggleChange);
	}

	public void HandlePerformanceToggleChange(PerformanceSettingsManager.PerformanceToggles toggleType, bool toggleActive)
	{
		if (toggleType == PerformanceSettingsManager.PerformanceToggles.VisionCones && _searchLight)
			_searchLight.SetActive(toggleActive);
	}

	public override void Initialize()
	{
		base.Initialize();
		ResetModule();
	}

	/// <summary>
	/// When _alwaysSeePlayer is set, the ShipAIBase is fetched lazily from the brain, and while the
	/// AI has a squad and a target status other than Unavailable, the player is pushed as
	/// locomotion target with status Unavailable.
	/// </summary>
	public void LateUpdate()
	{
		if (_alwaysSeePlayer)
		{
			if (_shipAIBase == null)
			{
				_shipAIBase = (this.entity.brain as AIBrain).GetComponent<ShipAIBase>();
			}

			if (_shipAIBase != null && _shipAIBase.Squad != null && _shipAIBase.TargetStatus != ShipAIBase.TargetStatusEnum.Unavailable)
			{
				Entity player = LevelDirector.Instance.GetPlayer();
				_shipAIBase.SetTarget(player.gameObject, TargetInfo.TargetEnum.LocomotionTarget, ShipAIBase.TargetStatusEnum.Unavailable);
			}
		}
	}

	public override void Attach()
	{
		base.Attach();
		ResetModule();
	}

	/// <summary>
	/// Clears rootHandler on each SensorField so trigger events stop reaching this module, then
	/// returns the cone's SearchLight to the pool; skipped in edit mode.
	/// </summary>
	public override void Detach()
	{
		base.Detach();
		if (!Application.isPlaying) return;

		List<Socket> sensorSockets = entity.body.GetSockets(Socket.InputType.SensorField);
		foreach (var socket in sensorSockets)
		{
			SensorField _field = socket.GetComponent<SensorField>();
			_field.rootHandler = null;
		}

		if (searchLightPrefab != null)
		{
			gameObject.DestroyPooled(_forwardCone.gameObject.GetComponentInChildren<SearchLight>().gameObject);
		}

		_forwardCone = null;
	}

	public void BodyModuleUpdated()
	{
		ResetModule();
	}

	/// <summary>
	/// Runs on Initialize, Attach and body updates. It registers as trigger listener, wires every
	/// SensorField to the root handler, caches the first PrimarySensorField socket as the cone,
	/// computes its default rotation, spawns the search light and resets the headings.
	/// </summary>
	private void ResetModule()
	{
		if (!Application.isPlaying) return;

		var rootHandler = GetComponent<TriggerCollisionRootHandler>();
		if (rootHandler)
		{
			rootHandler.RegisterEntityTriggerCollisionListener(this);

			List<Socket> sensorSockets = entity.body.GetSockets(Socket.InputType.SensorField);
			foreach (Socket socket in sensorSockets)
			{
				SensorField _field = socket.GetComponent<SensorField>();
				_field.rootHandler = rootHandler;

				if (entity is ProfileEntity)
				{
					// For ProfileEntity the sensor tier follows the selected sub-entity index.
					_field.SetSensorTier((entity as ProfileEntity).selectedSubEntityIndex);
				}
			}

			_forwardCone = entity.body.GetSockets(Socket.InputType.PrimarySensorField)[0].transform;
			// Example: cone pointing along +X gives theta 0; with angleOfForward 90, DeltaAngle
			// gives -90, dTheta is -π/2, offset is (0,0,-1), and the default rotation comes out as
			// -90°.
			float theta = (Mathf.Atan2(_forwardCone.forward.z, _forwardCone.forward.x) * Mathf.Rad2Deg);
			float dTheta = Mathf.DeltaAngle(entity.body.angleOfForward, theta) * Mathf.Deg2Rad; //90 is actually zero_rad
			Vector3 offset = new Vector3(Mathf.Cos(dTheta), 0, Mathf.Sin(dTheta));
			_primarySensorDefaultRotation = Mathf.Atan2(offset.z, offset.x) * Mathf.Rad2Deg;
			if (searchLightPrefab)
			{
				var arcTriggerCollider = _forwardCone.GetComponent<ArcTriggerCollider>();
				// -1 is passed as the arc angle when the cone has no ArcTriggerCollider.
				float arcAngle = arcTriggerCollider ? arcTriggerCollider.arcRegion.angle : -1.0f;
				_searchLight = Instantiate(searchLightPrefab, _forwardCone.position, entity.body.transform.rotation) as GameObject;
				// Parented to the cone so it turns with every SetSensorsHeading call.
				_searchLight.transform.parent = _forwardCone;
				_searchLight.GetComponent<SearchLight>().SetSearchLightScale(searchLightScale, arcAngle);
			}

			_currentSensorsHeading = Vector3.forward;
			_targetSensorsHeading = Vector3.forward;

			if (_alertnessStateEffects)
				_alertnessStateEffects.ModuleReset();
		}

		// Read outside the root handler block, so the faction is refreshed even when no handler is
		// found.
		_faction = CYGameInterface.GetObjectFaction(entity.transform);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (_quit) return;
		PerformanceSettingsManager.UnsubscribeFromToggleEvent(
			PerformanceSettingsManager.PerformanceToggles.VisionCones, HandlePerformanceToggleChange);
	}

	/// <summary>
	/// Leaving the Background state on an AI brain re-sends the current action and target status,
	/// so the alertness effects catch up before the base class removes the state.
	/// </summary>
	public override void RemoveModuleState(ModuleStates state)
	{
		if (state == ModuleStates.Background && entity.brain is AIBrain)
		{
			ShipAIBase shipAIBase = (entity.brain as AIBrain).shipAiBase;
			AIChangeState(shipAIBase.CurrentAction, shipAIBase.TargetStatus);
		}
		base.RemoveModuleState(state);
	}

	protected void Update()
	{
		RotateSensorsTowardHeading();
	}

	protected void SetVisionConeActive(bool active)
	{
		if (_searchLight)
			_searchLight.SetActive(active);
	}

	/// <summary>
	/// A zero vector is ignored. With snap, the cone is placed at once and the current heading is
	/// updated; otherwise only the target is stored, and RotateSensorsTowardHeading turns toward it
	/// each frame.
	/// </summary>
	public virtual void SetSensorsHeading(Vector3 heading, bool snapToHeading = true)
	{
		if (heading.sqrMagnitude == 0) return;

		if (snapToHeading)
		{
			float entityTheta = entity.body.angleOfForward;
			// Example: angleOfForward 90, heading (0,0,1) gives thetaStar 0; with default rotation
			// -90, rotateTheta is 0, so the cone faces +X, matching the layout used in
			// ResetModule.
			float thetaStar = Mathf.DeltaAngle(90, (Mathf.Atan2(heading.z, heading.x) * Mathf.Rad2Deg));
			float rotateTheta = (entityTheta + thetaStar + _primarySensorDefaultRotation) * Mathf.Deg2Rad;

			Vector3 offset = new Vector3(Mathf.Cos(rotateTheta), 0, Mathf.Sin(rotateTheta));
			_forwardCone.up = Vector3.up;
			_forwardCone.forward = offset;
			_currentSensorsHeading = heading;
		}
		else
		{
			_targetSensorsHeading = heading;
		}

	}

	/// <summary>
	/// Moves the current heading one frame's step toward the target and applies it through
	/// SetSensorsHeading with snap.
	/// </summary>
	private void RotateSensorsTowardHeading()
	{
		// A target within 0.01° of the body's forward is replaced by the live forward, so the cone
		// keeps following the body as it turns.
		if (Vector3.Angle(_targetSensorsHeading, entity.body.forward) < 0.01f)
		{
			_targetSensorsHeading = entity.body.forward;
		}
		//XZ plane
		float thetaCurrent = Mathf.Atan2(_currentSensorsHeading.z, _currentSensorsHeading.x) * Mathf.Rad2Deg;
		float thetaTarget = Mathf.Atan2(_targetSensorsHeading.z, _targetSensorsHeading.x) * Mathf.Rad2Deg;
		float delTheta = Mathf.DeltaAngle(thetaCurrent, thetaTarget);

		// Within 90° the speed scales down linearly; example: 45° left gives slowAmount 0.5.
		float slowAmount = 1.0f;
		float slowRadius = 90.0f;
		if (Mathf.Abs(delTheta) < slowRadius)
		{
			slowAmount = Mathf.Abs(delTheta) / slowRadius;
		}
		float mag = _targetSensorsHeading.magnitude;
		// The speed is the target's squared length × 57.3°/s; for a unit target, 45° left and
		// deltaTime 0.02, this gives 57.3 × 0.02 × 0.5 ≈ 0.57° this frame.
		float rotateAmount = mag * _targetSensorsHeading.magnitude * Mathf.Rad2Deg * Time.deltaTime * slowAmount;

		float rotateTheta;
		// Lands exactly on the target instead of overshooting it when the step is larger than the
		// remaining angle.
		if (rotateAmount > Mathf.Abs(delTheta))
		{
			rotateTheta = (thetaCurrent + delTheta) * Mathf.Deg2Rad;
		}
		else
		{
			rotateTheta = (thetaCurrent + rotateAmount * Mathf.Sign(delTheta)) * Mathf.Deg2Rad;
		}
		SetSensorsHeading(new Vector3(Mathf.Cos(rotateTheta), 0, Mathf.Sin(rotateTheta)), true);
	}

	public virtual void AIChangeState(string newState, string newTargetStatus)
	{
		if (_alertnessStateEffects)
			_alertnessStateEffects.AIChangeState(newState, newTargetStatus);
	}

	public virtual void AIChangeState(ShipAIBase.ActionEnum newState, ShipAIBase.TargetStatusEnum newTargetStatus)
	{
		if (_alertnessStateEffects)
			_alertnessStateEffects.AIChangeState(newState, newTargetStatus);
	}

	public virtual void AssignObject(GameObject obj, UrgencyEnum urgency)
	{
		assignedObject = obj;
		assignedUrgency = urgency;
	}

	/// <summary>
	/// Disabling clears both tables without calling any exit hooks and switches off the enabled
	/// colliders under SensorField sockets. RunLoSChecks then ends at its next loop test because
	/// the table is empty. Enabling switches those same colliders back on.
	/// </summary>
	public virtual void ToggleSensorsManager(bool state)
	{
		if (!state && sensorsAlwaysEnabled)
		{
			return;
		}

		if (activeState != state)
		{
			activeState = state;
			// Also stops Update and LateUpdate while the sensors are off.
			enabled = activeState;

			if (activeState)
			{
				foreach (Collider col in _sensorColliders)
				{
					col.enabled = true;
				}
				_sensorColliders.Clear();
			}

			if (!activeState)
			{
				if (inRangeList.Count > 0)
				{
					inRangeList.Clear();
				}
				if (inLOSList.Count > 0)
				{
					inLOSList.Clear();
				}

				List<Socket> sensorSockets = entity.body.GetSockets(Socket.InputType.SensorField);
				foreach (Socket socket in sensorSockets)
				{
					foreach (Collider col in socket.GetComponentsInChildren<Collider>())
					{
						if (col.enabled)
						{
							_sensorColliders.Add(col);
							col.enabled = false;
						}
					}
				}
			}
		}
	}


	public virtual void ToggleSensorCone(bool state)
	{
		// Looks up the SearchLight under the first primary sensor socket on every call; nothing
		// happens when none is found.
		SearchLight searchLight = entity.body.GetSockets(Socket.InputType.PrimarySensorField)[0].GetComponentInChildren<SearchLight>();
		if (searchLight)
		{
			if (state)
				searchLight.EnableSearchLight();
			else
				searchLight.DisableSearchLight();
		}
	}

	/// <summary>
	/// Empties both tables without calling LeftSensorsBehavior or any other hook.
	/// </summary>
	public virtual void ClearSensors()
	{
		if (inRangeList.Count > 0)
		{
			inRangeList.Clear();
		}
		if (inLOSList.Count > 0)
		{
			inLOSList.Clear();
		}
	}

	/// <summary>
	/// _needsLoS applies to the whole module, not only to this entity; with false, later trigger
	/// exits are ignored, so the entity stays tracked.
	/// </summary>
	public virtual void SetTarget(Entity entity, bool needsLoS)
	{
		_needsLoS = needsLoS;
		OnEntityTriggerEnter(entity);
	}

	//SENSORS
	public void OnEntityTriggerEnter(Entity otherObj)
	{
		// Ignores the same faction and objects without the validTarget tag. A known object has its
		// refCount raised and is checked again at once; a new one gets a reference, an immediate
		// check, and the sweep coroutine if it is not already running.
		if (LogSettings.Log(typename))
			Debug.Log("OnTriggerEnter: " + otherObj.name);

		GameObject objReference = GetObjReference(otherObj);

		int instanceID = objReference.GetInstanceID();

		// Don't act upon detected objects of the same faction
		if (CYGameInterface.GetObjectFaction(objReference) == _faction) return;

		if (!CYTagsManager.CheckTag(objReference, "validTarget")) return;

		if (inRangeList.ContainsKey(instanceID))
		{
			// refCount counts repeated enters for the same root object; OnEntityTriggerExit
			// decrements it, and removal is only scheduled once it drops below 1.
			inRangeList[instanceID].refCount++;
			// Reference is still in range
			CheckLineOfSight(instanceID, inRangeList[instanceID]);
		}
		else
		{
			// Create New Reference to Entity

			SightReference sightRef = CreateSightReference(objReference, ReferenceTypeEnum.PhysicalObject);
			if (sightRef != null)
			{
				inRangeList.Add(instanceID, sightRef);

				CheckLineOfSight(instanceID, inRangeList[instanceID]);

				if (!runningLoSChecks) {
					StartCoroutine(RunLoSChecks());
				}
			}
			else
			{
				return;
			}
		}

		if (inRangeList.ContainsKey(instanceID))
		{
			if (LogSettings.Log(typename))
				Debug.Log("TriggerEnter " + otherObj.name + ": " + instanceID + " refCount: " + inRangeList[instanceID].refCount);
			TriggerEnterBehavior(inRangeList[instanceID]);
		}
	}

	public void OnEntityTriggerExit(Entity otherObj)
	{
		// Unity's overloaded bool is false once this component is destroyed, so late callbacks
		// return here.
		if (!this) return;
		if (!entity.isAlive || !otherObj)
			return;

		if (!_needsLoS) return;

		if (LogSettings.Log(typename))
			Debug.Log("OnExit: " + otherObj.name);

		GameObject objReference = GetObjReference(otherObj);

		int instanceID = objReference.GetInstanceID();
		if (inRangeList.ContainsKey(instanceID))
		{
			inRangeList[instanceID].refCount--;
			if (inRangeList[instanceID].refCount < 1)
			{
				SensorsExit(objReference, instanceID);
			}
		}
	}

	private void SensorsExit(Collider otherObj)
	{
		GameObject objReference = GetObjReference(otherObj);
		int instanceID = objReference.GetInstanceID();

		StartCoroutine(DelayedSensorsExit(objReference, instanceID));
	}

	private void SensorsExit(GameObject objRef, int instanceID)
	{
		StartCoroutine(DelayedSensorsExit(objRef, instanceID));
	}

	/// <summary>
	/// Waits eventReferenceTimeout, then removes the entry only if its refCount is still below 1;
	/// an enter during the wait raises refCount and keeps it. A line-of-sight entry is dropped
	/// first, with its hook called before LeftSensorsBehavior.
	/// </summary>
	private IEnumerator DelayedSensorsExit(GameObject objRef, int instanceID)
	{
		PrepareLoSChecks();
		// The && order matters: hitInfo is only read when the cast actually hit something.
		bool HasLoS = DoLineOfSightCast(objRef) && GetObjReference(hitInfo.collider).GetInstanceID() == instanceID;
		EndLoSChecks();

		if(HasLoS)
		{
			yield return new WaitForSeconds(eventReferenceTimeout);
		}
		else
		{
			yield return new WaitForSeconds(eventReferenceTimeout);
		}

		if (LogSettings.Log(typename))
			Debug.Log("ExitSensorsRange: " + gameObject.name + " INSTANCE_ID: " + instanceID);

		// double check to see if still not within sensors range
		if (inRangeList.ContainsKey(instanceID) && inRangeList[instanceID].refCount < 1)
		{
			if (inLOSList.ContainsKey(instanceID))
			{
				inLOSList.Remove(instanceID);
				LeftLineOfSightBehavior(inRangeList[instanceID]);
				if (LogSettings.Log(typename))
					Debug.Log("SENSORS GOT LostLOS: " + gameObject.name + " INSTANCE_ID: " + instanceID);
			}
			LeftSensorsBehavior(inRangeList[instanceID]);
			inRangeList.Remove(instanceID);
			if (LogSettings.Log(typename))
				Debug.Log("SENSORS GOT LostSense: " + gameObject.name + " INSTANCE_ID: " + instanceID);
		}
	}

	private SightReference CreateSightReference(GameObject objRef, ReferenceTypeEnum refType)
	{
		// Only the currently assigned object gets the medium or high rate; every other object, and
		// the assigned one at Low urgency, gets heatGainRateLow.
		float heatGainRate = heatGainRateLow;

		if (objRef == assignedObject)
		{
			switch (assignedUrgency)
			{
				case UrgencyEnum.Low:
					break;
				case UrgencyEnum.Medium:
					heatGainRate = heatGainRateMedium;
					break;
				case UrgencyEnum.High:
					heatGainRate = heatGainRateHigh;
					break;
			}
		}
		return new SightReference(refType, objRef, heatGainRate);
	}

	protected virtual GameObject GetObjReference(Collider otherObj)
	{
		return GetObjReference(otherObj.gameObject);
	}

	/// <summary>
	/// Walks up to the root parent, so a hit on any child collider resolves to the same object and
	/// instance ID as its ship.
	/// </summary>
	protected virtual GameObject GetObjReference(GameObject otherObj)
	{
		otherObj = otherObj.transform.GetRootParent(false, true).gameObject;
		return otherObj;
	}

	/// <summary>
	/// The Entity overload uses the entity's own object without walking to the root, unlike the
	/// Collider and GameObject overloads.
	/// </summary>
	protected virtual GameObject GetObjReference(Entity otherObj)
	{
		return otherObj.gameObject;
	}

	/// <summary>
	/// Empty hooks for subclasses; the base class calls them on enter, expiry, line-of-sight
	/// changes, leaving and each heat threshold.
	/// </summary>
	protected virtual void TriggerEnterBehavior(SightReference otherObj) { }

	protected virtual void TriggerExitBehavior(SightReference otherObj) { }

	protected virtual void EnteredLineOfSightBehavior(SightReference otherObj) { }

	protected virtual void LeftLineOfSightBehavior(SightReference otherObj) { }

	protected virtual void LeftSensorsBehavior(SightReference otherObj) { }

	protected virtual void VisibleTriggeredBehavior(SightReference otherObj) { }

	protected virtual void CuriosityTriggeredBehavior(SightReference otherObj) { }

	protected virtual void AwareTriggeredBehavior(SightReference otherObj) { }


	/// <summary>
	/// The origin is the body position flattened to y = 0, and the direction points at the target's
	/// real position. A hit on any other object counts as blocked, because callers compare the
	/// hit's root ID with the target's.
	/// </summary>
	protected virtual bool DoLineOfSightCast(GameObject otherObj)
	{
		// set object origin
		rayObject.origin = new Vector3(entity.body.position.x, 0, entity.body.position.z);
		rayObject.direction = (otherObj.transform.position) - rayObject.origin;

		switch (castType)
		{
			case RaycastType.Raycast:
				return Physics.Raycast(rayObject, out hitInfo, raycastDistance, layerMask);
			case RaycastType.SphereCast:
				return Physics.SphereCast(rayObject, sphereCastRadius, out hitInfo, raycastDistance, layerMask);
			default:
				if (LogSettings.LogError(typename))
					Debug.LogError("Invalid Ray Cast Type");
				return false;
		}
	}

	protected virtual void ValidateInRangeList()
	{
		// Rebuilds the table, dropping object-backed references whose object is destroyed,
		// inactive or lacks a Rigidbody; no hooks are called for the dropped ones. The dictionary
		// instance is replaced, so a table obtained earlier through the getters stops reflecting
		// changes.
		inRangeList = inRangeList.Where(t =>
		 {
			 if (ReferenceTypeRequiresObject(t.Value.refType))
			 {
				 if (t.Value.gameObject == null || !t.Value.gameObject.activeSelf || t.Value.gameObject.GetComponent<Rigidbody>() == null)
				 {
					return false;
				 }
			 }

			 return true;
		 }
		).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	/// <summary>
	/// The base class reports full visibility for every target.
	/// </summary>
	public virtual float GetTargetVisibility(GameObject target)
	{
		return 1.0f;
	}

	protected bool ReferenceTypeRequiresObject(ReferenceTypeEnum refType)
	{
		// Only these two types are tied to a physical object; all other event references are kept
		// by ValidateInRangeList and skipped by the sweep.
		if (refType == ReferenceTypeEnum.PhysicalObject || refType == ReferenceTypeEnum.WeaponFired)
			return true;
		return false;
	}

	/// <summary>
	/// Loops while anything is in range and works on a snapshot, so hooks that add or remove
	/// entries during a check do not break the enumeration. Example: with the default limit of 2
	/// and seven object references, it casts 3, yields, 3, yields, 1, then waits
	/// timeBetweenLoSChecks.
	/// </summary>
	private IEnumerator RunLoSChecks()
	{
		runningLoSChecks = true;

		while (inRangeList.Count > 0)
		{
			ValidateInRangeList();
			int consecutiveChecks = 0;
			Dictionary<int, SightReference> copyInRangeList = new Dictionary<int, SightReference>(inRangeList);
			PrepareLoSChecks();
			foreach (KeyValuePair<int, SightReference> sightRef in copyInRangeList)
			{
				if (!ReferenceTypeRequiresObject(sightRef.Value.refType))
				{
					continue;
				}
				CheckLineOfSight(sightRef.Key, sightRef.Value);
				consecutiveChecks++;
				if (consecutiveChecks > _maxRaycastsPerFrame)
				{
					consecutiveChecks = 0;
					// End and Prepare bracket every batch, so any setup a subclass does in
					// PrepareLoSChecks is never left open across a yielded frame.
					EndLoSChecks();
					yield return null;
					PrepareLoSChecks();
				}
			}
			EndLoSChecks();
			yield return new WaitForSeconds(timeBetweenLoSChecks);
		}

		runningLoSChecks = false;
	}

	/// <summary>
	/// Subclass hooks around a batch of casts; DelayedSensorsExit brackets its single cast with
	/// them as well.
	/// </summary>
	protected virtual void PrepareLoSChecks()
	{
		// Called before performing LoS Checks
	}

	protected virtual void EndLoSChecks()
	{
		// Called after LoS Checks
	}

	/// <summary>
	/// An entry that is pending removal (refCount below 1) or whose object is gone or inactive is
	/// left untouched, with no heat change. Otherwise visible objects join inLOSList once, get
	/// their position and velocity recorded and gain heat; others leave inLOSList if present and
	/// lose heat.
	/// </summary>
	private void CheckLineOfSight(int instanceID, SightReference sightRef)
	{
		GameObject otherObj = sightRef.gameObject;
		if (otherObj == null || !otherObj.activeSelf || !inRangeList.ContainsKey(instanceID)
		|| inRangeList[instanceID].refCount < 1)
		{
			// We don't actually want to remove dependent entries, they just might not have LOS at the moment
			return;
		}

		if (LogSettings.Log(typename))
			Debug.Log(name + " CHECKING Line of Songa: Checking: " + sightRef.gameObject.name);

		if (!_needsLoS || (DoLineOfSightCast(otherObj) && GetObjReference(hitInfo.collider).GetInstanceID() == instanceID))
		{
			// update LastSeenLocation
			if (!inLOSList.ContainsKey(instanceID))
			{
				sightRef.LOS = true;
				inLOSList.Add(instanceID, sightRef);
				EnteredLineOfSightBehavior(sightRef);
			}
			sightRef.lastSeenLocation = otherObj.transform.position;
			if (otherObj.GetComponent<Rigidbody>())
			{
				sightRef.lastKnownVelocity = otherObj.GetComponent<Rigidbody>().velocity;
			}
			else
			{
				sightRef.lastKnownVelocity = Vector3.zero;
			}
			if (LogSettings.Log(typename))
				((ShipAIBase)this.entity.brain.aiBase).DrawDebugLine(otherObj.transform.position, 1.0f, Color.red);
			if (LogSettings.Log(typename))
				Debug.Log("Big Heat Stuff");
			// The distance is from this transform's XZ position to the target's full position, and
			// it sets the heatGainCurve input.
			CalculateHeat(sightRef, true, (otherObj.transform.position - new Vector3(transform.position.x, 0, transform.position.z)).magnitude);

		}
		else if (inLOSList.ContainsKey(instanceID))
		{
			// check to see if this is the first time we lose sight
			if (LogSettings.Log(typename))
				Debug.Log("Lost Line of Sight: " + instanceID);
			sightRef.LOS = false;
			inLOSList.Remove(instanceID);
			CalculateHeat(sightRef, false);
		}
		else
		{
			CalculateHeat(sightRef, false);
		}

		if (LogSettings.Log(typename))
		{
			DrawDebugInfo(sightRef.curHeat);
		}
	}

	/// <summary>
	/// Returns the new heat. The distance curve is applied only when a positive distance arrives,
	/// which happens only for visible targets while _needsLoS is set. Example: distance 25 over
	/// view 50 evaluates the curve at 0.5; if that gives 0.8 at rate 1.5, the gain is 0.25 × 1.5 ×
	/// 0.8 = 0.3.
	/// </summary>
	private float CalculateHeat(SightReference sightRef, bool visible, float distance = -1.0f)
	{
		if (!_needsLoS)
		{
			distance = -1.0f;
		}

		float heatMultiplier = 1.0f;
		if (LogSettings.Log(typename))
			Debug.Log("HERE" + distance);
		float viewDistance = 0.0f;
		if (distance > 0)
		{
			// The view length comes from a ConeCollider, then an ArcTriggerCollider, then the
			// collider's bounds depth, and only when the cone carries a Collider.
			if (_forwardCone.GetComponent<Collider>())
			{
				ConeCollider coneCollider = _forwardCone.GetComponent<ConeCollider>();
				ArcTriggerCollider arcTriggerCollider = _forwardCone.GetComponent<ArcTriggerCollider>();
				if (coneCollider)
					viewDistance = coneCollider.coneLength;
				else if (arcTriggerCollider)
					viewDistance = arcTriggerCollider.arcRegion.lengthActual;
				else
					viewDistance = _forwardCone.GetComponent<Collider>().bounds.size.z;
			}
			if (LogSettings.Log(typename))
				Debug.Log("VD" + viewDistance + " over d " + distance);
			heatMultiplier = heatGainCurve.Evaluate(distance / viewDistance);
		}
		if (visible)
		{
			if (LogSettings.Log(typename))
				Debug.Log(heatGainRateLow + " "
			   + heatGainRateMedium + " "
			   + heatGainRateHigh + "."
			   + heatMultiplier + "-" + (timeBetweenLoSChecks * sightRef.heatGainRate * heatMultiplier));
		}
		else
		{
			if (LogSettings.Log(typename))
				Debug.Log(timeBetweenLoSChecks * heatLossRate * 3);
		}

		float heatAdded = visible ? (timeBetweenLoSChecks * sightRef.heatGainRate * heatMultiplier) : -(timeBetweenLoSChecks * heatLossRate);
		if (LogSettings.Log(typename)) Debug.Log("heatadded: " + heatAdded + " at pct " + heatMultiplier);
		return AddHeat(sightRef, heatAdded);
	}

	/// <summary>
	/// Clamps heat to 0..1, then only ever raises the state. Its hook is called before the state is
	/// stored, and crossing several thresholds at once calls only the highest hook. Example: heat
	/// 0.1 plus 1.0 clamps to 1 and goes straight to VisibleTriggered.
	/// </summary>
	private float AddHeat(SightReference sightRef, float heatAdded)
	{
		sightRef.curHeat += heatAdded;
		sightRef.curHeat = Mathf.Clamp01(sightRef.curHeat);
		if (LogSettings.Log(typename))
			Debug.Log("" + sightRef.curHeat + " " + identifiedHeatThreshold);
		if (sightRef.curHeat > identifiedHeatThreshold)
		{
			if (sightRef.visibilityState < VisibilityStates.VisibleTriggered)
			{
				VisibleTriggeredBehavior(sightRef);
				sightRef.visibilityState = VisibilityStates.VisibleTriggered;
			}
		}
		else if (sightRef.curHeat > awareHeatThreshold)
		{
			if (sightRef.visibilityState < VisibilityStates.AwareTriggered)
			{
				AwareTriggeredBehavior(sightRef);
				sightRef.visibilityState = VisibilityStates.AwareTriggered;
			}
		}
		else if (sightRef.curHeat > curiosityHeatThreshold)
		{
			if (sightRef.visibilityState < VisibilityStates.CuriosityTriggered)
			{
				CuriosityTriggeredBehavior(sightRef);
				sightRef.visibilityState = VisibilityStates.CuriosityTriggered;
			}
		}
		return sightRef.curHeat;
	}

	/// <summary>
	/// Colours blue to red over heat 0..0.5 and red toward yellow above it, drawn from the last ray
	/// origin to the last hit point for 1.2 × the check interval.
	/// </summary>
	private void DrawDebugInfo(float targetHeat)
	{
		Color c;
		if (targetHeat < 0.5)
		{
			c = Color.Lerp(Color.blue, Color.red, targetHeat / 0.5f);
		}
		else
		{
			c = Color.Lerp(Color.red, Color.yellow, (targetHeat - curiosityHeatThreshold) / 0.5f);
		}
		Debug.DrawLine(rayObject.origin, hitInfo.point, c, timeBetweenLoSChecks * 1.2f, true);
	}

	public virtual void HitByAttack(GameObject attackOwner)
	{
		if (LogSettings.Log(typename))
			Debug.Log("HIT BY ATTACK");

		// Heat 1.0 clamps to the maximum, so a hit passes identifiedHeatThreshold at once with the
		// default thresholds.
		AddEventReference(attackOwner, ReferenceTypeEnum.WeaponFired, 1.0f);
	}

	public virtual bool IsAttacking()
	{
		return _alertnessStateEffects ? _alertnessStateEffects.IsEntityAttacking() : false;
	}

	/// <summary>
	/// Neutral, Curious and any unlisted state count as not alerted; without AlertnessStateEffects
	/// the answer is always false.
	/// </summary>
	public virtual bool IsAlerted()
	{
		if (_alertnessStateEffects)
		{
			switch (_alertnessStateEffects._currentState)
			{
				case AlertnessStateEffects.AlertnessState.Neutral:
				case AlertnessStateEffects.AlertnessState.Curious:
					return false;
				case AlertnessStateEffects.AlertnessState.Spotted:
				case AlertnessStateEffects.AlertnessState.Searching:
				case AlertnessStateEffects.AlertnessState.Rallying:
				case AlertnessStateEffects.AlertnessState.Retreating:
					return true;
				default:
					return false;
			}
		}

		return false;
	}

	public bool IsAlertedToPlayer()
	{
		return IsAlerted() && entity.brain.IsPlayerTarget();
	}

	public void TuggedByHackrope(GameObject ropeOwner)
	{
		AddEventReference(ropeOwner, ReferenceTypeEnum.HackRope, 1.0f);
	}

	public void HeardSound(GameObject soundOwner, ReferenceTypeEnum soundType)
	{
		soundType = ReferenceTypeEnum.WeaponFired; // Debug, for now all sounds are treated like gunshots
		// With the assignment above, this is always curiosityHeatThreshold; a first sound from
		// zero heat gives exactly 0.2, which does not pass the strict > test, so a second event is
		// needed.
		float heatGain = (soundType == ReferenceTypeEnum.Explosion ? awareHeatThreshold : curiosityHeatThreshold);
		AddEventReference(soundOwner, soundType, heatGain);
	}

	/// <summary>
	/// A known object has its position, velocity and heat updated and keeps its original refType. A
	/// new one is created with refType, heated and given an expiry timer, without calling
	/// TriggerEnterBehavior. Either way the sweep coroutine is started if idle.
	/// </summary>
	public void AddEventReference(GameObject eventOwner, ReferenceTypeEnum refType, float heatAmount = 1.0f)
	{
		eventOwner = GetObjReference(eventOwner);

		int instanceID = eventOwner.GetInstanceID();

		if (inRangeList.ContainsKey(instanceID))
		{
			inRangeList[instanceID].lastSeenLocation = eventOwner.transform.position;
			inRangeList[instanceID].lastKnownVelocity = eventOwner.GetComponent<Rigidbody>().velocity;
			AddHeat(inRangeList[instanceID], heatAmount);
		}
		else
		{
			SightReference sightRef = CreateSightReference(eventOwner, refType);
			if (sightRef != null)
			{
				inRangeList.Add(instanceID, sightRef);
				AddHeat(inRangeList[instanceID], heatAmount);
				StartCoroutine(RemoveEventReferenceAfterTime(instanceID));
			}
			else
			{
				return;
			}
		}

		if (!runningLoSChecks)
		{
			StartCoroutine(RunLoSChecks());
		}
	}

	/// <summary>
	/// Waits the timeout, keeps waiting while the object is in line of sight, then drops one ref;
	/// removal calls TriggerExitBehavior, not LeftSensorsBehavior, and does not happen while
	/// trigger enters still hold refs.
	/// </summary>
	private IEnumerator RemoveEventReferenceAfterTime(int instanceID)
	{
		yield return new WaitForSeconds(eventReferenceTimeout);
		while (inLOSList.ContainsKey(instanceID))
		{
			// Event is still in LOS
			if (LogSettings.Log(typename))
				Debug.Log("Cant Remove Event Reference, edge do: " + instanceID);
			yield return new WaitForSeconds(eventReferenceTimeout);
		}

		if (inRangeList.ContainsKey(instanceID))
		{
			inRangeList[instanceID].refCount--;
			if (inRangeList[instanceID].refCount < 1)
			{
				TriggerExitBehavior(inRangeList[instanceID]);
				inRangeList.Remove(instanceID);
				if (LogSettings.Log(typename))
					Debug.Log("Removed Inactive Event Reference: " + instanceID);
			}
		}
	}

	public int GetInLOSCount()
	{
		return inLOSList.Count;
	}

	public int GetInRangeCount()
	{
		return inRangeList.Count;
	}

	/// <summary>
	/// Returns the live dictionary itself, so callers see later changes and must not modify it
	/// while a sweep is running.
	/// </summary>
	public Dictionary<int, SightReference> GetInLOSList()
	{
		return inLOSList;
	}

	public Dictionary<int, SightReference> GetInRangeList()
	{
		return inRangeList;
	}

	protected float GetHighestHeatValue()
	{
		// Returns 0 for an empty table rather than letting Max throw.
		return inRangeList.Count < 1 ? 0f : inRangeList.Max(x => x.Value.curHeat);
	}

	protected SightReference GetHighestHeatReference()
	{
		if (inRangeList.Count < 1) return null;
		// On equal heat the later entry in enumeration order wins, because ties keep the
		// right-hand side.
		return inRangeList.Aggregate((left, right) => left.Value.curHeat > right.Value.curHeat ? left : right).Value;
	}

	/// <summary>
	/// Counts in-range references by the layer of their object; validating first drops destroyed
	/// objects before their layer is read.
	/// </summary>
	public int GetInRangeListCountWithLayer(int layerIndex, bool needToValidate = true)
	{
		if (needToValidate)
			ValidateInRangeList();

		int validatedLayerCount = 0;
		foreach (KeyValuePair<int, SightReference> kvp in this.inRangeList)
		{
			if (kvp.Value.gameObject.layer == layerIndex)
			{
				validatedLayerCount++;
			}
		}

		return validatedLayerCount;
	}

	protected virtual void OnDrawGizmos()
	{
		DoDrawGizmos();
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DoDrawGizmos();
	}

	/// <summary>
	/// Runs in edit mode or when logging is on; every reference draws the same shared
	/// ray-origin-to-hit line, coloured by its own heat.
	/// </summary>
	protected virtual void DoDrawGizmos()
	{
		if (!Application.isPlaying || LogSettings.Log(typename))
		{
			if (inRangeList != null)
			{
				foreach (var sighRef in inRangeList.Values)
				{
					Color c;
					if (sighRef.curHeat < 0.5)
					{
						c = Color.Lerp(Color.blue, Color.red, sighRef.curHeat / 0.5f);
					}
					else
					{
						c = Color.Lerp(Color.red, Color.yellow, (sighRef.curHeat - curiosityHeatThreshold) / 0.5f);
					}
					Debug.DrawLine(rayObject.origin, hitInfo.point, c, timeBetweenLoSChecks * 1.2f, true);
				}
			}
		}
	}

	/// <summary>
	/// Reports the AI's current target rather than anything from the sensor tables, and null for
	/// brains that are not AIBrain.
	/// </summary>
	public virtual GameObject GetLastSpottedObject()
	{
		if (entity.brain is AIBrain)
		{
			var target = (entity.brain as AIBrain).shipAiBase.Target;
			return target ? target.gameObject : null;
		}

		return null;
	}
}
