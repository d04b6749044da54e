/*
 * Makes a projectile bounce off objects carrying reflect tags a limited number of times, skipping
 * objects with ignore tags. Each allowed bounce spawns an optional effect at the impact point and
 * asks the parent projectile to reflect. It sends a deflection event and ignores that collider
 * from then on. The bounce budget is reset on every pool enable.
 */
using CustomExtensions;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileEffectWallReflection : ProjectileEffect
{
    public int _reflections;
    public GameObject _reflectEffect;
    public List<string> _tagsToReflectOff = new List<string>() {"wall"};

    /// <summary>
    /// Tags to ignore even if they are in the tags to reflect off
    /// </summary>
    public List<string> _tagsToIgnore = new List<string>() { "entity", "destructible", "crate" };


    private int _reflectionsLeft;

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);
        _reflectionsLeft = _reflections;
        // Detailed collision impact is switched on for the parent projectile on every spawn.
        parent._detailedCollisionImpact = true;
    }

    private float _lastBounceTime;

    private float _freeBounceTime = 0.06f;

    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // Ignore tags are checked first and win even when the object also has a reflect tag.
        for (int i = 0; i < _tagsToIgnore.Count; i++)
        {
            if (CYTagsManager.CheckTag(otherObjParent, _tagsToIgnore[i]))
            {
                return true;
            }
        }

        for (int i = 0; i < _tagsToReflectOff.Count; i++)
        {
            if (CYTagsManager.CheckTag(otherObjParent, _tagsToReflectOff[i]))
            {
                // A hit within 0.06 s of the last counted bounce is treated as the same bounce
                // touching another collider: it still reflects but does not spend a reflection.
                bool _mulitpleColliders = (Time.time - _lastBounceTime) < _freeBounceTime;

                if (_reflectionsLeft > 0 || _mulitpleColliders)
                {
                    // With _reflections at 2, two counted bounces are allowed; a third reflect-tag
                    // hit more than 0.06 s later finds nothing left and ends with true.
                    if (!_mulitpleColliders)
                    {
                        _reflectionsLeft--;
                        _lastBounceTime = Time.time;
                    }
                    if (_reflectEffect != null)
                    {
                        GameObject newReflecteffect = gameObject.InstantiatePooled(_reflectEffect, impactPoint, transform.rotation);
                        newReflecteffect.transform.parent = otherObjParent.transform;
                    }

                    _parentProjectile.AccurateReflect(otherCollider, otherObjParent, false);
                    GameplayEventManager.SendGameplayEvent(ReusableObjectBase<ProjectileDeflectedEvent>.NewObject().Init(
                        ProjectileDeflectedEvent.DeflectionType.Bounce, _parentProjectile, otherCollider,
                        otherObjParent));

                    // The object is added to the hit targets and its collider is ignored from now
                    // on. This object needs a Collider.
                    _parentProjectile._hitTargets.Add(otherObjParent);
                    // This GameObject must have a Collider for the collision to be ignored; a
                    // false return marks the impact as handled by a bounce.
                    Physics.IgnoreCollision(otherCollider, GetComponent<Collider>());
                    return false;
                }
            }
        }
        return true;
    }
}
