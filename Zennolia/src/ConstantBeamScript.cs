/*
 * A beam that stays on, built on the base laser. After a pool enable, a coroutine re-runs the beam
 * every beamRecalculateInterval seconds; with an interval of zero, FixedUpdate re-runs it every
 * physics step instead. Each run stretches pooled beam particle objects to the beam's current
 * length. Impact effects are kept per target and reused between runs: active effects are marked
 * unused, hits move them back, and leftovers are killed. Per-target damage timestamps are passed
 * between this beam and its reflected child beam. KillProjectile and OnDestroy tear down the
 * particles, the parent's rotation drag and the static beam count.
 */
using System.Collections.Generic;
using CustomBase;
using UnityEngine;
using static CustomExtensions.EntityGameObjectExtensions;
using static CustomExtensions.ObjectPoolExtensions;

public class ConstantBeamScript : InstantLaserScript
{
	/// <summary>
	/// Prefabs only; the first activation makes one pooled instance of each and stretches it along
	/// local z to the beam length.
	/// </summary>
	public List<GameObject> _beamParticles = new List<GameObject>();
	public AnimationClip _loopAnimation;
	public bool _requiresActiveAbility;
	public bool _applyRotationDragToParent;
	public float beamRecalculateInterval = 0.1f;
	public float damageIntervalPerObject = 0.5f;
	public float _minRotationDrag;
	public float _maxRotationDrag;

	/// <summary>
	/// Shared by all beams; teardown here counts it down only while the parent entity is set.
	/// </summary>
	static public int NumActiveConstantBeams {get; set;}

	List<GameObject> _currBeamParticles;
	/// <summary>
	/// Maps the target's instance ID to the Time.time of its last hit; it feeds
	/// HasHitTargetWithinTimeout.
	/// </summary>
	Dictionary<int, float> _hitTargetsAtTime = new Dictionary<int, float>();
	/// <summary>
	/// Hit times taken from a killed child reflect beam, held until the next child spawns so it
	/// inherits them.
	/// </summary>
	Dictionary<int, float> _childHitTargetsAtTime = new Dictionary<int, float>();
	/// <summary>
	/// Reusable list for GetComponentsInChildren: index 0 is the system that gets played, and
	/// entries from index 1 on get their emission rate set.
	/// </summary>
	List<ParticleSystem> _scaledBeamParticles = new List<ParticleSystem>();

	#region ImpactEffect stuff
	/// <summary>
	/// Per-target record holding one effect slot per ImpactTypes value, pooled through
	/// ReusableObjectBase; ObjectPoolRecycle nulls every slot so a reused record starts empty.
	/// </summary>
	class TargetImpactEffects : ReusableObjectBase<TargetImpactEffects>, System.IComparable<TargetImpactEffects>
	{
		public GameObject target;
		/// <summary>
		/// Indexed by (int)impactType, which stays in range only while the enum's values run from
		/// zero without gaps.
		/// </summary>
		public GameObject[] impactEffects = new GameObject[System.Enum.GetValues(typeof(ProjectileScript.ImpactTypes)).Length];
		public int CompareTo(TargetImpactEffects other)
		{
			return other.target == this.target ? 0 : -1;
		}
		public override void ObjectPoolRecycle()
		{
			for (int i = 0; i < this.impactEffects.Length; ++i) {
				this.impactEffects[i] = null;
			}
		}
	}
	/// <summary>
	/// _curImpactEffects finds a target's record; _targetImpactEffects keeps every record so
	/// teardown can recycle them; the active and unused lists drive reuse between runs.
	/// </summary>
	Dictionary<GameObject, TargetImpactEffects> _curImpactEffects = new Dictionary<GameObject, TargetImpactEffects>();
	List<GameObject> _activeImpactParticles = new List<GameObject>();
	List<GameObject> _unusedImpactParticles = new List<GameObject>();
	List<TargetImpactEffects> _targetImpactEffects = new List<TargetImpactEffects>();
	#endregion

	protected override void OnPoolEnable()
	{
		base.OnPoolEnable();

		// Clears timestamps left from the previous use so a reused beam does not skip targets.
		if(_hitTargetsAtTime.Count > 0)
			_hitTargetsAtTime.Clear();
		if(_childHitTargetsAtTime.Count > 0)
			_childHitTargetsAtTime.Clear();

		// An interval of zero skips the coroutine, and FixedUpdate then re-runs the beam instead.
		if(beamRecalculateInterval > 0f)
			StartCoroutine(RecalculateBeam());

		// The loop animation begins once the start animation's length has passed.
		StartCoroutine (TriggerLoopAnimation (_startAnimation.length));
	}

	protected override float ActivateLaser(bool isConstantBeam=false)
	{
		// Gradually decrease the parent's rotation rate so that it doesn't do barrel rolls.
		if(_applyRotationDragToParent) {
			// Interpolates by charge. For example, min 0.2, max 0.8 and charge 0.5 give 0.5, which
			// is passed as the parent's rotation speed scalar.
			float targetDrag = _chargeable ?
				Mathf.Lerp(_minRotationDrag, _maxRotationDrag, _chargePercent) :
				_minRotationDrag;
			if (_parentScript != null) {
				(_parentScript.entity.mobility as ShipEngineModule).SetRotationSpeedScalar(targetDrag);
			}
		}

		float beamDistance = base.ActivateLaser(true);
		// The first activation creates the particles, and later ones only rescale them. Dividing
		// by lossyScale.z makes the world z-scale equal beamDistance: a distance of 30 under a
		// parent z-scale of 2 gives a local z of 15.
		if(_beamParticles != null && _currBeamParticles == null) {
			_currBeamParticles = new List<GameObject>();
			foreach(var beamParticle in _beamParticles) {
				var currParticles = this.gameObject.InstantiatePooled(beamParticle, this.transform.position, this.transform.rotation);
				_currBeamParticles.Add(currParticles);
				currParticles.transform.parent = this.transform;
				currParticles.transform.localScale = new Vector3(_width, beamParticle.transform.localScale.x, beamDistance/this.transform.lossyScale.z);

				_scaledBeamParticles.Clear();
				currParticles.GetComponentsInChildren(_scaledBeamParticles);
				for(int j=1; j < _scaledBeamParticles.Count; ++j) {
					var lineParticleEmissionModule = _scaledBeamParticles[j].emission;
					// The emission rate equals the distance, so a 30-unit beam emits 30 particles
					// per second.
					lineParticleEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(beamDistance);
				}

				_scaledBeamParticles[0].Play();
			}
		} else if(_currBeamParticles != null) {
			foreach(var currentParticle in _currBeamParticles) {
				currentParticle.transform.localScale = new Vector3(_width, currentParticle.transform.localScale.x, beamDistance/this.transform.lossyScale.z);
				for(int j=1; j < _scaledBeamParticles.Count; ++j) {
					var lineParticleEmissionModule = _scaledBeamParticles[j].emission;
					lineParticleEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(beamDistance);
				}
			}
		}

		return beamDistance;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// Teardown is skipped when the application is quitting.
		if(ApplicationStatusManager.ApplicationHasQuit)
			return;

		RemoveRotationDrag();
		TryKillImpactParticles();
		TryKillBeamParticles();
		DecrementNumActiveConstantBeams();
	}

	private void RemoveRotationDrag()
	{
		if (_parentScript != null && _parentScript.entity != null) {
			(_parentScript.entity.mobility as ShipEngineModule).SetRotationSpeedScalar(1.0f);
		}
	}
		
	public override void FixedUpdate()
	{
		if(beamRecalculateInterval == 0f)
			UpdateBeam();
	}
		
	System.Collections.IEnumerator RecalculateBeam()
	{
		bool shouldLoop = true;
		while (shouldLoop) {
			yield return new WaitForSeconds(beamRecalculateInterval);
			// The loop ends only when UpdateBeam kills the beam.
			shouldLoop = UpdateBeam();
		}
	}

	private bool UpdateBeam()
	{
		// With && binding tighter than ||, a stun kills the beam whether or not
		// _requiresActiveAbility is set; a missing parent or an inactive required ability also
		// kills it.
		if(!_parent || (_requiresActiveAbility && !_parentScript.abilityActive || _parentScript.entity.damage.IsStunned()))
		{
			KillProjectile(null);
			return false;
		} else {
			float remainingLifetime = GetRemainingLifetime();
			// Recalculation stops once less lifetime remains than the death animation needs. For
			// example, a 5 s lifetime with a 0.5 s death animation stops updating 4.5 s after
			// _startTime, while the loop keeps running.
			if(remainingLifetime >= _deathAnimation.length) {
				// Order matters: every effect is first marked unused, any effect
				// CreateObjectHitEffects reuses before cleanup moves back to active, and the rest
				// are then killed.
				MarkActiveParticlesAsUnused();
				ActivateLaser(true);
				ClearUpUnusedImpactParticles();
			}
		}
		return true;
	}

	public void OnTriggerStay(Collider other)
	{
		// This runs every physics step while overlapping; repeated damage is limited by the
		// per-target timeout.
		OnHit(other, false);
	}
		
	void MarkActiveParticlesAsUnused()
	{
		// Move currently active beam particles to be unused
		for(int i = 0; i < _activeImpactParticles.Count; ++i) {
			_unusedImpactParticles.Add(_activeImpactParticles[i]);
		}
		_activeImpactParticles.Clear();
	}

	void ClearUpUnusedImpactParticles()
	{
		// kill the beam particles that are no longer active
		for(int i = 0; i < _unusedImpactParticles.Count; ++i) {
			if(_unusedImpactParticles[i].IsValid()) {
				var particleKiller = _unusedImpactParticles[i].GetComponent<ParticleKillTriggered>();
				// Triggers ParticleKillTriggered when the object has one; otherwise the object is
				// returned to the pool directly.
				if(particleKiller)
					particleKiller.Trigger();
				else
					this.gameObject.DestroyPooled(_unusedImpactParticles[i]);
			}
		}
		_unusedImpactParticles.Clear();
	}

	System.Collections.IEnumerator TriggerLoopAnimation(float playDelay)
	{
		yield return new WaitForSeconds(playDelay);
		if (_visualsAnimation.Count > 0 && _visualsAnimation[0] != null)
			_visualsAnimation[0].Play(AnimationUtilities.GetCachedName(_loopAnimation));
	}

	protected override void ScaleAnimationSpeed(){
		//  do not call parent implementation
	}

	float GetRemainingLifetime()
	{
		return GetLifetime() - (Time.time -_startTime);
	}

	protected override bool HasHitTargetWithinTimeout(GameObject otherObjParent)
	{
		int objID = otherObjParent.GetInstanceID();
		// For example, with an interval of 0.5, a last hit at 10.2 and a current time of 10.6, the
		// gap of 0.4 is below 0.5, so the target counts as recently hit.
		return _hitTargetsAtTime.ContainsKey(objID) &&
			Time.time - _hitTargetsAtTime[objID] < damageIntervalPerObject;
	}

	protected override void HandleBeamUnobstructed()
	{
		base.HandleBeamUnobstructed();
	}

	protected override GameObject CreateObjectHitEffects(GameObject colliderHit, GameObject objHit, Vector3 impactPoint, ProjectileScript.ImpactTypes impactType = ProjectileScript.ImpactTypes.defaultImpact)
	{
		GameObject effect = null;
		TargetImpactEffects targetImpactEffects;
		// check to see if we've already hit this object
		if(!_curImpactEffects.TryGetValue(objHit, out targetImpactEffects)) {
			// We don't have an impact for this target, so create one
			var newImpactEffect = base.CreateObjectHitEffects(colliderHit, objHit, impactPoint, impactType);
			if(newImpactEffect != null)
			{
				targetImpactEffects = TargetImpactEffects.NewObject();
				targetImpactEffects.target = objHit;
				targetImpactEffects.impactEffects[(int)impactType] = newImpactEffect;
				_targetImpactEffects.Add(targetImpactEffects);
				_curImpactEffects.Add(objHit, targetImpactEffects);
				effect = newImpactEffect;
			}
			else
			{
				Logging.Log("No impact effect created for target: [BaseType=" + objHit.transform.GetFirstAncestorValrinixComponent<BaseType>() + "]");
			}
		}
		else
		{
			if (targetImpactEffects.impactEffects[(int)impactType].IsValid()) {
				effect = targetImpactEffects.impactEffects[(int)impactType];
				effect.transform.position = impactPoint;
				Vector3 impactForward = impactType == ProjectileScript.ImpactTypes.pierceExit ? this.transform.forward : -this.transform.forward;
				effect.transform.rotation = Quaternion.LookRotation(impactForward);
			}
			else
			{
				var newImpactEffect = base.CreateObjectHitEffects(colliderHit, objHit, impactPoint, impactType);
				if (newImpactEffect != null) {
					targetImpactEffects.impactEffects[(int)impactType] = newImpactEffect;
					effect = newImpactEffect;
				}
				else
				{
					Logging.Log("Killed impact effect for target: " + (objHit != null ? objHit.name : "NULL") + ".");
				}
			}
		}

		// Each valid effect returned is active for this run and is taken off the unused list so
		// cleanup does not kill it.
		if (effect.IsValid()) {
			_activeImpactParticles.Add(effect);
			_unusedImpactParticles.Remove(effect);	
		}
		else
		{
			Logging.LogError("Impact effect hit for target: [transform=" + (objHit != null ? objHit.transform.ToString() : "NULL") + "] *AND* NULL!");
		}

		return effect;
	}

	protected override GameObject SpawnChildReflectBeam(bool forceReflect, Vector3 reflectSpawnPoint, Vector3 reflectVec3)
	{
		GameObject returnObj = base.SpawnChildReflectBeam(forceReflect, reflectSpawnPoint, reflectVec3);
		// Hands the timestamps saved from the previous child to the new child, so the damage
		// timeouts carry over.
		if (_childHitTargetsAtTime.Count > 0) {
			ConstantBeamScript childReflectBeamScript = returnObj.GetComponent<ConstantBeamScript>();
			foreach(var kvp in _childHitTargetsAtTime) {
				childReflectBeamScript._hitTargetsAtTime.Add(kvp.Key, kvp.Value);
			}
			_childHitTargetsAtTime.Clear();
		}
		return returnObj;
	}
		
	protected override void TryKillReflectBeam()
	{
		// Replaces older saved times with the current child's before the base kills it, so the
		// next child can inherit them.
		if (_childHitTargetsAtTime.Count > 0)
			_childHitTargetsAtTime.Clear();
		if (_childReflectScript) {
			foreach(var kvp in ((_childReflectScript as ConstantBeamScript)._hitTargetsAtTime))
				_childHitTargetsAtTime.Add(kvp.Key, kvp.Value);
		}
		base.TryKillReflectBeam();
	}

	protected override void AddHitTarget(GameObject otherObjParent)
	{
		int objID = otherObjParent.GetInstanceID();
		if(!_hitTargetsAtTime.ContainsKey(objID)) {
			_hitTargetsAtTime.Add(objID, float.MinValue);
		}
		_hitTargetsAtTime[objID] = Time.time;
	}

	public override void KillProjectile(GameObject hitObject)
	{
		// Tears down this class's particles, drag and count before the base kill, then resets the
		// player's HUD portrait and hides the droid fire effect.
		TryKillImpactParticles();
		TryKillBeamParticles();
		RemoveRotationDrag();
		DecrementNumActiveConstantBeams();
		base.KillProjectile(hitObject);
		if (_parentScript.entity is PlayerEntity) {
			PlayerHUDController.Instance.ResetPortraitLeft();
		}
		DroidEffectsHandler.HideEffect(_parentScript.entity, DroidAbilityType.PrimaryFire);
	}

	private void TryKillBeamParticles()
	{
		if(_currBeamParticles != null) {
			foreach(var particles in _currBeamParticles) {
				// Objects without ParticleKillTriggered are only dropped from the list.
				var particleKiller = particles.GetComponent<ParticleKillTriggered>();
				if(particleKiller) {
					particles.transform.parent = null;
					particleKiller.Trigger();
				}
			}
			_currBeamParticles = null;
			_scaledBeamParticles.Clear();
		}
	}

	private void TryKillImpactParticles()
	{
		// Marking everything unused first lets cleanup kill every impact effect, after which the
		// records are recycled.
		MarkActiveParticlesAsUnused();
		ClearUpUnusedImpactParticles();
		if (_curImpactEffects.Count > 0)
			_curImpactEffects.Clear();
		for (int i = 0; i < _targetImpactEffects.Count; ++i)
			_targetImpactEffects [i].Recycle ();
		_targetImpactEffects.Clear ();
	}

	private void DecrementNumActiveConstantBeams()
	{
		if (_parentScript != null && _parentScript.entity != null) {
			--ConstantBeamScript.NumActiveConstantBeams;
		}
	}
}
