/*
 * Abstract component that builds a status effect instance through the subclass's GetStatusEffect
 * and appends it to the DamageInfo's status effect list.
 */
using UnityEngine;

public abstract class StatusEffectModifierBase : MonoBehaviour
{

	public void ApplyStatusEffect(DamageInfo damage, Transform targetTransform, Transform dealingTransform)
	{
		damage._statusEffects.Add(GetStatusEffect(targetTransform, dealingTransform));
	}

	protected abstract IStatusEffectInstanceData GetStatusEffect(Transform targetTransform, Transform dealingTransform);

}
