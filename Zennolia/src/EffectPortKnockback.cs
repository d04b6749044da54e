/*
 * Pushes entities and simple collision objects away from the port's reference point. Each
 * ApplyEffect call hides the owning root entity from line-of-sight raycasts and casts from the
 * reference point toward the target, out to the arc region's distance. If the cast reports a
 * closest collider, it builds a stub DamageInfo from knockbackProperties, scales its knockback
 * force and delivers it to that collider. The owner's raycast mode is restored before returning.
 */
using UnityEngine;

public class EffectPortKnockback : EffectPortStatusEffect
{
	public AnimationCurve	knockbackDistanceCurve;
	public DirectDamage		knockbackProperties;

	/// <summary>
	/// Resynchronizes knockbackProperties with the entity's stat table on every enable; the
	/// EffectPortSpecial entity setter also subscribes ApplyStatTable to stat changes, so later
	/// changes are picked up too.
	/// </summary>
	public override void PortEnabled(EffectPort port)
	{
		base.PortEnabled(port);

		ApplyStatTable();
	}

	public override void ApplyStatTable()
	{
		base.ApplyStatTable();
		
		knockbackProperties.SynchronizeValues(entity.statTable);
	}

	protected override void ApplyEffect(Entity entityObject)
	{
		if (entityObject == null || _port == null || _port.referencePoint == null)
		{
			return;
		}

		//block damage from attacking entity during LOS calcs
		Entity parentEntity = CustomExtensions.RootParentExtensions.GetRootParent(transform).GetComponent<Entity>();
		if (parentEntity)
		{
			parentEntity.body.SetRaycastMode(LOSHelper.RaycastMode.Hide);
		}

		// The direction to the target is scaled to the region's full distance, so a target 3 units
		// away with distance 8 gives a vector 8 long.
		Vector3 towardEntity = (entityObject.body.position - _port.referencePoint.position).normalized * _arcRegion.distance;

		LoSObjectsCollection.IntersectionInfo intersection = LOSHelper.GetDistanceToTarget(_port.referencePoint.position, entityObject.gameObject, towardEntity, LayerMaskManager.GetMask(LayerMaskManager.Masks.BlocksDamage));
		if (intersection.closestCollider != null)
		{
			DamageInfo damageInfo = knockbackProperties.GenerateStubDamageInfo(towardEntity, intersection.intersectionPoint);

			KnockbackStatusEffectData knockbackEffect = null;
			bool hasKnockbackEffect = false;
			// If several knockback entries exist, each is scaled.
			foreach (IStatusEffectInstanceData statusEffect in damageInfo._statusEffects)
			{
				if (statusEffect._type == StatusEffects.Knockback)
				{
					knockbackEffect = statusEffect as KnockbackStatusEffectData;

					// if the duration mode is fixed length, the strength is reduced based on distance from the port
					if (_durationMode == DurationMode.FixedDuration)
					{
						// Example: with distance 8 and the hit point 2 units from the reference
						// point, the ratio is 0.25, the curve is sampled at 0.75 and the force is
						// multiplied by that sample; hits at or beyond 8 sample the curve at 0.
						knockbackEffect._knockbackForce *= knockbackDistanceCurve.Evaluate(1.0f - Mathf.Clamp01((intersection.intersectionPoint - _port.referencePoint.position).magnitude / _arcRegion.distance));
					}

					// if the status effect is applied every frame, adjust the force using the physics frame time
					if (_durationMode != DurationMode.OnEnabled && _statusEffectMode != StatusEffectsCollection.StatusEffectTiming.Continuous)
					{
						knockbackEffect._knockbackForce *= Time.fixedDeltaTime;
					}

					hasKnockbackEffect = true;
				}
			}

			if (hasKnockbackEffect)
			{
				// damageInfo is handed to DealDamage when a damage collider is found; otherwise,
				// and when no knockback entry was present, it is recycled here.
				IDamageCollider damageCollider = intersection.closestCollider.GetComponent(typeof(IDamageCollider)) as IDamageCollider;
				if (damageCollider != null)
				{
					damageCollider.DealDamage(damageInfo, ignoreFilters : true);
				}
				else
				{
					damageInfo.Recycle();
				}
			}
			else
			{
				damageInfo.Recycle();
			}
		}

		//restore damage blocking for attacker
		if (parentEntity)
		{
			parentEntity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
		}
	}

	protected override void ApplyEffect(SimpleCollisionObject simpleObject)
	{
		if (simpleObject == null || _port == null || _port.referencePoint == null)
		{
			return;
		}

		//block damage from attacking entity during LOS calcs
		Entity parentEntity = CustomExtensions.RootParentExtensions.GetRootParent(transform).GetComponent<Entity>();
		if (parentEntity)
		{
			parentEntity.body.SetRaycastMode(LOSHelper.RaycastMode.Hide);
		}

		Vector3 towardSimpleObject = (simpleObject.transform.position - _port.referencePoint.position).normalized * _arcRegion.distance;

		LoSObjectsCollection.IntersectionInfo intersection = LOSHelper.GetDistanceToTarget(_port.referencePoint.position, simpleObject.gameObject, towardSimpleObject, LayerMaskManager.GetMask(LayerMaskManager.Masks.BlocksDamage));
		if (intersection.closestCollider != null)
		{
			DamageInfo damageInfo = knockbackProperties.GenerateStubDamageInfo(towardSimpleObject, intersection.intersectionPoint);

			KnockbackStatusEffectData knockbackEffect = null;
			bool hasKnockbackEffect = false;
			foreach (IStatusEffectInstanceData statusEffect in damageInfo._statusEffects)
			{
				if (statusEffect._type == StatusEffects.Knockback)
				{
					knockbackEffect = statusEffect as KnockbackStatusEffectData;

					// if the duration mode is fixed length, the strength is reduced based on distance from the port
					if (_durationMode == DurationMode.FixedDuration)
					{
						knockbackEffect._knockbackForce *= knockbackDistanceCurve.Evaluate(1.0f - Mathf.Clamp01((intersection.intersectionPoint - _port.referencePoint.position).magnitude / _arcRegion.distance));
					}

					// if the status effect is applied every frame, adjust the force using the physics frame time
					if (_durationMode != DurationMode.OnEnabled && _statusEffectMode != StatusEffectsCollection.StatusEffectTiming.Continuous)
					{
						knockbackEffect._knockbackForce *= Time.fixedDeltaTime;
					}

					hasKnockbackEffect = true;
				}
			}

			if (hasKnockbackEffect)
			{
				IDamageCollider damageCollider = intersection.closestCollider.GetComponent(typeof(IDamageCollider)) as IDamageCollider;
				if (damageCollider != null)
				{
					damageCollider.DealDamage(damageInfo, ignoreFilters : true);
				}
				else
				{
					// Without a damage collider, the force goes through an ApplyForceOverTime
					// component added on demand, using the last knockback entry's force and
					// lifetime and the damage point; these are read before damageInfo is recycled.
					ApplyForceOverTime applicator = simpleObject.gameObject.EnsureComponent<ApplyForceOverTime>();
					applicator.ApplyForce(knockbackEffect._knockbackForce, damageInfo._pointOfDamage, ForceMode.VelocityChange, knockbackEffect._lifetime);
					damageInfo.Recycle();
				}
			}
			else
			{
				damageInfo.Recycle();
			}
		}

		//restore damage blocking for attacker
		if (parentEntity)
		{
			parentEntity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
		}
	}
}
