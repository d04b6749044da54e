 /*
  * Turns a box-shaped pool into acid that damages what sits in it and bubbles up visual bubbles.
  * DelayedInitialize measures the box with rotation cleared, then builds a row of surface threat
  * triggers and one trigger subregion as wide as the pool. It waits a frame for CreateSubRegions
  * to set _preInitialized, restores the rotation and starts EnableSubRegions, which sets
  * _postInitialized a frame later. Update, the entity callbacks and AgitateSubRegion do nothing
  * until _postInitialized is set. Projectile hits on the subregion call AgitateSubRegion, which
  * plays a splash and queues agitated spawn events that Update turns into bubbles over time.
  * Tracked entities and damage colliders are hurt once per interval.
  */
 using UnityEngine;
using CustomExtensions;
using System.Collections;
using System.Collections.Generic;

public class AcidPool : InteractableObject, IEntityTriggerCollisionListener, ISimpleTriggerCollisionListener, IOffscreenToggle
{
	/// <summary>
	/// Added to _toggleableColliders, so its enabled state follows onscreen toggling; the subregion
	/// ignores collisions with it.
	/// </summary>
	public Collider submersionCollider;
	
	/// <summary>
	/// When true, SpawnBubbleOnInterval starts after pre-initialization and keeps rescheduling
	/// itself through Invoke.
	/// </summary>
	public bool _enableIntervalSpawning;
	/// <summary>
	/// Rates are turned into waits as 1/rate, so 2 bubbles per second gives a 0.5 s wait.
	/// </summary>
	public float _minBubblesPerSecond;
	public float _maxBubblesPerSecond;
	public float _minBubbleSize;
	public float _maxBubbleSize;
	public float _minAgitatedBubblesPerSecond;
	public float _maxAgitatedBubblesPerSecond;
	public float _minAgitatedBubbleSize;
	public float _maxAgitatedBubbleSize;
	/// <summary>
	/// Seconds each agitated spawn event lives; it also scales how much the spawn wait grows as the
	/// event ages.
	/// </summary>
	public float _agitationDuration;
	/// <summary>
	/// Width of the band around a hit's offset where agitated bubbles appear; halved into
	/// halfAgitationWidth.
	/// </summary>
	public float _agitationSubRegionSize;
	public float _agitationSpread;
	public float _bubbleSpeed;
	public float _agitatedBubbleSpeed;
	public GameObject _bubblePrefab;
	public GameObject _agitatedBubblePrefab;

	public GameObject surfaceThreatObject;
	public float threatTriggerRadius;
	public float threatTriggerSpacing;
	/// <summary>
	/// A hit closer than this to an active splash region is dropped; it is also the world x offset
	/// of the two side spawn events.
	/// </summary>
	public float splashRegionWidth = 3;
	public float splashCooldown = 0.5f;
	public GameObject _acidSplashEffect;
	public AudioClipReference _acidSplashSound;
	/// <summary>
	/// Number of slots in the ring of last play times that limits overlapping splash sounds.
	/// </summary>
	public int _maxAcidSplashSoundsPlaying = 3;
	
	/// <summary>
	/// Pool centre on the spawn plane, with y zeroed during setup; bubble positions are offsets
	/// from it along _lateralDirection.
	/// </summary>
	private Vector3 _spawnCenter;
	/// <summary>
	/// Half of the box's z depth, used for the subregion's depth.
	/// </summary>
	private float _halfHeight;
	private float _halfWidth;
	private Vector3 _lateralDirection;

	GameObject _subRegion;
	
	private HashSet<Entity> _submersedObjects = new HashSet<Entity>();
	/// <summary>
	/// Keyed by entity instance ID, so an entity entering twice is tracked once; entries are
	/// recycled when removed.
	/// </summary>
	private Dictionary<int, DealDamageCollider.TrackedEntity> _submergedEntities = new Dictionary<int, DealDamageCollider.TrackedEntity>();
	/// <summary>
	/// Keyed by the damage collider's rootParent instance ID, so several colliders under one root
	/// share one entry.
	/// </summary>
	private Dictionary<int, DealDamageCollider.TrackedDamageCollider> _submergedSimpleObjects = new Dictionary<int, DealDamageCollider.TrackedDamageCollider>();
	private List<AgitatedSpawnEvent> _agitatedSpawnEvents = new List<AgitatedSpawnEvent>();
	/// <summary>
	/// Each element is a struct, so a changed cooldown must be written back into the list.
	/// </summary>
	public List<ActiveSplashRegion> _activeSplashRegions = new List<ActiveSplashRegion>();
	
	public DirectDamage _submersionDamage;
	public float _damageIntervalPerObject;

	/// <summary>
	/// One slot per allowed concurrent splash sound; replaced by a list of
	/// _maxAcidSplashSoundsPlaying zeros during initialization.
	/// </summary>
	private List<float> _lastAcidSplashSoundPlaytimes = new List<float>();
	private int _curAcidSplashSound;
	private int _tier = 1;

	public AudioClipReference _submergeStartSoundPlayer;
	public AudioClipReference _submergeEndSoundPlayer;
	public AudioClipReference _submergeStartSoundOther;
	public AudioClipReference _submergeEndSoundOther;

	private bool _postInitialized;
	private bool _preInitialized;
	private bool _isOnscreen;

	/// <summary>
	/// Holds the submersion collider, every surface threat sphere and the subregion collider, all
	/// switched together by ToggleTrackableObjectActive.
	/// </summary>
	private List<Collider> _toggleableColliders = new List<Collider>();

	private void Start()
	{
		StartCoroutine(DelayedInitialize());
	}
	
	/// <summary>
	/// The stored tier is passed on to every bubble this pool spawns.
	/// </summary>
	public override void AssignTier(int tier)
	{
		base.AssignTier(tier);
		_tier = tier;
	}
	
	/// <summary>
	/// Going offscreen while the grid graph updates defers the disable to WaitForGridGraph. Before
	/// post-initialization only _isOnscreen is recorded, and the init steps read it.
	/// </summary>
	public void ToggleTrackableObjectActive(bool active)
	{
		_isOnscreen = active;
		if (TrackableObjectManager.gridGraphUpdating && !active)
		{
			StartCoroutine(WaitForGridGraph());
		}
		else if (_postInitialized)
		{
			for (int i = 0; i < _toggleableColliders.Count; ++i)
			{
				_toggleableColliders[i].enabled = active;
			}
		}
	}

	/// <summary>
	/// Waits until the graph update and initialization both finish, and stops early if the pool
	/// comes back onscreen, so a late disable never overrides a newer enable.
	/// </summary>
	private IEnumerator WaitForGridGraph()
	{
		while (TrackableObjectManager.gridGraphUpdating || !_postInitialized)
		{
			yield return null;
			if (_isOnscreen)
				yield break;
		}

		for (int i = 0; i < _toggleableColliders.Count; ++i)
		{
			_toggleableColliders[i].enabled = false;
		}
	}
	
	private IEnumerator DelayedInitialize()
	{
		Quaternion baseRotation = transform.rotation;
		// With rotation cleared, transform.right and the box extents are measured in the unrotated
		// frame.
		transform.rotation = Quaternion.identity;
		
		BoxCollider boxCollider = GetComponent<Collider>() as BoxCollider;
		// Box centre scaled per axis by local scale; centre (0,0,1) with scale (2,1,3) gives
		// (0,0,3).
		Vector3 scaledCenter = new Vector3(boxCollider.center.x * transform.localScale.x, boxCollider.center.y * transform.localScale.y, boxCollider.center.z * transform.localScale.z);
		_spawnCenter = transform.position + scaledCenter;
		_spawnCenter -= new Vector3(0, _spawnCenter.y, 0);
		// Full size times lossy scale, halved: size x 4 at scale 2 gives _halfWidth 4.
		_halfWidth = boxCollider.size.x * transform.lossyScale.x * 0.5f;
		_halfHeight = boxCollider.size.z * transform.lossyScale.z * 0.5f;
		_lateralDirection = -transform.right;

		// The box collider is only needed for these measurements and is removed.
		Destroy(boxCollider);
		
		// The subregion and threat triggers are placed in the unrotated frame and parented, so
		// restoring the rotation below carries them into place.
		StartCoroutine(CreateSubRegions());
		BuildSurfaceThreatColliders();

		_toggleableColliders.Add(submersionCollider);

		while (!_preInitialized)
			yield return null;

		if (_enableIntervalSpawning) {
			SpawnBubbleOnInterval();
		}
		
		transform.rotation = baseRotation;
		// Spawn centre is recomputed with only the yaw applied to the scaled centre; y is not
		// zeroed this time.
		_spawnCenter = transform.position + Quaternion.Euler(0, transform.eulerAngles.y, 0) * scaledCenter;
		_lateralDirection = -transform.right;

		_submersionDamage.SynchronizeValues(_lookupKey);

		// Every slot starts at time zero.
		_lastAcidSplashSoundPlaytimes = new List<float>(new float[_maxAcidSplashSoundsPlaying]);

		StartCoroutine(EnableSubRegions());
	}

	void BuildSurfaceThreatColliders()
	{
		// Trigger count is floor(width / spacing). With _halfWidth 5 and spacing 2, that gives 5
		// triggers, totalLength 5, and a start 2.5 + radius back along _lateralDirection, stepping
		// 2 per trigger.
		float substantialDim = _halfWidth * 2;
		int duplications = (int)Mathf.Floor(substantialDim / threatTriggerSpacing);
		float totalLength = duplications * 0.5f * threatTriggerSpacing;
		Vector3 start = _spawnCenter - (_lateralDirection * (totalLength * 0.5f + threatTriggerRadius));
		for (int i=0; i<duplications; ++i)
		{
			Vector3 pos = start + (_lateralDirection * threatTriggerSpacing * i);
			GameObject trigger = Instantiate(surfaceThreatObject, pos, Quaternion.identity) as GameObject;
			trigger.name = "SurfaceThreatTrigger" + i;
			SphereCollider sphere = trigger.GetComponent<Collider>() as SphereCollider;
			sphere.radius = threatTriggerRadius;
			_toggleableColliders.Add(sphere);
			sphere.enabled = _isOnscreen;
			// The wrapper is only used to push these settings through SetProperties and is then
			// removed.
			CYThreatInfoWrapper wrapper = trigger.GetComponent<CYThreatInfoWrapper>();
			wrapper._areaType = CYCollisionInfo.AreaEnum.Surface;
			wrapper.Buffer = threatTriggerRadius;
			wrapper.Radius = 0.5f;
			wrapper.CanTrigger = CYThreatInfo.TriggerEnum.True;
			wrapper.TriggerDuration = 2.0f;
			wrapper.EffectRadius = threatTriggerRadius;
			wrapper.ThreatLevel = 1.0f;
			wrapper.SetProperties();
			Destroy(wrapper);
			trigger.transform.parent = transform;
		}
	}
	
	/// <summary>
	/// Builds one subregion spanning the full width. After a frame it enables submersionCollider
	/// unless the grid graph is updating while offscreen, then marks pre-initialization done.
	/// </summary>
	IEnumerator CreateSubRegions() {
		float poolWidth = _halfWidth * 2;
			_subRegion = CreateSubRegion(_spawnCenter, 0, poolWidth);
			_subRegion.GetComponent<Collider>().enabled = _isOnscreen;
		yield return null;
		if (!TrackableObjectManager.gridGraphUpdating || _isOnscreen) {
			submersionCollider.enabled = _isOnscreen;
		}
		_preInitialized = true;
	}
	
	IEnumerator EnableSubRegions() {
		_subRegion.GetComponent<Collider>().enabled = _isOnscreen;
		yield return null;
		_postInitialized = true;
	}
	
	/// <summary>
	/// The default unit BoxCollider takes the object scale, so the trigger spans size by 10 by the
	/// pool depth. The kinematic Rigidbody lets it receive trigger events without being moved by
	/// physics.
	/// </summary>
	GameObject CreateSubRegion(Vector3 position, int index, float size) {
		GameObject subRegion = new GameObject("Subregion" + index);
		subRegion.layer = gameObject.layer;
		subRegion.tag = tag;

		subRegion.transform.position = position;
		subRegion.transform.rotation = transform.rotation;
		subRegion.transform.localScale = new Vector3(size, 10.0f, _halfHeight * 2);
		
		subRegion.AddComponent<Rigidbody>().isKinematic = true;
		BoxCollider collider = subRegion.AddComponent<BoxCollider>();
		collider.isTrigger = true;
		_toggleableColliders.Add(collider);
		// Keeps the pool's own submersion collider from triggering the subregion.
		Physics.IgnoreCollision(subRegion.GetComponent<Collider>(), submersionCollider);
		subRegion.AddComponent<AcidPoolSubregionScript>();
		subRegion.transform.parent = transform;

		return subRegion;
	}

	void Update() {

		if (!_postInitialized)
			return;

		UpdateAgitatedSpawnEvents();
		// Dead keys are collected here and removed after the loop, because removing from a
		// dictionary during foreach breaks enumeration.
		ReusableContainer<List<int>, int> garbageBuffer = ReusableContainer<List<int>, int>.NewObject();
		foreach (KeyValuePair<int, DealDamageCollider.TrackedEntity> trackedEntityPair in _submergedEntities) {
			
			DealDamageCollider.TrackedEntity trackedEntity = trackedEntityPair.Value;

			if (trackedEntity.entity != null && trackedEntity.entity.gameObject.IsValid())
			{
				// With interval 0.5 and a last hit at t=1.0, the next hit lands on the first frame
				// after t=1.5.
				if (Time.time - trackedEntity.lastDamageTime > _damageIntervalPerObject) {
					trackedEntity.lastDamageTime = Time.time;
					DamageInfo damageObject = _submersionDamage.GenerateStubDamageInfo(transform.forward, trackedEntity.entity.transform.position);
					// The damage ID is the pool's instance ID.
					damageObject._damageID = gameObject.GetInstanceID();
					trackedEntity.entity.damage.DealDamage(damageObject);
				}
			}
			else {
				garbageBuffer.Add(trackedEntityPair.Key);
			}
		}
		
		for (int i = 0; i < garbageBuffer.Count; ++i) {
			_submergedEntities[garbageBuffer.container[i]].Recycle();
			_submergedEntities.Remove(garbageBuffer.container[i]);
		}
		
		// The same pooled buffer is reused for the simple-object pass and recycled at the end.
		garbageBuffer.Clear();
		foreach (KeyValuePair<int, DealDamageCollider.TrackedDamageCollider> trackedObjectPair in _submergedSimpleObjects) {
			DealDamageCollider.TrackedDamageCollider trackedDamageObject = trackedObjectPair.Value;
			if (trackedDamageObject.damageCollider.rootParent.IsValid())
			{
				if (Time.time - trackedDamageObject.lastDamageTime > _damageIntervalPerObject) {
					trackedDamageObject.lastDamageTime = Time.time;
					DamageInfo damageObject = _submersionDamage.GenerateStubDamageInfo(transform.forward, trackedDamageObject.damageCollider.rootParent.transform.position);
					damageObject._damageID = gameObject.GetInstanceID();
					trackedDamageObject.damageCollider.DealDamage(damageObject);
				}
			}
			else {
				garbageBuffer.Add(trackedObjectPair.Key);
			}
		}
		
		for (int i = 0; i < garbageBuffer.Count; ++i) {
			_submergedSimpleObjects[garbageBuffer.container[i]].Recycle();
			_submergedSimpleObjects.Remove(garbageBuffer.container[i]);
		}
		garbageBuffer.Recycle();
	}

	
	/// <summary>
	/// Spawns only while onscreen but always reschedules, so the chain keeps running offscreen.
	/// </summary>
	private void SpawnBubbleOnInterval() {
		
		if (_isOnscreen)
		{
			float size = Random.Range(_minBubbleSize, _maxBubbleSize);
			// Keeps the bubble's edge inside the pool: _halfWidth 4 and size 1 give offsets in
			// [-3.5, 3.5].
			float clampDistance = _halfWidth - size / 2;

			float offset = Random.Range(-clampDistance, clampDistance);
			
			SpawnBubble(_bubblePrefab, size, offset, new Vector3(0, 0, _bubbleSpeed));
		}

		float nextWait = Random.Range(1/_minBubblesPerSecond, 1/_maxBubblesPerSecond);
		Invoke("SpawnBubbleOnInterval", nextWait);
	}
	
	private void SpawnBubble(GameObject bubbleType, float bubbleSize, float bubbleXOffset, Vector3 speed, float spawnTime = 0) {

		Vector3 position = _spawnCenter + _lateralDirection * bubbleXOffset;

		GameObject bubble = gameObject.InstantiatePooled(bubbleType, position, transform.rotation);
		// Height is random between -0.5 and just below the pool's y; spawnTime then moves the
		// bubble along speed to make up for frame overshoot.
		bubble.transform.position = new Vector3(bubble.transform.position.x, Random.Range(-0.5f, transform.position.y-0.01f), bubble.transform.position.z);
		bubble.transform.position += speed * spawnTime;
		bubble.transform.parent = transform;

		// Dividing local scale by lossy scale cancels the parent's scale, so the world scale ends
		// up about bubbleSize. A parent scale of 2 gives local 0.5 × size.
		bubble.transform.localScale = new Vector3(bubble.transform.localScale.x / bubble.transform.lossyScale.x,
	                                         bubble.transform.localScale.y / bubble.transform.lossyScale.y,
	                                         bubble.transform.localScale.z / bubble.transform.lossyScale.z) * bubbleSize;

		CYThreatInfoWrapper threatWrapper = bubble.GetComponent<CYThreatInfoWrapper>();
		if (threatWrapper != null) {
			threatWrapper.SetProperties();
		}

		InteractableObject interactable = bubble.GetComponentInChildren<InteractableObject>();
		if (interactable != null) {
			interactable.AssignTier(_tier);
		}
		
		AcidBubbleScript bubbleScript = bubble.GetComponent<AcidBubbleScript>();
		// The bubble moves along the negated speed rotated by the pool's yaw.
		bubbleScript._velocity = Quaternion.Euler(0, transform.eulerAngles.y, 0) * -speed;
		bubbleScript.Initialize();
		
		// The new bubble ignores collisions with every enabled collider under the pool and with
		// each entity in _submersedObjects.
		foreach(Collider collider in GetComponentsInChildren<Collider>()) {
			if(!collider.enabled || collider == bubble.GetComponent<Collider>())
				continue;
			
			Physics.IgnoreCollision(collider, bubble.GetComponent<Collider>(), true);
		}
		
		foreach(Entity entity in _submersedObjects) {
			if (entity!= null) {
				entity.body.IgnoreCollisionWithBody(bubble.GetComponent<Collider>());
			}
		}
	}
	
	/// <summary>
	/// A fuel tank entering the pool's own trigger explodes at once.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		FuelTankExplosive tank = other.gameObject.GetComponent<FuelTankExplosive>();
		if (tank != null)
			tank.ForceExplode();
	}

	/// <summary>
	/// Repeat enters are ignored by instance ID, so the enter sound and the SimpleHomingBrain
	/// notice happen once per stay.
	/// </summary>
	public void OnEntityTriggerEnter(Entity triggerEntity) {
		if (!_postInitialized)
			return;
		
		int instanceID = triggerEntity.GetInstanceID();
		if (!_submergedEntities.ContainsKey(instanceID)) {
			_submergedEntities.Add(instanceID, DealDamageCollider.TrackedEntity.NewObject().SetTrackedEntity(triggerEntity));
			PlaySubmerseEffects(triggerEntity.gameObject);
			
			if (triggerEntity is AIEntity) {
				SimpleHomingBrain target = triggerEntity.brain as SimpleHomingBrain;
				if (target != null)
					target.OnEnterLava(this);
			}
		}
	}

	/// <summary>
	/// Only tracked entities get the exit sound and the brain's exit notice.
	/// </summary>
	public void OnEntityTriggerExit(Entity triggerEntity) {
		if (!_postInitialized)
			return;

		int instanceID = triggerEntity.GetInstanceID();

		DealDamageCollider.TrackedEntity trackedData;
		if (_submergedEntities.TryGetValue(instanceID, out trackedData)) {
			trackedData.Recycle();
			_submergedEntities.Remove(instanceID);
			PlayExitSubmerseEffects(triggerEntity.gameObject);
			
			if (triggerEntity is AIEntity) {
				SimpleHomingBrain target = triggerEntity.brain as SimpleHomingBrain;
				if (target != null)
					target.OnExitLava();
			}
		}
	}
	
	/// <summary>
	/// Objects without an IDamageCollider are ignored.
	/// </summary>
	public void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject) {
		IDamageCollider damageObject = (simpleObject as Component).GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if (damageObject != null)
		{
			int instanceID = damageObject.rootParent.GetInstanceID();
			if (!_submergedSimpleObjects.ContainsKey(instanceID)) {
				_submergedSimpleObjects.Add(instanceID, DealDamageCollider.TrackedDamageCollider.NewObject().SetTrackedDamageCollider(damageObject));
			}
		}
	}

	public void OnSimpleTriggerExit(SimpleCollisionObject simpleObject) {
		IDamageCollider damageObject = (simpleObject as Component).GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if (damageObject != null && damageObject.rootParent != null)
		{
			int instanceID = damageObject.rootParent.GetInstanceID();
			DealDamageCollider.TrackedDamageCollider trackedData;
			if (_submergedSimpleObjects.TryGetValue(instanceID, out trackedData)) {
				trackedData.Recycle();
				_submergedSimpleObjects.Remove(instanceID);
			}
		}
	}
	
	/// <summary>
	/// Objects tagged "player" get the player sound; all others get the other sound.
	/// </summary>
	private void PlaySubmerseEffects(GameObject collisionParentObj) {
		if (CYTagsManager.CheckTag(collisionParentObj, "player")) {
			AudioSourceManager.PlayClipAtPoint(_submergeStartSoundPlayer, collisionParentObj.transform.position);
		}
		else {
			AudioSourceManager.PlayClipAtPoint(_submergeStartSoundOther, collisionParentObj.transform.position);
		}
	}
	
	private void PlayExitSubmerseEffects(GameObject collisionParentObj) {
		if (CYTagsManager.CheckTag(collisionParentObj, "player")) {
			AudioSourceManager.PlayClipAtPoint(_submergeEndSoundPlayer, collisionParentObj.transform.position);
		}
		else {
			AudioSourceManager.PlayClipAtPoint(_submergeEndSoundOther, collisionParentObj.transform.position);
		}
	}
	
	/// <summary>
	/// Nothing happens before post-initialization or while offscreen. A hit within
	/// splashRegionWidth of an active region is dropped: with width 3, a hit 2.9 away is ignored
	/// and one 3.0 away is accepted.
	/// </summary>
	public void AgitateSubRegion(GameObject subRegion, Vector3 velocity, Vector3 hitPoint, Entity triggeringObj) {

		if (!_postInitialized || !_isOnscreen)
			return;

		for (int i = 0; i < _activeSplashRegions.Count; ++i)
		{
			ActiveSplashRegion region = _activeSplashRegions[i];
			float sqrDist = (hitPoint - region.position).sqrMagnitude;
			if (sqrDist < splashRegionWidth * splashRegionWidth)
			{
				return;
			}
		}

		_activeSplashRegions.Add(new ActiveSplashRegion(hitPoint, splashCooldown));
		
		CreateSplashEffect(subRegion, hitPoint);
		
		// Only the speed is kept, laid along -z: speed 20 becomes (0,0,-20), and the centre event
		// ejects at (0,0,20).
		velocity = new Vector3(0, 0, -velocity.magnitude);
		CreateAgitatedSpawnEvent(subRegion, -velocity, hitPoint, triggeringObj);

		// agitationOffset is 0.49, so the side events turn about ±14.7 degrees and use 0.3 of the
		// speed (20 becomes 6). Both use the _subRegion field.
		float agitationMult = 0.3f;
		float agitationOffset = (1 - agitationMult) * (1 - agitationMult);
		Vector3 leftVelocity = Quaternion.Euler(new Vector3(0, -30 * agitationOffset, 0)) * -velocity * agitationMult;
		CreateAgitatedSpawnEvent(_subRegion, leftVelocity, hitPoint - new Vector3(splashRegionWidth, 0, 0), triggeringObj);

		Vector3 rightVelocity = Quaternion.Euler(new Vector3(0, 30 * agitationOffset, 0)) * -velocity * agitationMult;
		CreateAgitatedSpawnEvent(_subRegion, rightVelocity, hitPoint + new Vector3(splashRegionWidth, 0, 0), triggeringObj);
	}

	void CreateSplashEffect(GameObject subRegion, Vector3 hitPoint)
	{
		// The splash is turned 180 degrees about y from the subregion, raised by a random height
		// and scaled by 0.75 to 1.15.
		GameObject splash = gameObject.InstantiatePooled(_acidSplashEffect, hitPoint, subRegion.transform.rotation*Quaternion.AngleAxis(180, Vector3.up));
		splash.transform.position += new Vector3(0, Random.Range(transform.position.y+0.01f, 0.2f), 0);
		splash.transform.localScale *= Random.Range(0.75f, 1.15f);
		
		// The sound plays only if the current slot last played longer ago than the clip length;
		// then the slot index moves on, wrapping to 0 after the last slot.
		if (Time.time - _lastAcidSplashSoundPlaytimes[_curAcidSplashSound] > _acidSplashSound.currClip.length)
		{
			AudioSourceManager.PlayClipAtPoint(_acidSplashSound, subRegion.transform.position);
			_lastAcidSplashSoundPlaytimes[_curAcidSplashSound] = Time.time;
			_curAcidSplashSound = _curAcidSplashSound + 1 > _lastAcidSplashSoundPlaytimes.Capacity - 1 ? 0 : _curAcidSplashSound + 1;
		}
	}

	void CreateAgitatedSpawnEvent(GameObject subRegion, Vector3 ejectionVelocity, Vector3 hitPoint, Entity triggeringObj)
	{
		AgitatedSpawnEvent spawnEvent = AgitatedSpawnEvent.NewObject ();
		spawnEvent.subRegion = subRegion;
		// The signed distance from the centre is positive when the hit is left of the forward line
		// through _spawnCenter.
		spawnEvent.agitationOffsetFromCenter = (hitPoint - _spawnCenter).magnitude;
		if (!isLeft(_spawnCenter, _spawnCenter + transform.forward, hitPoint))
		{
			spawnEvent.agitationOffsetFromCenter *= -1;
		}
		// Zeroed counters make the first update spawn a bubble at once, since 0 >= 0.
		spawnEvent.count = 0;
		spawnEvent.spawnCount = 0;
		spawnEvent.currSpawnDuration = 0;
		spawnEvent.halfAgitationWidth = _agitationSubRegionSize/2;
		spawnEvent.ejectionVelocity = ejectionVelocity;
		_agitatedSpawnEvents.Add(spawnEvent);
	}

	void UpdateAgitatedSpawnEvents()
	{
		// Walks backwards so RemoveAt does not skip an element; surviving structs are written back
		// with the reduced cooldown.
		for (int s = _activeSplashRegions.Count - 1; s >= 0; --s)
		{
			ActiveSplashRegion region = _activeSplashRegions[s];
			region.cooldown -= Time.deltaTime;
			if (region.cooldown <= 0)
			{
				_activeSplashRegions.RemoveAt(s);
			}
			else
			{
				_activeSplashRegions[s] = region;
			}
		}

		for (int i=0; i<_agitatedSpawnEvents.Count; ++i) {
			
			AgitatedSpawnEvent spawnEvent = _agitatedSpawnEvents[i];
			
			// An event lives while count <= _agitationDuration, then is removed and recycled.
			if (spawnEvent.count <= _agitationDuration) {
				if (spawnEvent.spawnCount >= spawnEvent.currSpawnDuration) {

					// The time overshoot past the scheduled spawn is passed as spawnTime to
					// advance the bubble.
					float remainder = spawnEvent.spawnCount - spawnEvent.currSpawnDuration;
					float size = Random.Range(_minAgitatedBubbleSize, _maxAgitatedBubbleSize);

					float offset = Random.Range(spawnEvent.agitationOffsetFromCenter - spawnEvent.halfAgitationWidth,
					                            spawnEvent.agitationOffsetFromCenter + spawnEvent.halfAgitationWidth);

					Vector3 velocity;
					// A fast ejection slows toward _agitatedBubbleSpeed over the event's life:
					// ejection 20, agitated 5, halfway through gives 12.5. Slower ejections are
					// kept as they are.
					if (spawnEvent.ejectionVelocity.sqrMagnitude > _agitatedBubbleSpeed * _agitatedBubbleSpeed)
						velocity = Vector3.Lerp(spawnEvent.ejectionVelocity, spawnEvent.ejectionVelocity.normalized * _agitatedBubbleSpeed, spawnEvent.count / _agitationDuration);
					else
						velocity = spawnEvent.ejectionVelocity;

					SpawnBubble(_agitatedBubblePrefab, size, offset, velocity, remainder);

					float agitatedPercent = spawnEvent.count / _agitationDuration;
					// The wait grows as the event ages: at duration 2 and halfway through, both
					// bounds gain 0.5 s.
					float spawnVariance = 1/_minAgitatedBubblesPerSecond + (_agitationDuration/2) * agitatedPercent;
					float spawnFrequency = 1/_maxAgitatedBubblesPerSecond + (_agitationDuration/2) * agitatedPercent;
					spawnEvent.currSpawnDuration = Random.Range(spawnVariance, spawnFrequency);
					spawnEvent.spawnCount = 0;
				}
				spawnEvent.count += Time.deltaTime;
				spawnEvent.spawnCount += Time.deltaTime;
			}
			else {
				// i-- keeps the index on the next event after removal.
				_agitatedSpawnEvents.RemoveAt(i--);
				spawnEvent.Recycle ();
			}
		}
	}

	/// <summary>
	/// Sign of the x/z cross product of b-a and c-a: with b-a = (0,0,1) and c-a = (-1,0,0) the
	/// result is 1, so c counts as left.
	/// </summary>
	bool isLeft(Vector3 a, Vector3 b, Vector3 c){
		return ((b.x - a.x)*(c.z - a.z) - (b.z - a.z)*(c.x - a.x)) > 0;
	}

	public struct ActiveSplashRegion {
		public Vector3 position;
		public float cooldown;

		public ActiveSplashRegion(Vector3 _position, float _cooldown)
		{
			position = _position;
			cooldown = _cooldown;
		}
	}

	/// <summary>
	/// Pooled event: count is elapsed life, spawnCount is time since the last spawn,
	/// currSpawnDuration is the wait before the next. Recycling clears only subRegion and
	/// ejectionVelocity; CreateAgitatedSpawnEvent resets the rest.
	/// </summary>
	private class AgitatedSpawnEvent : ReusableObjectBase<AgitatedSpawnEvent>
	{
		public float count;
		public float spawnCount;
		public float currSpawnDuration;
		public GameObject subRegion;
		public Vector3 ejectionVelocity;
		public float agitationOffsetFromCenter;
		public float halfAgitationWidth;
		public override void ObjectPoolRecycle() {
			subRegion = null;
			ejectionVelocity = Vector3.zero;
		}
	}
}
