/*
 * Tracks how many entities and colliders overlap the grass in a single counter, turning the effect
 * on when the count reaches 1 and off when it falls below 1. Entities tagged "player" enter hiding
 * on entry and leave it on exit.
 */
using UnityEngine;

public class HideableGrassScript : MonoBehaviour, IEntityTriggerCollisionListener {

    public GameObject hazeEffect;

    private int collisionCount = 0;

    public void OnEntityTriggerEnter(Entity triggerEntity)
    {
        // Trigger entries and physical collisions share one count, so the effect stays on until
        // both kinds have left.
        collisionCount++;
        if(collisionCount == 1)
        {
            ActivateEffect();
        }
        // The brain is cast to PlayerBrain for tagged players.
        if (triggerEntity.gameObject.CheckTag("player"))
        {
            (triggerEntity.brain as PlayerBrain).EnterHiding();
        }
    }

    public void OnEntityTriggerExit(Entity triggerEntity)
    {
        collisionCount--;
        if (collisionCount < 1)
        {
            DeactivateEffect();
        }
        if (triggerEntity.gameObject.CheckTag("player"))
        {
            (triggerEntity.brain as PlayerBrain).ExitHiding();
        }
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        collisionCount++;
        if (collisionCount == 1)
        {
            ActivateEffect();
        }
    }

    private void OnCollisionExit(Collision collisionInfo)
    {
        collisionCount--;
        if (collisionCount < 1)
        {
            DeactivateEffect();
        }
    }

    private void ActivateEffect()
    {

    }

    private void DeactivateEffect()
    {

    }
}
