/*
 * Parameterless counterpart of the GameObject event host, with two shared host objects and a
 * top-priority handler added. Handlers attach either to a given GameObject or to one of two
 * GameObjects created on demand: one for the current scene and one kept across scene loads. Adding
 * ignores duplicates, and removing the last handler destroys the component, with _destroyPending
 * letting the helpers skip it. A handler flagged as top priority is moved to the end of the
 * invocation list whenever another handler is added, so SendEvent calls it last.
 */
using System;
using UnityEngine;

public abstract class GameObjectEventHandlerBase : MonoBehaviour
{
    private System.Action _internalEvent;
    private System.Action _topPriority;
    /// <summary>
    /// Set once this component has been scheduled for destruction at the end of the frame.
    /// </summary>
    private bool _destroyPending;

    /// <summary>
    /// These fields are static on a non-generic class, so every subclass shares the same two host
    /// GameObjects.
    /// </summary>
    private static GameObject _staticSceneInstance;
    private static GameObject _staticPersistantInstance;

    public event System.Action Event
    {
        add
        {
            // Check to make sure the event isn't already appended
            if (_internalEvent != null)
            {
                Delegate[] invocationList = _internalEvent.GetInvocationList();

                for (int counter = 0; counter < invocationList.Length; ++counter)
                {
                    if (invocationList[counter] == (Delegate)value)
                        return;
                }
            }

            // Otherwise add the event
            _internalEvent += value;
        }
        remove
        {
            _internalEvent -= value;

            if (_internalEvent == null)
            {
                _destroyPending = true;
                Destroy(this);
            }
        }
    }

    protected static void UseEventHandler<T>(bool useHandler, System.Action onHandler, bool persistantHandler = false, bool topPriority = false) where T : GameObjectEventHandlerBase
    {
        GameObject go = null;

        if (persistantHandler)
        {
            // Unity's overloaded null check is also true once the object has been destroyed, for
            // example the scene host after a scene unload, so a new host is created.
            if (_staticPersistantInstance == null)
            {
                _staticPersistantInstance = new GameObject("Persistant Event Handlers");
                UnityEngine.Object.DontDestroyOnLoad(_staticPersistantInstance);
            }

            go = _staticPersistantInstance;
        }
        else
        {
            if (_staticSceneInstance == null)
                _staticSceneInstance = new GameObject("Scene Event Handlers");

            go = _staticSceneInstance;
        }

        UseEventHandler<T>(go, useHandler, onHandler, topPriority);
    }

    protected static void UseEventHandler<T>(GameObject go, bool useHandler, System.Action onHandler, bool topPriority = false) where T : GameObjectEventHandlerBase
    {
        GameObjectEventHandlerBase eventHandler = null;

        if (go != null)
        {
            if (useHandler)
            {
                eventHandler = go.EnsureComponent<T>() as GameObjectEventHandlerBase;
                if (eventHandler._destroyPending)
                {
                    eventHandler = FindLiveHandler<T>(go);
                    if (eventHandler == null)
                        eventHandler = go.AddComponent<T>();
                }
                eventHandler.Event += onHandler;

                // We want to make sure that whatever event is listed as the top priority is always setup at the end of the invokation list
                if (topPriority)
                {
                    // Only the latest top-priority handler is remembered; one registered earlier
                    // with topPriority keeps its place but is no longer moved.
                    eventHandler._topPriority = onHandler;
                }
                else if (eventHandler._topPriority != null)
                {
                    // Removing and re-adding the stored delegate appends it last: with P
                    // registered as top priority and A added next, the list P, A becomes A, P.
                    eventHandler._internalEvent -= eventHandler._topPriority;
                    eventHandler._internalEvent += eventHandler._topPriority;
                }
            }
            else
            {
                eventHandler = FindLiveHandler<T>(go);

                if (eventHandler != null)
                {
                    // Clears the priority slot first, so a later add does not re-append the
                    // removed delegate.
                    if (eventHandler._topPriority == onHandler)
                        eventHandler._topPriority = null;

                    eventHandler.Event -= onHandler;
                }
            }
        }
    }

    private static GameObjectEventHandlerBase FindLiveHandler<T>(GameObject go) where T : GameObjectEventHandlerBase
    {
        T[] handlers = go.GetComponents<T>();
        for (int counter = 0; counter < handlers.Length; ++counter)
        {
            if (!handlers[counter]._destroyPending)
                return handlers[counter];
        }
        return null;
    }

    protected void SendEvent()
    {
        if (_internalEvent != null)
            _internalEvent();
    }
}
