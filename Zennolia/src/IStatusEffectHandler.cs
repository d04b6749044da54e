using UnityEngine;

/// <summary>
/// Runs one kind of status effect on an entity: takes new instances and ticks the live ones.
/// DamageModuleStatusEffectHandler creates one per handled effect.
/// </summary>
public interface IStatusEffectHandler
{
	StatusEffectProperties _properties { get; set; }
	void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity);
	void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast);
	void RemoveStatusEffect(Entity inflictedObj);
	void OnCollisionNotification(Collider otherCollider, float impactMagnitude);
	int GetActiveCount();
	void ReapplyActiveEffects(Entity inflictedObj);
}
