using UnityEngine;

public class KnockbackStatusEffectModifier : StatusEffectModifierBase
{

	public float knockbackDegree;
	public float knockbackDuration;

	protected override IStatusEffectInstanceData GetStatusEffect(Transform targetTransform, Transform dealingTransform)
	{
		var newEffect = KnockbackStatusEffectData.NewObject();
		// Points from the dealer to the target, so the target is pushed away. If the positions
		// coincide, the direction is zero.
		Vector3 direction = (targetTransform.position - dealingTransform.position).normalized;
		// Force is proportional to Time.deltaTime, so halving the frame time halves the push.
		newEffect._knockbackForce = direction * knockbackDegree * Time.deltaTime * 33f; // Force was developed within the framerate limit, compensating for those playing above it.
		newEffect._lifetime = knockbackDuration;

		return newEffect;
	}

}
