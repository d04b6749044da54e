/*
 * Turns queued knockback instances into a velocity change on an entity each update.
 * ApplyStatusEffect adjusts each incoming instance for target tags, lifetime scaling and the
 * entity's knockback resistance, then queues it. UpdateStatusEffect advances the shared
 * sustained-reduction state in _properties, sums the queued forces into
 * _currentTotalInstanceKnockback through UpdateKnockbackEffect, caps the magnitude and pushes the
 * entity. Instances with a positive lifetime spread their force over that lifetime, while the rest
 * deliver all of it in one update and then expire.
 */
using System.Collections.Generic;
using UnityEngine;

public class KnockbackStatusEffect : IStatusEffectHandler
{
	/// <summary>
	/// Holds pooled instances until they expire; each one is recycled as it is removed.
	/// </summary>
	private List<KnockbackStatusEffectData> _activeEffects = new List<KnockbackStatusEffectData> ();

	private Vector3 _currentTotalInstanceKnockback;

	private float _reductionDegree;

	private float _reductionScalar;

	/// <summary>
	/// Upper bound on the magnitude of pushForce applied in one update.
	/// </summary>
	private const float _MaxForce = 600.0f;

	public StatusEffectProperties _properties { get; set; }


	public void ApplyStatusEffect (IStatusEffectInstanceData newEffect, Entity entity)
	{
		var newKnockbackEffect = newEffect as KnockbackStatusEffectData;
		newKnockbackEffect.ModifyImpactPerTag (entity);
		newKnockbackEffect._lifetime *= _properties._lifetimeScalar;
		float resist = entity.statTable.GetFloat(EntityStatKeys.ResistBodyKnockback);
        // Resistance is the fraction of force removed: resist 0.25 turns a force of magnitude 8
        // into 6, resist 1 cancels it, and values above 1 reverse it.
        newKnockbackEffect._knockbackForce *= (1 - resist);
        _activeEffects.Add (newKnockbackEffect);
        

        if (!_properties._multipleStatusEffectInstancesAllowed) {
		} 

		DroidEffectsHandler.TriggerEffect(entity, DroidAbilityType.ResistKnockback, entity.transform);
	}

	public void UpdateStatusEffect (Entity inflictedObj, float timeSinceLast)
	{
		if (_properties._reduceSustainedEffect) {
			// Runs before the empty check so the reduction keeps cooling off during updates with
			// no knockback queued.
			_properties.UpdateReductionScalar (timeSinceLast, _activeEffects.Count > 0);
		}

		if (_activeEffects.Count == 0) {
			return;
		}
			
		UpdateKnockbackEffect (timeSinceLast, inflictedObj);

		_currentTotalInstanceKnockback = PhysicsHelper.GetDragDampenedAccelerationForce (inflictedObj.mobility.velocity, _properties._maxImpact, _currentTotalInstanceKnockback);
		// Clamps only the length and keeps the direction: a total of magnitude 900 is scaled to
		// 600, while one of 300 passes unchanged.
		Vector3 pushForce = _currentTotalInstanceKnockback.normalized * Mathf.Min(_currentTotalInstanceKnockback.magnitude, _MaxForce);
		inflictedObj.mobility.ApplyForce (pushForce, Vector3.zero, ForceMode.VelocityChange); //using _MaxForce to keep large knockback forces from being applied and causing weird results
	}

	/// <summary>
	/// Rebuilds _currentTotalInstanceKnockback from zero on each call, so it holds only this
	/// update's contribution before UpdateStatusEffect dampens it.
	/// </summary>
	private void UpdateKnockbackEffect (float timeSinceLast, Entity entityObj)
	{
		Vector3 frameKnockback = Vector3.zero;
		_currentTotalInstanceKnockback = Vector3.zero;

		for (int i = 0; i < _activeEffects.Count; i++) {
			// Must run before the lifetime test, since it advances the instance's time and sets
			// this update's _frameForce.
			bool isExpired = _activeEffects [i].UpdateKnockbackForce (timeSinceLast, _properties);

			// Timed instances add their per-update slice. Instant ones add their whole force, and
			// because a non-positive lifetime is always reached, they expire in this same pass.
			if (_activeEffects[i]._lifetime > 0) {
				frameKnockback += _activeEffects [i]._frameForce;
			} else {
				_currentTotalInstanceKnockback += _activeEffects [i]._knockbackForce;
			}

			if (isExpired) {
				_activeEffects [i].Recycle ();
				_activeEffects.RemoveAt (i);
				// Stepping the index back keeps the element that shifted into slot i from being
				// skipped.
				i--;
			}
		}

		frameKnockback *= _properties._impactScalar;
		_currentTotalInstanceKnockback *= _properties._impactScalar;

		// Example: slices of (0,0,2) and (0,0,3) with _impactScalar 0.5 and a sustained reduction
		// of 0.8 give (0,0,2).
		if (_properties._reduceSustainedEffect) {
			frameKnockback *= _properties._currentSustainedReduction;
			_currentTotalInstanceKnockback *= _properties._currentSustainedReduction;
		}

		_currentTotalInstanceKnockback += frameKnockback;
	}

	public void RemoveStatusEffect(Entity inflictedObj)
	{

	}

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
        
    }

    public int GetActiveCount ()
	{
		return _activeEffects.Count;
	}

	public void ReapplyActiveEffects (Entity inflictedObj)
	{

	}
}
