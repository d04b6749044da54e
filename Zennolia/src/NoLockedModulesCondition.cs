/*
 * Context trigger condition that holds only when the entity has no modules in the Locked state.
 */
using UnityEngine;

public class NoLockedModulesCondition : MonoBehaviour, IContextTriggerCondition
{
    public bool TriggerIsSatisfiedForEntity(Entity triggerEntity)
    {
        var entityModules = triggerEntity.GetModulesWithState(ModuleStates.Locked);
        return entityModules.Count == 0;
    }
}
