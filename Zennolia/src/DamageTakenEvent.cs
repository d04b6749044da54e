/*
 * Records one hit a DamageModule took, split into health and shield damage, and derives from
 * ReusableObjectBase. Init overwrites every field and returns the same object, so the call can be
 * chained.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageTakenEvent : ReusableObjectBase<DamageTakenEvent>
{
	public DamageModule damageModule;
	public int damageID;
	public GameObject damageDealingObject;
	public Entity damageOriginator;
	public HashSet<DamageTypes> damageTypes = new HashSet<DamageTypes>();
	public float healthDamage;
	public float shieldDamage;
	public float distributedDamageModifier;
	public bool ignoreSecondaryGaugeCharge;

	public DamageTakenEvent Init(DamageModule damageModule, int damageID, GameObject damageDealingObject, Entity damageOriginator, HashSet<DamageTypes> damageTypes, float healthDamage, float shieldDamage, float distributedDamageModifier, bool ignoreSecondaryGaugeCharge)
	{
		this.damageModule = damageModule;
		this.damageID = damageID;
		this.damageDealingObject = damageDealingObject;
		this.damageOriginator = damageOriginator;
		// The set is cleared and refilled, not replaced, so later changes to the caller's set do
		// not reach the event.
		this.damageTypes.Clear();
		this.damageTypes.UnionWith(damageTypes);
		this.healthDamage = healthDamage;
		this.shieldDamage = shieldDamage;
		this.distributedDamageModifier = distributedDamageModifier;
		this.ignoreSecondaryGaugeCharge = ignoreSecondaryGaugeCharge;
		return this;
	}
}
