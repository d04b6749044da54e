using UnityEngine;

/// <summary>
/// Takes plain hits (an amount at a point) for the entity on its object and hands them to the
/// entity's damage module.
/// </summary>
public class TakeDamage : MonoBehaviour
{
	public void DealDamage(int damage, bool overflow, Vector3 point, GameObject source = null, bool stuns = false)
	{
		Entity entity = GetComponent<Entity>();
		if (!entity)
		{
			return;
		}
		DamageInfo damageInfo = ReusableObjectBase<DamageInfo>.NewObject();
		damageInfo._damageValue = damage;
		damageInfo._overflow = overflow;
		damageInfo._pointOfDamage = point;
		damageInfo._damageDealingObject = source;
		damageInfo._stuns = stuns;
		entity.damage.DealDamage(damageInfo);
	}
}
