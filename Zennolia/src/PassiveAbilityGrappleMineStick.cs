/*
 * When a grappled object is forcefully released, spawns a pooled mine at its position and links
 * the mine's projectile and weapon components to the controller's entity. The mine is attached to
 * the held object through its die-with-target effect. An entity is targeted through its body
 * object and marked as last thrown by the owner, while any other object is targeted directly. The
 * owner's body then ignores collisions with every collider under the held object. Any
 * explode-on-death effect on the mine is passed to the controller's AddBombOnExplodeCallbacks.
 */
using UnityEngine;
using CustomExtensions;

public class PassiveAbilityGrappleMineStick : PassiveAbilityBase
{
    public GameObject _grappleMine;
    public AudioClipReference _grappleBombCountdownSound;

    public override void OnForcefulGrappleRelease(GameObject heldObject, Transform grappleObjSpawnPoint)
    {
        if (heldObject != null)
        {
            GameObject grappleBomb = ObjectPoolExtensions.InstantiatePooled(_controller.gameObject, _grappleMine, heldObject.transform.position, Quaternion.identity);

            // Each child is placed at the held object's position as well, not only the root.
            for (int i = 0; i < grappleBomb.transform.childCount; i++)
            {
                grappleBomb.transform.GetChild(i).position = heldObject.transform.position;
            }

            ProjectileScript projectileScript = grappleBomb.GetComponent<ProjectileScript>();
            ProjectileWeaponModule projectileWeaponModule = grappleBomb.GetComponent<ProjectileWeaponModule>();
            projectileWeaponModule.entity = _controller._entity;
            projectileScript.SetupOnFired(_controller._entity.gameObject, 0, projectileWeaponModule, null);

            // The returned ID is handed to the die-with-target effect through SetSoundEffectID
            // further down.
            int grappleSoundEffectID = AudioSourceManager.PlayClipAtPoint(_grappleBombCountdownSound, heldObject.transform.position);
            ProjectileEffectDieWithTarget dieWithTargetEffect = grappleBomb.GetComponent<ProjectileEffectDieWithTarget>();

            Entity enemyEntityScript = heldObject.GetComponent<Entity>();
            if (enemyEntityScript)
            {
                dieWithTargetEffect.SetupCollisionListener(_controller._entity, enemyEntityScript);
                dieWithTargetEffect.SetTarget(enemyEntityScript.body.gameObject);
                enemyEntityScript.damage.LastThrownByEntity = _controller._entity;
            }
            else
            {
                dieWithTargetEffect.SetupCollisionListener(_controller._entity, heldObject);
                dieWithTargetEffect.SetTarget(heldObject);
            }

            dieWithTargetEffect.SetSoundEffectID(grappleSoundEffectID);

            // A pooled reusable list gathers the colliders and is recycled at the end of the
            // method, after its last use.
            ReusableContainer<System.Collections.Generic.List<Collider>, Collider> envColliders = ReusablePrioritizedObjectBase<ReusableContainer<System.Collections.Generic.List<Collider>, Collider>>.NewObject();
            ComponentListExtensions.GetComponentsInAllChildren<Collider>(heldObject, envColliders.container, true);
            for (int i = 0; i < envColliders.Count; i++)
            {
                Collider env = envColliders.container[i];
                _controller._entity.body.IgnoreCollisionWithBody(env);
            }

            ProjectileEffectExplodeOnDeath explodeOnDeathEffect = grappleBomb.GetComponent<ProjectileEffectExplodeOnDeath>();
            if (explodeOnDeathEffect != null)
            {
                _controller.AddBombOnExplodeCallbacks(explodeOnDeathEffect);
                GameObject targetObject = dieWithTargetEffect.TargetObj;
                explodeOnDeathEffect.RegisterThrowParent(targetObject);
            }

            envColliders.Recycle();
        }
    }
}
