/*
 * Spawns a pooled prefab at the impact point when the projectile hits. It can parent the prefab to
 * the object hit, gives a spawned projectile the same owner, and can override its timed
 * destruction.
 */
using UnityEngine;
using CustomExtensions;

public class ProjectileEffectCreateObjectOnImpact : ProjectileEffect
{

    public GameObject _prefabToCreate;
    public bool _stickObjectToObjectHit = false;

    // A negative value will indicate that this is off
    public float _createdObjectLifetimeOverride = -1f;

    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // The spawn point is flattened to height 0, whatever the impact height.
        impactPoint.y = 0f;
        GameObject impactObj = gameObject.InstantiatePooled(_prefabToCreate, impactPoint, transform.rotation);

        if(_stickObjectToObjectHit)
        {
            impactObj.transform.parent = otherObjParent.transform;
        }

        ProjectileScript impactObjScript = impactObj.GetComponent<ProjectileScript>();

        if (impactObjScript != null)
        {
            impactObjScript._parent = _parentProjectile._parent;
        }

        // Only positive overrides apply, and only to prefabs that carry DestroyAfterTime.
        if(_createdObjectLifetimeOverride > 0f)
        {
            DestroyAfterTime delayedDestroyer = impactObj.GetComponent<DestroyAfterTime>();

            if(delayedDestroyer != null)
            {
                delayedDestroyer.lifetime = _createdObjectLifetimeOverride;
            }
        }

        return true;
    }

}
