/*
 * Drives a pooled projectile from spawn to death. OnPoolEnable prepares visuals and effects;
 * SetupOnFired assigns the owner, pulls range, speed, pierce and size from the owner's stat table
 * and schedules the kill; OnPoolDisable undoes per-shot state before reuse. Trigger contacts go
 * through OnHit, which filters out owners, siblings, ignored tags and roots already hit, and lets
 * refraction, parry reflection and bullet-destroying objects take over. It then computes an impact
 * point, asks each ProjectileEffect whether to continue, spawns tag-matched hit particles and
 * sounds, and decides whether to die. KillProjectile runs once per use, guarded by _dead, and
 * pools the object after death effects finish.
 */
#pragma warning disable 0414, 0414, 0067
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Serialization;
using CustomExtensions;

public class ProjectileScript : MonoBehaviour
{	
	public float _lifetime = 2f;
	public float _distance = 1f;
	public bool _killOnHit = true;
	public BoxCollider colliderCore;
	public LayerMask dontKillOnHitMask;
	public bool _detailedCollisionImpact = false;
	public GameObject _sensorTriggerObject;

	/// <summary>
	/// Beyond this distance past the screen edge a projectile counts as not visible for negative
	/// lifetimes; the squared form below is 100, compared against sqrMagnitude.
	/// </summary>
	protected static readonly float _kOffscreenBufferDist = 10f;
	protected static float _kOffscreenBufferDistSqr = _kOffscreenBufferDist * _kOffscreenBufferDist;


	public enum ChargeDamageCurveTypes
	{
		Standard,
		RifleOrb,
		ChargedShotgun,
		ChargedConstantBeam,
		FlatDamage
	}
	public enum ChargeScaleCurveTypes
	{
		Standard,
		InstantBeam,
		LaserOrb,
		FlatSize
	}
	public enum ImpactTypes
	{
		defaultImpact,
		pierceEnter,
		pierceExit
	}
	/// <summary>
	/// Size difference between this object's BoxCollider and colliderCore on x and z, filled in
	/// Awake; it stays zero without a colliderCore, which makes collider resizing a plain scale.
	/// </summary>
	private Vector2 _colliderBuffer = Vector2.zero;
	private GameObject _curTriggerObj;
	/// <summary>
	/// Fallback entry used when no tag in _hitTagTargets matches; set to the last entry in Awake
	/// and switched to the first by TryDestroyBullets.
	/// </summary>
	private HitTagTarget _defaultHitTagTarget;
	public HitTagTarget[] _hitTagTargets;
	[System.Serializable]
	public class HitTagTarget
	{
		public string		_tag;

		public GameObjectReference _hitParticlesObj;

	    [FormerlySerializedAs("_hitSound_new")] public AudioClipReference _hitSound;


	    public GameObjectReference _shieldedHitParticlesObj;

	    [FormerlySerializedAs("_shieldHitSound_new")] public AudioClipReference _shieldHitSound;
		
		public GameObjectReference _backFaceHitParticlesObj;
		public GameObjectReference _pierceEnterHitParticlesObj;
		public GameObjectReference _pierceExitHitParticlesObj;

        public bool _attachToTarget;
		public bool _attachShieldHitToTarget;
		public bool _centerOnTarget;
		public bool _centerShieldHitOnTarget;
		[HideInInspector]
		public int _hitSoundsCreated = 0;
	}	
	public AudioClipReference _reflectSound;

	public bool ignoreRefractors;

	public Transform _particlesSpawnPoint;

	public AnimationClip _deathAnimation;
	public AnimationClip _startAnimation;
	[HideInInspector]
	public GameObject _parent;
	[HideInInspector]
	public ProjectileWeaponModule _parentScript;
	[HideInInspector]
	public float _firedVelocity;
	private float _defaultVelocity;
	[HideInInspector]
	public float _knockbackScalar = 1f;

	public float _redirectVelocityScalar = 1f;

	public float _lifetimeScalar = 1f;

	public bool _killOnHitEnvironment = true;
	public List<string> _ignoredTags = new List<string>();
	public List<GameObject> _addedHitParticlesToSpawn = new List<GameObject>();
	public List<Animation> _visualsAnimation = new List<Animation>();
	public bool _createSoundWaves;
	private const int _maxObjectHitSoundsPerType = 1;
	public float _soundWaveInterval = 0.15f;
	public float _soundWaveRadius = 15f;

	public float _impactSoundRadius = 50f;

	public float _lightFalloffDuration = 0.5f;

	public List<ParticleSystem> _particlesToScale = new List<ParticleSystem>();

	public bool _chargeable;
	public ChargeScaleCurveTypes _chargeScaleCurveType;
	private AnimationCurve _chargeScaleCurve;
	public ProjectileWeaponModule.ProjectileOverheatCurveTypes _overheatCurveType;
	public AnimationCurve _overheatScaleCurve;
	/// <summary>
	/// Roots already hit during the current use; OnHit skips them, the deflect paths add to the
	/// set, and OnPoolDisable clears it.
	/// </summary>
	[HideInInspector]
	public HashSet<GameObject> _hitTargets = new HashSet<GameObject>();

	public TrailRenderer[] _trailRenderers = new TrailRenderer[0];
	/// <summary>
	/// Product of 1/scale over every ScaleParticles call since the last disable; -1 marks that no
	/// particle scaling happened and nothing needs reverting.
	/// </summary>
	protected float _revertParticleStartSizeDivisor = -1f;
	protected bool _killPending = false;
	protected float _startTime = 0f;

	protected Transform _mountMuzzlePoint;

	protected bool _createHitEffectsOnCollision = true;

	public List<GameObject> _bulletEffectParticles = new List<GameObject>();
	public List<GameObject> _instantiatedEffectParticles = new List<GameObject>();
	private bool _playOnDeathEffects = true;
	private bool _dead = false;

	private Ray _cachedRay = new Ray();
	private RaycastHit _cachedRaycastHit = new RaycastHit();

	private Color _color;

	private Vector3 _startingScale;

	private ProjectileEffect[] _projectileEffects;

	protected Vector3 _lastHitImpactPoint;
	/// <summary>
	/// Null when the impact came from the simple path and no surface normal is known;
	/// AccurateReflect then leaves the course unchanged.
	/// </summary>
	protected Vector3? _lastHitImpactNormal;

	protected float _chargePercent;
	
	private const float _kDetailedRaycastLength = 200f;
	
	private const int _kMaxImpactDataGenerationAttempts = 3;
	
	private const float _kImpactDataGenerationWalkbackDistance = 10f;

	private ParticleSystem[] _particleSystems;
	private bool _particleSystemsEnabled = true;

	private bool _hitEffectsEnabled = true;

	[ReadOnly]
	public bool piercing;

	private const float OutOfBoundsKillDelay = 1f;

	public AuraModifyStatsProjectileHandler _auraModifyStatsHandler;

	private float _auraMovementSpeedModifier = 1f;

	public virtual void Awake()
	{
		// Every TrailRenderer and PooledTrailRenderer under the projectile is destroyed and
		// _trailRenderers is left empty, so the trail loops in ScaleTrailRenderers and
		// PlayDeathAnimation have nothing to act on unless the array is filled again.
		var pooledTrails = gameObject.GetComponentsInChildren<PooledTrailRenderer>();
		var trails = gameObject.GetComponentsInChildren<TrailRenderer>();

		foreach (var trail in pooledTrails)
		{
			Destroy(trail);
		}

		foreach (var trail in trails)
		{
			Destroy(trail);
		}

		_trailRenderers = new TrailRenderer[0];

		// Gathered once here and reused by every later enable, disable, hit, charge and death
		// call, so effects added as children after Awake are not seen.
		GetProjectileEffects();

	
		// Example: an outer box 2 wide around a core 1 wide gives a buffer of 1 on x. The y
		// component holds the z-axis difference because scaling is handled on the XZ plane.
		if(colliderCore != null)
		{
			BoxCollider boxCollider = GetComponent<BoxCollider>();
			_colliderBuffer.x = boxCollider.size.x - colliderCore.size.x;
			_colliderBuffer.y = boxCollider.size.z - colliderCore.size.z;
		}

		// Asks AssetBundleManager for each entry's particle assets at wake time; the returned
		// objects are not kept here.
		for(int i = 0; i < _hitTagTargets.Length; i++)
		{
			HitTagTarget target = _hitTagTargets[i];
			if(target._hitParticlesObj.hasContentId)
			{
				AssetBundleManager.GetAsset(target._hitParticlesObj);
			}
			if(target._shieldedHitParticlesObj.hasContentId)
			{
				AssetBundleManager.GetAsset(target._shieldedHitParticlesObj);
			}
			if(target._pierceEnterHitParticlesObj.hasContentId)
			{
				AssetBundleManager.GetAsset(target._backFaceHitParticlesObj);
			}
			// When an entry has no pierce-exit particles but has back-face particles, the
			// back-face reference is copied into the pierce-exit slot, so later pierce-exit
			// lookups use it.
			if(target._pierceExitHitParticlesObj.hasContentId)
			{
				AssetBundleManager.GetAsset(target._backFaceHitParticlesObj);
			}
			else if (target._backFaceHitParticlesObj.hasContentId)
			{
				AssetBundleManager.GetAsset(target._backFaceHitParticlesObj);
				target._pierceExitHitParticlesObj = target._backFaceHitParticlesObj;
			}
		}
		if(_hitTagTargets.Length > 0)
		{
			_defaultHitTagTarget = _hitTagTargets[_hitTagTargets.Length - 1];
		}

		// Captured once for the BulletParticleEffects toggle, which switches these objects on and
		// off.
		_particleSystems = GetComponentsInChildren<ParticleSystem>();

		// Both toggles route to HandlePerformanceToggleChange; OnDestroy removes the
		// subscriptions.
		PerformanceSettingsManager.SubscribeToToggleEvent(PerformanceSettingsManager.PerformanceToggles.BulletParticleEffects, HandlePerformanceToggleChange);
		PerformanceSettingsManager.SubscribeToToggleEvent(PerformanceSettingsManager.PerformanceToggles.BulletHitEffects, HandlePerformanceToggleChange);

		_auraModifyStatsHandler = new AuraModifyStatsProjectileHandler(this);
	}

	/// <summary>
	/// Reads stats through _parentScript, so it must already be set, as SetupOnFired does through
	/// SetParent.
	/// </summary>
	public virtual void SyncExternalValues()
	{
		_distance = _parentScript.entity.statTable.GetFloat(EntityStatKeys.PrimaryAttackRange);

		// Lifetime is range divided by 40% of the velocity stat. Example: range 20 and
		// RangedVelocity 50 give a speed of 20 and a lifetime of 1 second. A zero velocity stat
		// yields 0, which KillAfterTime treats as killing at the end of the current frame.
		var velocity = _parentScript.entity.statTable.GetFloat(EntityStatKeys.RangedVelocity) * 0.4f;
		
		this._lifetime = velocity != 0 ? _distance/velocity : 0;

		// Any positive pierce count turns off kill-on-hit, so in OnHit's final step only the
		// environment-tag rule can still end the projectile on contact.
		_killOnHit = _parentScript.entity.statTable.GetInt(EntityStatKeys.RangedPierceCount) <= 0;

		// Applied as a multiplier on the current scale, so calling this twice in one use scales
		// twice.
		float size = _parentScript.entity.statTable.GetFloat(EntityStatKeys.PrimaryAttackSize);	
		SetProjectileScale(size);
	}

	protected virtual void OnPoolEnable()
	{
		gameObject.SetActive(true);
		// Captured here and restored in OnPoolDisable; any scaling done before this call would be
		// baked into the restored size.
		_startingScale = transform.localScale;
		if(_startAnimation != null)
		{
			for(int i = 0; i < _visualsAnimation.Count; i++)
			{
				_visualsAnimation[i].Play(AnimationUtilities.GetCachedName(_startAnimation));
			}
		}

		// The charge curve is loaded only for chargeable projectiles, and SetChargePercent reads
		// it only under the same flag.
		if(_chargeable)
		{
			_chargeScaleCurve = CurvesManager.Instance.GetProjectileChargeScaleValue(_chargeScaleCurveType);
		}
		_overheatScaleCurve = CurvesManager.Instance.GetProjectileOverheatScaleValue(_overheatCurveType);

		_startTime = Time.time;
		_dead = false;
		// Starts a self-rescheduling Invoke loop that emits a sound event every _soundWaveInterval
		// seconds until CancelInvoke in OnPoolDisable.
		if(_createSoundWaves)
		{
			Invoke("CreateSoundWavesOnInterval", _soundWaveInterval);
		}
		// Spawned effect particles are parented to the projectile so they follow it;
		// KillProjectile detaches those with ParticleKillTriggered and empties the list.
		for(int i = 0; i < _bulletEffectParticles.Count; i++)
		{
			var effectParticleObject = gameObject.InstantiatePooled(_bulletEffectParticles[i], transform.position, transform.rotation);
			effectParticleObject.transform.parent = transform;
			_instantiatedEffectParticles.Add(effectParticleObject);
		}


		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			_projectileEffects[i].OnPoolEnable(this);
		}
	}

	private void GetProjectileEffects()
	{
		_projectileEffects = GetComponentsInChildren<ProjectileEffect>();
	}

	protected virtual void OnPoolDisable()
	{
		// Ends the sound wave loop along with any other pending Invoke on this component.
		CancelInvoke();
		if(_curTriggerObj)
		{
			gameObject.DestroyPooled(_curTriggerObj);
			_curTriggerObj = null;
		}
		transform.localScale = _startingScale;
		if(_hitTargets.Count > 0)
		{
			_hitTargets.Clear();
		}
		_killPending = false;	
		// The counters live on the HitTagTarget entries, so they must be zeroed here for the next
		// use to play entity-hit sounds again.
		for (int i = 0; i < _hitTagTargets.Length; i++)
		{
			_hitTagTargets[i]._hitSoundsCreated = 0;
		}


		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			_projectileEffects[i].OnPoolDisable();
		}

		// Undoes ScaleParticles: multiplying by the accumulated divisor returns each start size to
		// its pre-scaling value. Example: scales of 2 then 1.5 make the divisor 1/3, so a start
		// size that grew from 1 to 3 goes back to 1. Only _particlesToScale is reverted.
		if (_revertParticleStartSizeDivisor > 0)
		{	
			for (int i = 0; i < _particlesToScale.Count; i++)
			{		
				ParticleSystem.MainModule newMain = _particlesToScale[i].main;
				newMain.startSizeMultiplier = _particlesToScale[i].main.startSizeMultiplier * _revertParticleStartSizeDivisor;
			}
		}
		_revertParticleStartSizeDivisor = -1f;
	}

	#region Initial Functions

	public virtual void OnDestroy()
	{
		// Skipped while the application is quitting; otherwise removes the toggle handlers.
		if(ApplicationStatusManager.ApplicationHasQuit)
		{
			return;
		}
		PerformanceSettingsManager.UnsubscribeFromToggleEvent(PerformanceSettingsManager.PerformanceToggles.BulletParticleEffects, HandlePerformanceToggleChange);
		PerformanceSettingsManager.UnsubscribeFromToggleEvent(PerformanceSettingsManager.PerformanceToggles.BulletLights, HandlePerformanceToggleChange);
		PerformanceSettingsManager.UnsubscribeFromToggleEvent(PerformanceSettingsManager.PerformanceToggles.BulletHitEffects, HandlePerformanceToggleChange);
	}
	#region Sound Effects
	private void CreateSoundWaves()
	{
		_createSoundWaves = true;
	}

	/// <summary>
	/// Emits a wave at the current position, then schedules itself again, so the loop runs until
	/// the Invoke is cancelled.
	/// </summary>
	private void CreateSoundWavesOnInterval()
	{
		var position = transform.position;

		CreateSoundWaves(position, _parent, _soundWaveRadius);
		Invoke("CreateSoundWavesOnInterval", _soundWaveInterval);
	}

	private void CreateSoundWaves(Vector3 position, GameObject parent, float soundWaveRadius)
	{
		// Broadcasts a MajorSound CYEvent carrying the position, the parent and the radius;
		// CYEventManager handles delivery.
		var majorSoundEvent = new CYEvent("MajorSound", position, parent, null, null, 0f, soundWaveRadius);
		CYEventManager.Send(majorSoundEvent, null);
	}

	#endregion
	private IEnumerator PlayDeathAnimationAfterTime(float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		PlayDeathAnimation();
	}

	protected virtual void PlayDeathAnimation()
	{
		// Each trail's widths and time follow the x scale of the first animated visual while the
		// death animation plays; with no visuals no trail coroutine starts.
		if(_visualsAnimation.Count > 0)
		{
			for(int i = 0; i < _trailRenderers.Length; i++)
			{
				StartCoroutine(ReduceTrailRendererScale(_trailRenderers[i], _visualsAnimation[0].transform));
			}
		}
		for(int i = 0; i < _visualsAnimation.Count; i++)
		{
			_visualsAnimation[i].Play(AnimationUtilities.GetCachedName(_deathAnimation));
		}
	}

	/// <summary>
	/// Values are recomputed from the widths captured at start rather than multiplied each frame,
	/// so they track the scale without drift. Example: start width 0.4 at scale 0.5 gives 0.2. The
	/// loop ends once the trail is disabled.
	/// </summary>
	private IEnumerator ReduceTrailRendererScale(TrailRenderer trail, Transform scaledTransform)
	{
		float initialStartWidth = trail.startWidth;
		float initialEndWidth = trail.endWidth;
		float initialTime = trail.time;

		while(trail.enabled)
		{
			trail.startWidth = initialStartWidth * scaledTransform.localScale.x;
			trail.endWidth = initialEndWidth * scaledTransform.localScale.x;
			trail.time = initialTime * scaledTransform.localScale.x;
			yield return null;
		}
	}

	/// <summary>
	/// A positive lifetime waits that many seconds; a negative one waits until the projectile
	/// leaves the screen buffer, then OutOfBoundsKillDelay more; zero kills right after the first
	/// end of frame. The _dead check skips the kill when another path already ended this use.
	/// </summary>
	protected IEnumerator KillAfterTime(float lifetime)
	{
		yield return new WaitForEndOfFrame();
		if(lifetime > 0)
		{
			yield return new WaitForSeconds(lifetime);
		}
		while(lifetime < 0f && ProjectileIsVisible())
		{
			yield return new WaitForEndOfFrame();
		}
		if(lifetime < 0f)
		{
			yield return new WaitForSeconds(OutOfBoundsKillDelay);
		}

		if (_dead)
		{
			yield break;
		}
		
		KillProjectile(null);
	}

	#endregion

	/// <summary>
	/// Must come after Awake, since it walks _projectileEffects; it also spawns the sensor trigger
	/// for the new parent.
	/// </summary>
	public void SetParent(GameObject parent, ProjectileWeaponModule parentScript = null)
	{
		_parent = parent;
		_parentScript = parentScript;
		SetupSensorTrigger();
		
		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			_projectileEffects[i].OnSetParent(this);
		}
	}

	protected virtual void SetupSensorTrigger()
	{
		if(_sensorTriggerObject)
		{
			// Spawned at the particle spawn point when one is set, and given the opposite of the
			// current Rigidbody velocity, or zero without a Rigidbody.
			_curTriggerObj = gameObject.InstantiatePooled(_sensorTriggerObject, _particlesSpawnPoint?_particlesSpawnPoint.position:transform.position, Quaternion.identity);
			_curTriggerObj.GetComponent<SensorActivatedEvent>().Initialize(_parent, transform, GetComponent<Rigidbody>() ? -GetComponent<Rigidbody>().velocity : Vector3.zero);
		}
	}

	internal void SetEnabledOnDeathEffects(bool state)
	{
		_playOnDeathEffects = state;
	}

	public virtual void KillProjectile(GameObject hitObject = null)
	{
		// Objects tagged permeableObject never end the projectile, and any call after _dead is set
		// does nothing, so every death path funnels through a single run.
		if(_dead || (hitObject != null && CYTagsManager.CheckTag(hitObject, "permeableObject")))
		{
			return;
		}
		_dead = true;
		// The longest OnDeath duration among the ProjectileEffects decides how long the object
		// stays before pooling; with death effects disabled it is zero.
		float deathAnimDelay = 0;
		if (_playOnDeathEffects)
		{
			deathAnimDelay = PlayDeathEffects();
		}

		for(int i = 0; i < _instantiatedEffectParticles.Count; i++)
		{
			var instantiatedEffect = _instantiatedEffectParticles[i];
			ParticleKillTriggered particleKillTrigger = instantiatedEffect.GetComponent<ParticleKillTriggered>();
			if(particleKillTrigger)
			{
				instantiatedEffect.transform.parent = null;//so it doesn't follow projectile
				particleKillTrigger.Trigger();
			}
		}
		_instantiatedEffectParticles.Clear();

		GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDestroyedEvent>.NewObject().Init(this, hitObject, gameObject.GetInstanceID()));

		if(ObjectInfoManager.LogInfo)
		{
			if (hitObject)
			{
				ObjectInfoManager.Instance.AddInfoItem(hitObject.transform.GetRootParent().gameObject, 
					new ObjectInfoItem(string.Format("Hit by {0} - F:{1}", gameObject.name, Time.frameCount), 3));
			}
			else
			{
				ObjectInfoManager.Instance.AddInfoItem(gameObject,
					new ObjectInfoItem(string.Format("{0} did no damage - F:{1}", gameObject.name, Time.frameCount), 3));
			}
		}
		
		// A zero delay becomes -1, which DelayDeath reads as waiting only until end of frame.
		if(deathAnimDelay > 0f)
		{
			StartCoroutine(DelayDeath(deathAnimDelay));
		}
		else
		{
			StartCoroutine(DelayDeath(-1f));
		}
	}

	private IEnumerator DelayDeath(float delay)
	{
		if(delay < 0f)
		{
			yield return new WaitForEndOfFrame();
		}
		else
		{
			yield return new WaitForSeconds(delay);
		}
		// Deactivates before DestroyPooled returns the object to the pool.
		gameObject.SetActive(false);
		gameObject.DestroyPooled(gameObject);

	}

	public float PlayDeathEffects()
	{
		// Every effect's OnDeath runs; the result is the largest duration, or 0 when there are no
		// effects or all return 0 or less.
		float maxDeathAnimDuration = 0;
		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			maxDeathAnimDuration = Mathf.Max(maxDeathAnimDuration, _projectileEffects[i].OnDeath());
		}
		return maxDeathAnimDuration;
	}

	protected void OnTriggerEnter(Collider otherCollider)
	{
		OnHit(otherCollider);
	}

	protected virtual void OnHit(Collider otherCollider, bool impactDataFresh = false)
	{

		var otherTransform = otherCollider.transform;

		// The owner check passes true, so only a player-owned projectile ignores its owner here;
		// sibling projectiles from the same parent are always skipped.
		if (IsSiblingProjectile(otherTransform) || IsParent(otherTransform, true))
		{
			return;
		}

		// The damage interface is looked up on the collider first and on its root as a fallback;
		// when found on the collider, its rootParent becomes the object used for tag checks and
		// hit bookkeeping.
		var otherInterface = otherCollider.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		GameObject otherObjParent = otherTransform.GetRootParent().gameObject;
	    GameObject localOtherObjParent = otherInterface != null ? otherInterface.rootParent : otherObjParent;

		if (otherInterface == null && localOtherObjParent != null)
		{
			otherInterface = otherObjParent.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		}

		if (IgnoreTag(localOtherObjParent))
		{
			return;
		}

		// Checks run left to right and stop at the first true. Several act when true:
		// TryDestroyBullets kills the projectile, TryRefractOffPrismObject turns it,
		// IsDamageColliderDisabled sends an event and TryReflectOffShockback bounces it, so
		// reordering changes which reaction wins.
		if (_dead ||
		    HasHitTargetWithinTimeout(localOtherObjParent) ||
		    TryDestroyBullets(otherCollider, localOtherObjParent) ||
		    TryRefractOffPrismObject (otherCollider, localOtherObjParent) ||
		    (otherInterface == null && CYTagsManager.CheckTag(localOtherObjParent, "entity")) ||
		    CYTagsManager.CheckTag(localOtherObjParent, "sensorEventTrigger") ||
		    CYTagsManager.CheckTag(localOtherObjParent, "nonProjectileBlocking") ||
		    (CYTagsManager.CheckTag (gameObject, "triggerProjectile") && CYTagsManager.CheckTag (localOtherObjParent, "triggerProjectile")) ||
		    IsDamageColliderDisabled (otherInterface) ||
		    TryReflectOffShockback (otherInterface, localOtherObjParent, otherCollider))
		{
			return;
		}

		// impactDataFresh lets callers that already filled _lastHitImpactPoint skip the raycasts;
		// GetImpactData as written never returns false, so this branch does not drop hits.
		if (!impactDataFresh && !GetImpactData(otherCollider, otherTransform))
		{
			return;
		}

		// At this point, the projectile has hit the target parent
		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			if (!_projectileEffects[i].OnImpact(localOtherObjParent, otherInterface, _lastHitImpactPoint, otherCollider))
			{
				return; // Effect has cancelled out the hit, processing no longer needed
			}
		}

		// Recorded only after every effect accepted the hit, so a cancelled hit can happen again
		// on a later contact.
		AddHitTarget(localOtherObjParent);

		GameObject objHit = otherCollider.gameObject;

		if (!_dead && _createHitEffectsOnCollision)
		{
			CreateObjectHitEffects(objHit, localOtherObjParent, _lastHitImpactPoint);
		}

		// Can we kill the projectile?
		if((_killOnHit && ((1 << localOtherObjParent.layer) & dontKillOnHitMask.value) == 0) ||
		   (_killOnHitEnvironment && CYTagsManager.CheckTag (localOtherObjParent, "environment")))
		{
			// Do we care if the damage target is damageable?
			if (otherInterface == null || otherInterface.canBeDamaged)
			{
				// Targets whose interface reports canBeDamaged false do not stop the projectile;
				// objects without the interface do.
				KillProjectile(objHit);
			}
		}
    }

	protected virtual bool HasHitTargetWithinTimeout(GameObject otherObjParent)
	{
		// The base version has no timer: any root already in the set is skipped until
		// OnPoolDisable clears it. Subclasses can override this together with AddHitTarget.
		return _hitTargets.Contains(otherObjParent);
	}

	protected virtual void AddHitTarget(GameObject otherObjParent)
	{
		_hitTargets.Add(otherObjParent);
	}

	private bool IgnoreTag(GameObject otherObjParent)
	{
		// True as soon as any tag in _ignoredTags is on the root; an empty list ignores nothing.
		for(int i = 0; i < _ignoredTags.Count; i++)
		{
			if(CYTagsManager.CheckTag(otherObjParent, _ignoredTags[i]))
			{
				return true;
			}
		}
		return false;
	}

	private bool IsDamageColliderDisabled(IDamageCollider otherDamageReceiver)
	{
		// Passes the travel direction so the receiver can refuse damage by direction; a refusal is
		// reported as a ColliderDisabled interaction and ends hit processing.
		if (otherDamageReceiver != null && !otherDamageReceiver.CanReceiveDamage(GetDirection()))
		{
			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileColliderInteractionEvent>.NewObject().Init(this, otherDamageReceiver, gameObject.GetInstanceID(), ProjectileColliderInteractionEvent.InteractionType.ColliderDisabled));
			return true;
		}

		return false;
	}

	private Vector3 GetDirection()
	{
		// Uses the normalized Rigidbody velocity when a body exists, otherwise the transform's
		// forward.
		return GetComponent<Rigidbody>() != null ? GetComponent<Rigidbody>().velocity.normalized : transform.forward;
	}

	/// <summary>
	/// Colliders tagged redirects send the projectile along the deflector's facing. Ownership moves
	/// to the deflector only for non-player projectiles, which also restores collision with the old
	/// owner's body; the deflector is recorded as hit first.
	/// </summary>
	protected virtual bool TryRedirectOffMeleeAttack(Collider otherCollider, GameObject otherObjParent)
	{
		if(CYTagsManager.CheckTag(otherCollider.gameObject, "redirects") && !ignoreRefractors)
		{
			AddHitTarget(otherObjParent);
			if(!CYTagsManager.CheckTag(_parent, "player"))
			{
				_parent = otherObjParent;
				RestoreCollisionWithParent();
			}
			AimedRedirect(otherCollider, otherObjParent.transform);

		    AudioSourceManager.PlayClipAtPoint(_reflectSound, transform.position);

			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDeflectedEvent>.NewObject().Init(ProjectileDeflectedEvent.DeflectionType.Reflected, this, otherCollider, otherObjParent));
			return true;
		}
		return false;
	}
	/// <summary>
	/// Same flow as the redirect path but for colliders tagged reflects; the new course comes from
	/// AimedPseudoReflect and keeps the current speed.
	/// </summary>
	protected virtual bool TryReflectOffMeleeAttack(Collider otherCollider, GameObject otherObjParent)
	{
		if(CYTagsManager.CheckTag(otherCollider.gameObject, "reflects") && !ignoreRefractors)
		{
			AddHitTarget(otherObjParent);
			if(!CYTagsManager.CheckTag(_parent, "player"))
			{
				_parent = otherObjParent;
				RestoreCollisionWithParent();
			}
			AimedPseudoReflect(otherCollider, otherObjParent.transform);

			AudioSourceManager.PlayClipAtPoint(_reflectSound, transform.position);

			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDeflectedEvent>.NewObject().Init(ProjectileDeflectedEvent.DeflectionType.Reflected, this, otherCollider, otherObjParent));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Any root tagged refracts consumes the hit and reports a Prism deflection, whether or not the
	/// projectile turns.
	/// </summary>
	private bool TryRefractOffPrismObject(Collider otherCollider, GameObject otherObjParent)
	{
		if(CYTagsManager.CheckTag(otherObjParent, "refracts"))
		{
			var bubble = otherObjParent.GetComponent<Bubble>();

			if(!ignoreRefractors)
			{
				if (bubble)
				{
					bubble.SetRefracting();
				}

				// Turns about the vertical axis by an angle sampled from _bulletRefractCurve at a
				// random input, then points the velocity along the new forward at unchanged speed.
				transform.Rotate(new Vector3(0f, CurvesManager.Instance._bulletRefractCurve.Evaluate(Random.value), 0f));

				var rigidbody = GetComponent<Rigidbody>();
				if (rigidbody)
				{
					rigidbody.velocity = transform.forward * GetComponent<Rigidbody>().velocity.magnitude;
				}
			}
			else if (bubble)
			{
				// Projectiles flagged ignoreRefractors keep their course and pop a bubble instead
				// of refracting through it.
				bubble.Pop();
			}

			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDeflectedEvent>.NewObject().Init(ProjectileDeflectedEvent.DeflectionType.Prism, this, otherCollider, otherObjParent));
			return true;
		}

		return false;
	}

	protected virtual bool TryReflectOffShockback(IDamageCollider otherDamageReceiver, GameObject otherObjParent, Collider otherCollider)
	{
		// Only a DamageCollider with CanReflect parries. Unlike the melee paths, ownership always
		// moves to the parrying root, and the bounce uses the surface normal from freshly computed
		// impact data.
		if(otherDamageReceiver != null && otherDamageReceiver is DamageCollider && (otherDamageReceiver as DamageCollider).CanReflect)
		{
			AddHitTarget(otherObjParent);
			_parent = otherObjParent;
			RestoreCollisionWithParent();
			AccurateReflect(otherCollider, otherObjParent, true);

			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDeflectedEvent>.NewObject().Init(ProjectileDeflectedEvent.DeflectionType.Parried, this, otherCollider, otherObjParent));
			
			// Play the deflect juice on the droid doing the parrying
			(otherDamageReceiver as DamageCollider).PlayDroidEffect(DroidAbilityType.DeflectProjectile);

			return true;
		}
		return false;
	}

	protected virtual bool TryDestroyBullets(Collider otherCollider, GameObject otherObjParent)
	{
		// Colliders tagged destroysBullet end the projectile at its own position, with the first
		// _hitTagTargets entry replacing the default for this and later fallback lookups; the
		// projectile passes itself as hitObject to KillProjectile.
		if(CYTagsManager.CheckTag(otherCollider.gameObject, "destroysBullet"))
		{
			if(_hitTagTargets.Length > 0)
			{
				_defaultHitTagTarget = _hitTagTargets[0];
			}
			CreateObjectHitEffects(otherCollider.gameObject, otherCollider.gameObject, transform.position);
			KillProjectile(gameObject);
			return true;
		}
		return false;
	}
	protected virtual void RestoreCollisionWithParent()
	{
		// _parentScript is cleared even when the body check fails, so later calls here do nothing
		// and anything reading _parentScript afterwards must handle null.
		if(_parentScript && _parentScript.entity && _parentScript.entity.body)
		{
			_parentScript.entity.body.RestoreCollisionWithBody(gameObject.GetComponentInChildren<Collider>());
		}
		_parentScript = null;
	}

	private void AimedRedirect(Collider otherCollider, Transform otherTransform)
	{
		// Speed becomes the fired muzzle velocity times _redirectVelocityScalar, not the current
		// speed. Example: fired at 30 with a scalar of 1.5, it leaves at 45 along the deflector's
		// forward. Without a Rigidbody nothing changes.
		if(!GetComponent<Rigidbody>())
		{
			return;
		}

		transform.forward = otherTransform.forward;
		
		GetComponent<Rigidbody>().velocity = transform.forward * _firedVelocity *_redirectVelocityScalar;

		_parent = otherTransform.gameObject;

		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		foreach(var collider in colliders)
		{
			//NOTE: The below is a hack to fix a bug where reflected projectiles don't hit their target,
			//because their collider/rigidbody wasn't updated yet, so it was actually in the wrong position.
			//This just disables/reenables the collider/rigidbody so it's updated, hopefully not horribly
			//impacting performance.
			collider.enabled = false;
			collider.enabled = true;
		}
	}

	private void AimedPseudoReflect(Collider otherCollider, Transform otherTransform)
	{
		if(!GetComponent<Rigidbody>())
		{
			return;
		}

		// The new direction is the normalized midpoint of the deflector's facing and the direction
		// from the deflector to the projectile, both flattened to XZ. Example: facing (1,0) and
		// offset (0,1) average to (0.5,0.5), which normalizes to about (0.71,0.71), a 45-degree
		// course.
		var targetForward = otherTransform.forward;
		var targetForwardPlanar = new Vector2(targetForward.x, targetForward.z).normalized;

		var bulletDirection = transform.position - otherTransform.position;
		var bulletDirectionPlanar = (Vector3) new Vector2(bulletDirection.x, bulletDirection.z).normalized;

		var newForwardPlanar = Vector2.Lerp(targetForwardPlanar, bulletDirectionPlanar, 0.5f).normalized;

		var newForward = new Vector3(newForwardPlanar.x, 0, newForwardPlanar.y);

		transform.forward = newForward;

		GetComponent<Rigidbody>().velocity = newForward * GetComponent<Rigidbody>().velocity.magnitude;

		//NOTE: The below is a hack to fix a bug where reflected projectiles don't hit their target,
		//because their collider/rigidbody wasn't updated yet, so it was actually in the wrong position.
		//This just disables/reenables the collider/rigidbody so it's updated, hopefully not horribly
		//impacting performance.
		var colliders = gameObject.GetComponentsInChildren<Collider>();
		foreach (var thisCollider in colliders)
		{
			thisCollider.enabled = false;
			thisCollider.enabled = true;
		}
	}

	public virtual void AccurateReflect(Collider otherCollider, GameObject otherObjParent, bool refreshImpactData = true)
	{
		// Needs a Rigidbody and a known normal; without a normal the projectile keeps its course
		// and no sound plays.
		if(!GetComponent<Rigidbody>())
		{
			return;
		}

		if (refreshImpactData)
		{
			GetImpactData(otherCollider, otherCollider.transform, true);
		}

		if(_lastHitImpactNormal != null)
		{
			var newVector = GetReflectVector(GetComponent<Rigidbody>().velocity, _lastHitImpactNormal.Value);
			// The 2D result maps x to x and y to z, keeping the projectile on the XZ plane at its
			// old speed.
			transform.forward = new Vector3(newVector.x, 0, newVector.y);
			GetComponent<Rigidbody>().velocity = transform.forward * GetComponent<Rigidbody>().velocity.magnitude;
		
            AudioSourceManager.PlayClipAtPoint(_reflectSound, transform.position);
		}
	}

	public Vector2 GetReflectVector(Vector3 myVelocity, Vector3 impactNormal)
	{
		// Mirror reflection r = v - 2(v·n)n of the flattened, normalized velocity about the
		// flattened normal. Example: v (1,0) against n (-1,0) gives a dot of -1 and r = (1,0) -
		// (2,0) = (-1,0), a straight bounce back.
		Vector2 vector = new Vector2(myVelocity.x, myVelocity.z).normalized;
		Vector2 normal = new Vector2(impactNormal.x, impactNormal.z).normalized;

		float dotProduct = Vector2.Dot(vector, normal);

		return vector - 2 * dotProduct * normal;
	}

	private bool GetImpactData(Collider otherCollider, Transform otherTransform, bool forceDetailedImpact = false)
	{
		// Only need to calculate impact data when we're going to spawn detailed impact effects, or explicitly told to
		if (_detailedCollisionImpact || forceDetailedImpact)
		{
			// Try to get better impact data with a few detailed raycast methods
			for (int attemptNum = 0; attemptNum < _kMaxImpactDataGenerationAttempts; attemptNum++)
			{
				// First try using the bullet's forward. This is good for hitscan-ish bullets
				_cachedRay.origin = transform.position;
				// Each retry moves the ray start back along the travel line: attempts 0, 1 and 2
				// start 0, 10 and 20 units behind, so the ray can begin outside a collider the
				// projectile has already entered.
				if (attemptNum > 0)
				{
					_cachedRay.origin += attemptNum * -transform.forward * _kImpactDataGenerationWalkbackDistance;
				}
				_cachedRay.direction = transform.forward;
				if (otherCollider.Raycast(_cachedRay, out _cachedRaycastHit, _kDetailedRaycastLength))
				{
					_lastHitImpactPoint = _cachedRaycastHit.point;
					_lastHitImpactNormal = _cachedRaycastHit.normal;
					return true;
				}
			}

			for (int attemptNum = 0; attemptNum < _kMaxImpactDataGenerationAttempts; attemptNum++)
			{
				// Next try shooting toward the center of the other collider
				_cachedRay.origin = transform.position;
				if (attemptNum > 0)
				{
					_cachedRay.origin += attemptNum * -transform.forward * _kImpactDataGenerationWalkbackDistance;
				}
				// Second pass aims each ray at the center of the collider's accurate bounds, for
				// contacts that the ray along forward misses.
				_cachedRay.direction = ColliderHelpers.GetAccurateBounds(otherCollider).center - _cachedRay.origin;
				if (otherCollider.Raycast(_cachedRay, out _cachedRaycastHit, _kDetailedRaycastLength))
				{
					_lastHitImpactPoint = _cachedRaycastHit.point;
					_lastHitImpactNormal = _cachedRaycastHit.normal;
					return true;
				}
			}

			// When all six rays miss, the flag is cleared so the recursive call takes the simple
			// branch instead of recursing again, then restored. The point becomes the spawn point
			// or position, and the normal is the reverse of the last center-aimed ray.
			var oldDetailedCollisionImpact = _detailedCollisionImpact;
			_detailedCollisionImpact = false;
			var success = GetImpactData(otherCollider, otherTransform, false);
			if (success)
			{
				_lastHitImpactNormal = -_cachedRay.direction;
			}
			_detailedCollisionImpact = oldDetailedCollisionImpact;

			return success;
		}
		else
		{
			// Simple path: no surface data, only the particle spawn point or the projectile
			// position, and it always reports success.
			_lastHitImpactPoint = (_particlesSpawnPoint) ? (_particlesSpawnPoint.position) : (transform.position);
			_lastHitImpactNormal = null;
		}

		return true;
	}

	public bool IsSiblingProjectile(Transform other)
	{
		// Counts as a sibling when the other root's ProjectileScript has the same parent; two
		// unowned projectiles also match, since both parents are null.
		if(CYTagsManager.CheckTag(other.gameObject, "projectile"))
		{
			var otherProjectile = other.GetRootParent().GetComponent<ProjectileScript>();
			if(otherProjectile)
			{
				return otherProjectile.GetParent() == _parent;
			}
		}
		return false;
	}

	public bool IsParent(Transform other, bool onlyIfPlayer = false)
	{
		// With onlyIfPlayer, only a player-owned projectile can match. Beyond a direct match it
		// also checks the entity list reported by an Entity on the other object.
		if(_parent == null)
		{
			return false;
		}
		else if(onlyIfPlayer && !CYTagsManager.CheckTag(_parent, "player"))
		{
			return false;
		}
		else if(other.gameObject == _parent)
		{
			return true;
		}
		else
		{
			var entity = other.GetComponent<Entity>();
			if(entity != null)
			{
				var entityList = entity.GetEntityList();
				if(entityList != null)
				{
					foreach(var thisEntity in entityList)
					{
						if(thisEntity.gameObject == _parent)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	protected IEnumerator KillOnEndOfFrame(GameObject otherObjParent)
	{
		// The flag stays set until OnPoolDisable clears it.
		_killPending = true;
		yield return new WaitForEndOfFrame();
		KillProjectile(otherObjParent);
	}

	public virtual Vector3 GetParticleImpactPoint(Collision collisionData)
	{
		// First contact point flattened to y = 0.
		return new Vector3(collisionData.contacts[0].point.x, 0f, collisionData.contacts[0].point.z);
	}

	public void TakeExplosionHit()
	{
		// Ends the projectile with no hit object, which KillProjectile logs as doing no damage
		// when logging is on.
		KillProjectile(null);
	}

	protected virtual GameObject CreateObjectHitEffects(GameObject colliderHit, GameObject objHit, Vector3 impactPoint, ImpactTypes impactType = ImpactTypes.defaultImpact)
	{
		// The BulletHitEffects performance toggle suppresses all hit particles and sounds here.
		if (!_hitEffectsEnabled)
		{
			return null;
		}

		Quaternion spawnRotation = transform.rotation;
		// Particles face back along the incoming path: the rotation is turned 180 degrees about
		// up, except for pierce exits, which keep the travel direction.
		spawnRotation *= Quaternion.AngleAxis(impactType == ImpactTypes.pierceExit ? 0f : 180f, Vector3.up);

		GameObject impactParticles = null;
		bool setHitTarget = false;
		// The first entry whose tag is on the hit object wins. Entities get shield, pierce and
		// attach handling with a capped sound; other objects get the entry's plain particles, the
		// added particles and an uncapped sound.
		for(int i = 0; i < _hitTagTargets.Length; i++)
		{
			if(CYTagsManager.CheckTag(objHit, _hitTagTargets[i]._tag))
			{
				var entityHit = objHit.GetComponent<Entity>();
				if(entityHit != null)
				{
					impactParticles = GenerateImpactParticlesOnEntity(colliderHit, entityHit, impactPoint, _hitTagTargets[i],
						spawnRotation, impactType);
				}
				else
				{
					impactParticles = SpawnImpactParticles(_hitTagTargets[i]._hitParticlesObj, impactPoint, spawnRotation);
					for(int j = 0; j < _addedHitParticlesToSpawn.Count; j++)
					{
						SpawnImpactParticles(_addedHitParticlesToSpawn[j], impactPoint, spawnRotation);
					}
					PlayImpactSound (_hitTagTargets [i]._hitSound, impactPoint);
				}
				setHitTarget = true;
 				break;
			}
		}

		if(!setHitTarget)
		{
			// The default entry is used only when no tag matched and it names a hit-particle
			// content id.
			if(_defaultHitTagTarget != null && !string.IsNullOrEmpty(_defaultHitTagTarget._hitParticlesObj.contentID))
			{
				var entityHit = objHit.GetComponent<Entity>();
				if (entityHit != null)
				{
					impactParticles = GenerateImpactParticlesOnEntity(colliderHit, entityHit, impactPoint, _defaultHitTagTarget,
						spawnRotation, impactType);
				}
				else
				{
					impactParticles = SpawnImpactParticles(_defaultHitTagTarget._hitParticlesObj, impactPoint, spawnRotation);
					for(int i = 0; i < _addedHitParticlesToSpawn.Count; i++)
					{
						SpawnImpactParticles(_addedHitParticlesToSpawn[i], impactPoint, spawnRotation);
					}
					PlayImpactSound (_defaultHitTagTarget._hitSound, impactPoint);
				}
			}
		}

		// The entry's main particle object, or null when nothing was spawned or effects are off.
		return impactParticles;
	}
	private GameObject GenerateImpactParticlesOnEntity(GameObject colliderHit, Entity entityHit, Vector3 impactPoint,
		HitTagTarget hitTagTarget, Quaternion spawnRotation, ImpactTypes impactType = ImpactTypes.defaultImpact)
	{

		GameObjectReference particlesToSpawn = hitTagTarget._hitParticlesObj;
		bool attachParticlesToTarget = hitTagTarget._attachToTarget;
		bool centeredHitParticles = hitTagTarget._centerOnTarget;
		AudioClipReference soundClipToPlay = hitTagTarget._hitSound;
		// A shielded entity (shieldPercentage above zero) takes priority over the pierce variants
		// and also switches sound, attach and centering; the pierce variants swap only the
		// particles. Each swap needs a non-empty content id, otherwise the plain entry stays.
		if (entityHit.damage.shieldPercentage > 0f && !string.IsNullOrEmpty(hitTagTarget._shieldedHitParticlesObj.contentID))
		{
			particlesToSpawn = hitTagTarget._shieldedHitParticlesObj;
			attachParticlesToTarget = hitTagTarget._attachShieldHitToTarget;
			soundClipToPlay = hitTagTarget._shieldHitSound;
			centeredHitParticles = hitTagTarget._centerShieldHitOnTarget;
		}
		else if (impactType == ImpactTypes.pierceEnter && !string.IsNullOrEmpty(hitTagTarget._pierceEnterHitParticlesObj.contentID))
		{
			particlesToSpawn = hitTagTarget._pierceEnterHitParticlesObj;
		}
		else if (impactType == ImpactTypes.pierceExit && !string.IsNullOrEmpty(hitTagTarget._pierceExitHitParticlesObj.contentID))
		{
			particlesToSpawn = hitTagTarget._pierceExitHitParticlesObj;
		}

		// Centered effects spawn at the entity body position instead of the contact point;
		// attached ones are parented to the entity transform.
		Vector3 correctedImpactPoint = centeredHitParticles ? entityHit.body.position : impactPoint;

		GameObject thisParticle = SpawnImpactParticles(particlesToSpawn,
			correctedImpactPoint,
			spawnRotation,
			attachParticlesToTarget ? 
				entityHit.transform :
				null);
		for(int i = 0; i < _addedHitParticlesToSpawn.Count; i++)
		{
			SpawnImpactParticles(_addedHitParticlesToSpawn[i], 
				correctedImpactPoint,
				spawnRotation, 
				attachParticlesToTarget ? entityHit.transform : null);
		}
		// Caps entity-hit sounds at _maxObjectHitSoundsPerType per entry. The counter sits on the
		// entry and is reset when the projectile returns to the pool.
		if(hitTagTarget._hitSoundsCreated < _maxObjectHitSoundsPerType)
		{
			hitTagTarget._hitSoundsCreated++;
			PlayImpactSound(soundClipToPlay, correctedImpactPoint);
		}

		// Unlike the sound, the MajorSound event is sent on every entity hit.
		CreateSoundWaves(correctedImpactPoint, _parent, _soundWaveRadius);

		return thisParticle;
	}

	protected GameObject SpawnImpactParticles(GameObject particlesToSpawn, Vector3 spawnPoint, Quaternion spawnRotation, Transform spawnParent = null)
	{
		// A null prefab spawns nothing and returns null; a null parent leaves the spawned object
		// unparented.
		if(particlesToSpawn != null)
		{
			GameObject newParticle = gameObject.InstantiatePooled(particlesToSpawn, spawnPoint, spawnRotation);
			newParticle.transform.parent = spawnParent;
			return newParticle;
		}
		return null;
	}

	protected void PlayImpactSound(AudioClipCollection clipToPlay, Vector3 impactPoint)
	{
		if(clipToPlay != null)
		{
			AudioSourceManager.PlayClipAtPoint(clipToPlay, impactPoint);
		}
	}

	public GameObject GetParent()
	{
		return _parent;
	}

	public void SetChargePercent(float chargePercent)
	{
		// Relies on OnPoolEnable having loaded _chargeScaleCurve. Effects are detached around
		// SetProjectileScale so the transform scale does not reach them, while ScaleParticles
		// still scales their particle start sizes.
		if(_chargeable)
		{
			_chargePercent = chargePercent; 
			
			float chargeScale = _chargeScaleCurve.Evaluate(chargePercent);

			for (int i = 0; i < _projectileEffects.Length; i++)
			{
				_projectileEffects[i].SetChargePercent(chargePercent, chargeScale);
			}

			for(int i = 0; i < _instantiatedEffectParticles.Count; i++)
			{
				_instantiatedEffectParticles[i].transform.parent = null;//so it doesn't scale with projectile
			}

			SetProjectileScale(chargeScale);

			for(int i = 0; i < _instantiatedEffectParticles.Count; i++)
			{
				_instantiatedEffectParticles[i].transform.parent = transform;
			}
		}
	}

	public void SetOverheatPercent(float overheatPercent)
	{
		// No chargeable check here, and each call multiplies the current scale again, so calls
		// compound: two calls whose curve gives 1.2 leave the projectile 1.44 times its size until
		// OnPoolDisable restores _startingScale.
		float chargeScale = _overheatScaleCurve.Evaluate(overheatPercent);
		
		for (int i = 0; i < _projectileEffects.Length; i++)
		{
			_projectileEffects[i].SetOverheatPercent(overheatPercent, chargeScale);
		}

		SetProjectileScale(chargeScale);
	}

	private void SetProjectileScale(float scaleModifier)
	{
		ScaleParticles(scaleModifier);

		ScaleTrailRenderers(scaleModifier);

		BoxCollider boxCollider = GetComponent<BoxCollider>();
		if(boxCollider)
		{
			Vector2 adjustedModifier = Vector2.one;
			// Resizes the collider so only its core grows with the transform while the buffer
			// keeps the same world size. Example: size 2, core 1, buffer 1, modifier 2 gives 1 -
			// (2 - 1)/4 = 0.75, a local size of 1.5 that the doubled scale turns into 3, the
			// core's 2 plus the buffer's 1.
			adjustedModifier.x = 1f - ((_colliderBuffer.x * scaleModifier) - _colliderBuffer.x) / ((boxCollider.size.x * scaleModifier));
			adjustedModifier.y = 1f - ((_colliderBuffer.y * scaleModifier) - _colliderBuffer.y) / ((boxCollider.size.z * scaleModifier));

			Vector3 newColliderSize = boxCollider.size;
			newColliderSize.x *= adjustedModifier.x;
			newColliderSize.z *= adjustedModifier.y;
			boxCollider.size = newColliderSize;
		}

		transform.localScale *= scaleModifier;
	}

	private void ScaleTrailRenderers(float scaleModifier)
	{
		// Trail time grows by the same factor as width, so a larger projectile also leaves a
		// longer-lasting trail.
		float timeScalar = scaleModifier;

		for(int i = 0; i < _trailRenderers.Length; i++)
		{
			var trail = _trailRenderers[i];

			trail.startWidth *= scaleModifier;
			trail.endWidth *= scaleModifier;
			trail.time *= timeScalar;
		}
	}

	private void ScaleParticles(float scaleModifier)
	{
		// Only _particlesToScale feeds the revert divisor; spawned effect particles are scaled
		// below but not tracked for reverting.
		if(_particlesToScale.Count > 0)
		{
			if (_revertParticleStartSizeDivisor < 0f)
			{
				_revertParticleStartSizeDivisor = 1f;
			}
 			_revertParticleStartSizeDivisor *= (1f/scaleModifier);
		}

		for (int i = 0; i < _particlesToScale.Count; i++)
		{		
			ParticleSystem.MainModule newMain = _particlesToScale[i].main;
			newMain.startSizeMultiplier = _particlesToScale[i].main.startSizeMultiplier * scaleModifier;
		}
		for(int i = 0; i < _instantiatedEffectParticles.Count; i++)
		{
			var particlesList = _instantiatedEffectParticles[i].GetComponentsInChildren<ParticleSystem>();
			for(int j = 0; j < particlesList.Length; j++)
			{		
				ParticleSystem.MainModule newMain = particlesList[j].main;
				newMain.startSizeMultiplier = particlesList[j].main.startSizeMultiplier * scaleModifier;
			}
		}
	}

	private bool ProjectileIsVisible()
	{
		return ProjectileWithinScreenBuffer();
	}

	private bool ProjectileWithinScreenBuffer()
	{
		// Visible means the squared offset past the screen edge reported by TrackableObjectManager
		// is under 100, that is within 10 units.
		var worldPoint = transform.position.ToVector2().ToVector3();
		var viewportPoint = (Vector2)GameCameraManager.GetGameCameraController().primaryCamera.WorldToViewportPoint(worldPoint);
		var distanceFromScreenEdge = TrackableObjectManager.Instance.GetDistanceFromScreenEdge(worldPoint, ref viewportPoint);
		var inView = distanceFromScreenEdge.sqrMagnitude < _kOffscreenBufferDistSqr;
		return inView;
	}

	public void HandlePerformanceToggleChange(PerformanceSettingsManager.PerformanceToggles toggleType, bool toggleActive)
	{
		// Only the hit-effect and particle toggles are handled; any other toggle type is ignored.
		switch (toggleType)
		{
			case PerformanceSettingsManager.PerformanceToggles.BulletHitEffects:
				EnableHitEffects (toggleActive);
				break;
			case PerformanceSettingsManager.PerformanceToggles.BulletParticleEffects:
				SetParticleSystemsActive(toggleActive);
				break;
		}
	}

	public virtual float GetLifetime ()
	{
		// Example: base lifetime 2 and scalar 1.5 give 3 seconds.
		return _lifetime * _lifetimeScalar;
	}

	public float GetTimeSinceStart()
	{
		return Time.time - _startTime;
	}

	protected void SetLifetime(float lifetime)
	{
		// The death animation starts so that it ends at the lifetime mark, and the lifetime is
		// raised to at least the animation length. Example: lifetime 2 with a 0.5 animation starts
		// it at 1.5 and kills at 2; lifetime 0.3 kills at 0.5. A zero or negative lifetime skips
		// the animation.
		if(lifetime > 0 && _deathAnimation != null)
		{
			StartCoroutine(PlayDeathAnimationAfterTime(lifetime - _deathAnimation.length));
			lifetime = Mathf.Max(lifetime, _deathAnimation.length);
		}
		StartCoroutine(KillAfterTime(lifetime));
	}

	public void SetupOnFired(GameObject parent, float muzzleVelocity, 
		ProjectileWeaponModule parentScript = null,
		Transform muzzlePoint = null)
	{
		// Order matters: SetParent supplies _parentScript for SyncExternalValues, which sets
		// _lifetime before SetLifetime reads it. The base SyncExternalValues dereferences
		// _parentScript, so parentScript can be left null only when a subclass overrides it.
		// _defaultVelocity is what ResetMovementSpeed later restores.
		SetParent(parent, parentScript);
		_firedVelocity = muzzleVelocity;
		_defaultVelocity = muzzleVelocity;
		_mountMuzzlePoint = muzzlePoint;
		
		SyncExternalValues();
		TryMountToMuzzlePoint();
		SetLifetime(GetLifetime());
	}

	protected virtual void TryMountToMuzzlePoint ()
	{
		// Mounted projectiles follow the muzzle as children and lose their Rigidbody, after which
		// the reflect and redirect methods return early and GetDirection uses transform.forward.
		if(_mountMuzzlePoint != null)
		{
			transform.parent = _mountMuzzlePoint;
			if(GetComponent<Rigidbody>())
			{
				Destroy(GetComponent<Rigidbody>());
			}
		}
	}

	private void SetParticleSystemsActive(bool active)
	{
		// Acts only on a change of state, switching the game objects of the particle systems found
		// in Awake.
		if(active != _particleSystemsEnabled)
		{
			foreach(var particle in _particleSystems)
			{
				particle.gameObject.SetActive(active);
			}
			_particleSystemsEnabled = active;
		}
	}

	private void EnableHitEffects (bool enabled)
	{
		_hitEffectsEnabled = enabled;
	}

	public void OnAddMovementSpeedAura(float auraMovementSpeedModifier)
	{
		// Modifiers multiply into the running total and into the current velocity. Example: auras
		// of 0.5 then 0.8 leave a total of 0.4 and 40% of the speed.
		_auraMovementSpeedModifier *= auraMovementSpeedModifier;
		Rigidbody body = gameObject.GetComponent<Rigidbody>();
		if(body != null)
		{
			body.velocity *= auraMovementSpeedModifier;
		}
	}
	
	public void ResetMovementSpeed()
	{
		// Sets the speed back to the muzzle velocity along forward, dropping aura and redirect
		// scaling; the running modifier is reset only when a Rigidbody exists.
		Rigidbody body = gameObject.GetComponent<Rigidbody>();
		if(body != null)
		{
			body.velocity = transform.forward * _defaultVelocity;
			_auraMovementSpeedModifier = 1f;
		}
	}
}
