/*
 * Hosts a single-argument event on a GameObject and provides static helpers that subscribe or
 * unsubscribe handlers on it. Adding skips a delegate that is already in the invocation list, and
 * removing the last one destroys the component. Destroy only takes effect at the end of the frame.
 * _destroyPending marks such a component so that UseEventHandler and FindLiveHandler pass over it
 * and use or add another instance.
 */
using System;
using UnityEngine;

public abstract class GameObjectArgumentEventHandlerBase<T> : MonoBehaviour 
{
    private System.Action<T> _internalEvent;
    private bool _destroyPending;

    public event System.Action<T> Event
    {
        add
        {
            // Check to make sure the event isn't already appended
            if (_internalEvent != null)
            {
                Delegate[] invocationList = _internalEvent.GetInvocationList();

                for (int counter = 0; counter < invocationList.Length; ++counter)
                {
                    // Delegate equality compares target and method, so the same method on the same
                    // instance is stored once.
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

            // Destroyed when empty, so the next UseEventHandler creates a fresh one.
            if (_internalEvent == null)
            {
                _destroyPending = true;
                Destroy(this);
            }
        }
    }

    protected static void UseEventHandler<TEvent, TArg>(GameObject go, bool useHandler, System.Action<TArg> onHandler) where TEvent : GameObjectArgumentEventHandlerBase<TArg>
    {
        GameObjectArgumentEventHandlerBase<TArg> eventHandler = null;

        if (go != null)
        {
            if (useHandler)
            {
                eventHandler = go.EnsureComponent<TEvent>() as GameObjectArgumentEventHandlerBase<TArg>;
                // A handler already scheduled for destruction would take the subscription down
                // with it, so an undestroyed TEvent is used instead, or a new one is added.
                if (eventHandler._destroyPending)
                    eventHandler = FindLiveHandler<TEvent, TArg>(go) ?? go.AddComponent<TEvent>();
                eventHandler.Event += onHandler;
            }
            else
            {
                // Unsubscribing never creates a handler; when no live one exists the call does
                // nothing.
                eventHandler = FindLiveHandler<TEvent, TArg>(go);

                if (eventHandler != null)
                {
                    eventHandler.Event -= onHandler;
                }
            }
        }
    }

    private static GameObjectArgumentEventHandlerBase<TArg> FindLiveHandler<TEvent, TArg>(GameObject go) where TEvent : GameObjectArgumentEventHandlerBase<TArg>
    {
        TEvent[] handlers = go.GetComponents<TEvent>();

        for (int counter = 0; counter < handlers.Length; ++counter)
        {
            if (!handlers[counter]._destroyPending)
                return handlers[counter];
        }

        return null;
    }

    protected void SendEvent(T eventArgument)
    {
        if (_internalEvent != null)
            _internalEvent(eventArgument);
    }
}
