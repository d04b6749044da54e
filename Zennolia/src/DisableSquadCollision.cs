using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// Stops physics collisions between colliders belonging to different direct children of this
/// transform.
/// </summary>
public class DisableSquadCollision : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Go through all child squad objects that will be summoned and disable their collision with each other
        foreach (Transform curChild in this.transform)
        {
            // Each pair of members is handled once from each member's side.
            DisableCollisionWithSquad(curChild.gameObject);
        }
    }

    /// <summary>
    /// Public so a member added later can be excluded from the existing members.
    /// </summary>
    public void DisableCollisionWithSquad(GameObject squadMember)
    {
        // Cache the collider array for the squad-member we want to disable collision with for evey other squad-member
        ReusableContainer<List<Collider>, Collider> newSquadMemberColliders = ReusablePrioritizedObjectBase<ReusableContainer<List<Collider>, Collider>>.NewObject();
        // Pooled containers must be Recycle()d once done, for every one taken.
        squadMember.GetComponentsInAllChildren<Collider>(newSquadMemberColliders.container, true);

        // Go through all the other squad-members and disable collision for eacch collider on the squad-member gameobject
        foreach (Transform curOtherMember in this.transform)
        {
            // Make sure we don't have the same squad member
            if (curOtherMember == squadMember.transform)
                continue;

            // Setup an array to only have this objects colliders (there might be multiple colliders for each squad member)
            ReusableContainer<List<Collider>, Collider> colliderToIgnore = ReusablePrioritizedObjectBase<ReusableContainer<List<Collider>, Collider>>.NewObject();
            curOtherMember.gameObject.GetComponentsInAllChildren<Collider>(colliderToIgnore.container, true);

            // Cache variables for the for loops
            Collider curCollider;
            Collider otherCollider;
            GameObject otherMemberGO;

            // Go through all the other squad-members colliders and ignore collision with all colliders on the squad-member gameobject
            for (int counter = 0; counter < colliderToIgnore.Count; ++counter)
            {
                curCollider = colliderToIgnore.container[counter];
                otherMemberGO = curCollider.gameObject;

                // Only colliders on the squad member's layer that are enabled and active right now
                // take part. A collider enabled later is not covered.
                if (otherMemberGO.layer != squadMember.layer || !curCollider.enabled || !otherMemberGO.activeInHierarchy)
                    continue;

                for (int otherCounter = 0; otherCounter < newSquadMemberColliders.Count; ++otherCounter)
                {
                    otherCollider = newSquadMemberColliders.container[otherCounter];

                    if (otherCollider.gameObject.layer == squadMember.layer && otherCollider.enabled && otherCollider.gameObject.activeInHierarchy)
                        Physics.IgnoreCollision(curCollider, otherCollider);
                }
            }

            colliderToIgnore.Recycle();
        }

        newSquadMemberColliders.Recycle();
    }
}
