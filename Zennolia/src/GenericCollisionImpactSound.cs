/*
 * Plays a collision sound from the shared collision collection whenever this object hits something
 * with at least one contact point.
 */
using UnityEngine;

public class GenericCollisionImpactSound : MonoBehaviour {

    public void OnCollisionEnter(Collision collisionInfo)
    {
        GenericCollisionSounds collisionSoundContainer = AudioSourceManager.GetSFXCollection(GenericSFX.Collisions) as GenericCollisionSounds;

        if (collisionSoundContainer != null
            && collisionInfo.contacts != null
            && collisionInfo.contacts.Length > 0)
        {
            // The root of the first contact's other collider is treated as the object that was
            // struck.
            collisionSoundContainer.PlayCollisionSound(collisionInfo, collisionInfo.contacts[0].otherCollider.transform.GetRootParent().gameObject, gameObject);
        }
    }
}
