/*
 * Switches a configured set of components and child GameObjects on or off, optionally cascading to
 * DisableComponentsScript instances lower in the hierarchy. Behaviours are toggled through
 * enabled. Components listed in _copyableTypes have no enabled flag, so they are copied into a
 * saved-properties object and destroyed, then re-added from that copy when the state returns to
 * true. Removed and re-added components are queued in two side lists and applied to
 * _componentsToDisable only after the loop, because a List cannot change while it is being
 * enumerated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisableComponentsScript : MonoBehaviour
{
    public List<Component> _componentsToDisable;
    public List<GameObject> _childObjectsToDisable;

    private List<Component> _componentsToDisableDeleteList = new List<Component>();
    private List<Component> _componentsToDisableAddList = new List<Component>();
    /// <summary>
    /// Maps each component type that is destroyed instead of disabled to the
    /// IComponentSavedProperties type that holds its state; Rigidbody is the only entry.
    /// </summary>
    private Dictionary<Type, Type> _copyableTypes = new Dictionary<Type, Type> { { typeof(Rigidbody), typeof(RigidBodySavedProperties) } };
    /// <summary>
    /// Types left untouched when disableMovement is false, whether they would be disabled or
    /// destroyed.
    /// </summary>
    private List<Type> _movementTypes = new List<Type> { typeof(Rigidbody), typeof(RigidShipController) };
    private List<IComponentSavedProperties> _savedComponents = new List<IComponentSavedProperties>();

    public virtual void SetEnabledState(bool state, bool recursive = true, bool disableMovement = true)
    {
        if (recursive)
            CallRecursively(state);

        SetComponentState(state, disableMovement);
        SetChildObjectState(state);
    }

    private void CallRecursively(bool state)
    {
        // Passing true includes inactive children; the result also contains this component itself,
        // which the GameObject check below skips.
        DisableComponentsScript[] childDisableScripts = this.GetComponentsInChildren<DisableComponentsScript>(true);

        foreach (DisableComponentsScript curDisableScript in childDisableScripts)
        {
            // Each child call uses the default arguments, so it recurses again and always disables
            // movement. A script two levels down is therefore reached both through its parent
            // script and directly from here.
            if (curDisableScript.gameObject != this.gameObject)
                curDisableScript.SetEnabledState(state);
        }
    }

    private void SetComponentState(bool state, bool disableMovement)
    {
        foreach (Component curComponent in _componentsToDisable)
        {
            // Rigidbody is not a Behaviour, so it falls through to the copyable branch; a
            // Behaviour is only toggled, never destroyed.
            if (typeof(Behaviour).IsAssignableFrom(curComponent.GetType()))
            {
                if (disableMovement || !_movementTypes.Contains(curComponent.GetType()))
                    (curComponent as Behaviour).enabled = state;
            }
            else if (_copyableTypes.ContainsKey(curComponent.GetType()))
            {
                if (!state && (disableMovement || !_movementTypes.Contains(curComponent.GetType())))
                    SaveAndDestroyComponent(curComponent);
            }
        }

        // If state is enabled then regenerate all the destroyed components
        if (state == true)
        {
            // Iterates a copy because CreateAndRestoreComponent removes each entry from
            // _savedComponents. Restoring ignores disableMovement, so a saved Rigidbody comes back
            // even on SetEnabledState(true, true, false).
            List<IComponentSavedProperties> componentList = new List<IComponentSavedProperties>(_savedComponents);
            foreach (IComponentSavedProperties curSavedComponent in componentList)
            {
                CreateAndRestoreComponent(curSavedComponent);
            }
        }

        CleanUpComponentsToDisable();
    }

    private void SetChildObjectState(bool state)
    {
        foreach (GameObject curObject in _childObjectsToDisable)
        {
            curObject.SetActive(state);
        }
    }

    private void CleanUpComponentsToDisable()
    {
        // Remove all of the old components that were destroyed
        foreach (Component destroyedComponent in _componentsToDisableDeleteList)
        {
            _componentsToDisable.Remove(destroyedComponent);
        }

        // Add any new components if any were re-generated
        foreach (Component newComponent in _componentsToDisableAddList)
        {
            _componentsToDisable.Add(newComponent);
        }

        _componentsToDisableDeleteList.Clear();
        _componentsToDisableAddList.Clear();
    }

    private void SaveAndDestroyComponent(Component curComponent)
    {
        // Create a saved component
        Type tempSavedType = _copyableTypes[curComponent.GetType()];
        IComponentSavedProperties savedComponent = Activator.CreateInstance(tempSavedType) as IComponentSavedProperties;

        // Copy relevant information we need from the original component
        savedComponent.CopyFromComponentToSaved(curComponent);
        _savedComponents.Add(savedComponent);

        // Mark the original component for deletion / removal from _componentsToDisable
        _componentsToDisableDeleteList.Add(curComponent);

        //Destroy the original component
        Destroy(curComponent);
    }

    private void CreateAndRestoreComponent(IComponentSavedProperties curSavedComponent)
    {
        // The replacement takes the saved object's base type and is added to this script's own
        // GameObject.
        Component newComponent = this.gameObject.AddComponent(curSavedComponent.GetBaseType());
        curSavedComponent.CopyFromSavedToComponent(newComponent);
        _savedComponents.Remove(curSavedComponent);
        _componentsToDisableAddList.Add(newComponent);
    }
}
