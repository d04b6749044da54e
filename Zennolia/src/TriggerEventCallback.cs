/*
 * Passes Unity trigger events to subscribers of OnTriggerCollision, sending this GameObject and
 * the other collider. eventType decides whether enter or exit is passed on; the other kind is
 * ignored, and nothing is raised when there are no subscribers.
 */
using UnityEngine;

public class TriggerEventCallback : MonoBehaviour
{
    void OnTriggerEnter(Collider collider)
    {
        if (eventType == TriggerEventType.OnEnter && OnTriggerCollision != null)
        {
            OnTriggerCollision(gameObject, collider);
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (eventType == TriggerEventType.OnExit && OnTriggerCollision != null)
        {
            OnTriggerCollision(gameObject, collider);
        }
    }

    public delegate void CollisionEventCallback(GameObject owner, Collider collider);

    public event TriggerEventCallback.CollisionEventCallback OnTriggerCollision;
    public TriggerEventType eventType = TriggerEventType.OnEnter;
}
