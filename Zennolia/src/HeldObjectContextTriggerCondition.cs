/*
 * Context trigger condition that holds when no grabbable is configured or when the entering entity
 * is holding it.
 */
using UnityEngine;

public class HeldObjectContextTriggerCondition : MonoBehaviour, IContextTriggerCondition
{
    public GameObject grabbableObject;
    public IGrabbableObject heldObject;

    private void Awake()
    {
        // Stays null when the object is unset or lacks IGrabbableObject, which makes the condition
        // always pass.
        heldObject = grabbableObject == null ? null : grabbableObject.GetComponent(typeof(IGrabbableObject)) as IGrabbableObject;
    }

    public bool TriggerIsSatisfiedForEntity(Entity triggerEntity)
    {
        return heldObject == null || heldObject.IsGrabbedBy(triggerEntity.gameObject);
    }
}
