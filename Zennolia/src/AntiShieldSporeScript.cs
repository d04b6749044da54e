/*
 * A launched spore that, on hitting an Entity, turns off its own collider, freezes its body, plays
 * the impact sound and tries to electrify the target. Stun time and chance are read from the base
 * stat table for _lookupKey.
 */
using UnityEngine;

public class AntiShieldSporeScript : LaunchedObjectScript {
	public DirectDamage _damageData;

	private float _statusEffectChance;
	private float _statusEffectDuration;
	
	public void Start() {
		_damageData.SynchronizeValues(_lookupKey);
		// The stat table is indexed with the lower-cased key.
		_statusEffectChance = Singleton<EntityStatManager>.Instance.BaseStatTables[_lookupKey.ToLower()].GetFloat(EntityStatKeys.PrimaryElecElementChance);
		_statusEffectDuration = Singleton<EntityStatManager>.Instance.BaseStatTables[_lookupKey.ToLower()].GetFloat(EntityStatKeys.PrimaryElecElementStunTime);
	}
	
	protected override void ApplyOnImpactEffects(Collider otherObj, GameObject otherObjRoot)
	{
		Entity entity = otherObjRoot.GetComponent<Entity>();
		if (entity != null)
		{
			GetComponent<Collider>().enabled = false;
			GetComponent<Rigidbody>().isKinematic = true;
			GetComponent<Collider>().enabled = false;
			
			AudioSourceManager.PlayClipAtPoint(_impactSound, transform.position);
			// Only the Electrified effect, its duration and its chance are set; the other two
			// values are 0.
			StatusEffectDamageData statusEffect = new StatusEffectDamageData(StatusEffects.Electrified, 0, _statusEffectDuration, _statusEffectChance, 0);
			entity.damage.InflictStatusEffect(statusEffect.GenerateStatusEffectData(Vector3.zero));
		}
	}
}
