/*
 * Sends projectile hits on a pool subregion trigger to the parent AcidPool as agitation. The
 * velocity comes from a non-kinematic Rigidbody, else a spread effect's saved velocity, else the
 * root's forward times 50; other colliders are set to ignore this trigger.
 */
using UnityEngine;

public class AcidPoolSubregionScript : MonoBehaviour {
	
	AcidPool _parentScript;

	void Start() {
		// The parent is looked up once; hits before it is found, or with no AcidPool, fall through
		// to the ignore branch.
		_parentScript = transform.parent.GetComponent<AcidPool>();
	}

	void OnTriggerEnter(Collider collisionObj)
	{
		GameObject rootObj = collisionObj.transform.GetRootParent().gameObject;

		ProjectileScript projectileScript = rootObj.GetComponent<ProjectileScript>();
		if (_parentScript != null && projectileScript != null)
		{
			Entity triggeringObj = (projectileScript._parent != null ? projectileScript._parent.GetComponent<Entity>() : null);
			// The originator comes from the projectile parent's DamageModule and is null when
			// there is no parent Entity.
			Entity damageOriginator = (triggeringObj != null ? (triggeringObj.damage as DamageModule).damageOriginator : null);
			Vector3 contactPoint = GetComponent<Collider>().ClosestPointOnBounds(collisionObj.transform.position);

			Rigidbody body = collisionObj.GetComponent<Rigidbody>();
			if (body != null && !body.isKinematic)
			{
				_parentScript.AgitateSubRegion(gameObject, body.velocity, contactPoint, damageOriginator);
			}
			else
			{
				ProjectileEffectSpreadVisualsOverTime spread = collisionObj.GetComponent<ProjectileEffectSpreadVisualsOverTime>();
				if (spread)
				{
					_parentScript.AgitateSubRegion(gameObject, spread._savedVelocity, contactPoint, damageOriginator);
				}
				else
				{
					_parentScript.AgitateSubRegion(gameObject, rootObj.transform.forward * 50, contactPoint, damageOriginator);
				}
			}
		}
		else if (collisionObj.enabled)
		{
			Physics.IgnoreCollision(collisionObj, GetComponent<Collider>());
		}
	}
}
