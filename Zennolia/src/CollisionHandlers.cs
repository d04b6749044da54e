/*
 * Merges Unity trigger contacts from several colliders into one view per object.
 * TriggerCollisionSubHandler components forward enter and exit calls, tagged with themselves, to a
 * TriggerCollisionRootHandler. The root keeps, for each Entity and SimpleCollisionObject, the set
 * of handlers currently touching it. Listeners on the root's GameObject hear only the first enter
 * and the last exit. A sub handler with no root buffers its enters and replays them from
 * UpdateManaged once a root is set. When the root is enabled, disabled or returned to the pool,
 * ForceCollisionExits drops every tracked contact and asks each object to force an exit for every
 * handler that had touched it.
 */
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

/// <summary>
/// Root of a compound trigger: reports from its own collider and from each sub handler are counted
/// per object, so overlapping colliders give listeners one enter and one exit.
/// </summary>
public class TriggerCollisionRootHandler : MonoBehaviour, IEntityTriggerCollisionHandler, ISimpleTriggerCollisionHandler
{
    /// <summary>
    /// Guards Activate and Deactivate so listeners are collected from the GameObject once per
    /// active period, even though both Awake and OnPoolEnable call Activate.
    /// </summary>
    private bool _active;
    
    /// <summary>
    /// Filled lazily by colliderEnabled.
    /// </summary>
    private Collider _collider;

    # region currentEntityCollisionsgen

    /// <summary>
    /// Maps each entity inside the trigger to the handlers (this root or its sub handlers)
    /// reporting contact. An entry exists only while its set is non-empty, because the last exit
    /// recycles the container and removes the key.
    /// </summary>
    private Dictionary<Entity, ReusableContainer<HashSet<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>> _currentEntityCollisions =
        new Dictionary<Entity, ReusableContainer<HashSet<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>>();
    
    /// <summary>
    /// Holding area used by ForceCollisionExits: entries move here from the current map before
    /// exits are forced, and it is cleared again before that method returns.
    /// </summary>
    private Dictionary<Entity, ReusableContainer<HashSet<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>> _disabledEntityCollisions =
        new Dictionary<Entity, ReusableContainer<HashSet<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>>();

    /// <summary>
    /// Same scheme as the entity maps, keyed by SimpleCollisionObject.
    /// </summary>
    private Dictionary<SimpleCollisionObject, ReusableContainer<HashSet<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>> _currentSimpleCollisions =
        new Dictionary<SimpleCollisionObject, ReusableContainer<HashSet<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>>();
    
    private Dictionary<SimpleCollisionObject, ReusableContainer<HashSet<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>> _disabledSimpleCollisions =
        new Dictionary<SimpleCollisionObject, ReusableContainer<HashSet<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>>();

    #endregion

    /// <summary>
    /// Sub handlers that SetSubHandlersActive switches when this root is enabled or disabled.
    /// </summary>
    private HashSet<TriggerCollisionSubHandler> _subHandlers = new HashSet<TriggerCollisionSubHandler>();
    
    /// <summary>
    /// These listeners get OnEntityTriggerEnter only when an entity goes from zero handlers to one,
    /// and OnEntityTriggerExit only when it drops back to zero.
    /// </summary>
    private HashSet<IEntityTriggerCollisionListener> _registeredEntityCollisionListeners = new HashSet<IEntityTriggerCollisionListener>();
    private HashSet<ISimpleTriggerCollisionListener> _registeredSimpleCollisionListeners = new HashSet<ISimpleTriggerCollisionListener>();

    public void RegisterSubHandler(TriggerCollisionSubHandler subHandler)
    {
        if (!_subHandlers.Contains(subHandler))
        {
            _subHandlers.Add(subHandler);
        }
    }

    public void DeregisterSubHandler(TriggerCollisionSubHandler subHandler)
    {
        _subHandlers.Remove(subHandler);
    }
    
    /// <summary>
    /// A contact on the root's own collider is recorded with the root itself as the handler.
    /// </summary>
    public void OnEntityTriggerEnter(Entity triggerEntity)
    {
        OnEntityTriggerEnter(triggerEntity, this);
    }
    
    /// <summary>
    /// Example: sub handlers A and B both overlap entity E. A's enter creates E's set {A} and
    /// notifies listeners. B's enter only adds B, giving {A, B}, with no second notification.
    /// </summary>
    public void OnEntityTriggerEnter(Entity triggerEntity, IEntityTriggerCollisionHandler subHandler)
    {
        // figure out if this is the first collision of not
        if (!_currentEntityCollisions.ContainsKey(triggerEntity))
        {
            _currentEntityCollisions.Add(triggerEntity, ReusableContainer<HashSet<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>.NewObject());

            // update listeners
            foreach (var triggerCollisionListener in _registeredEntityCollisionListeners)
            {
                triggerCollisionListener.OnEntityTriggerEnter(triggerEntity);
            }
        }

        // if this is the first collision track it, if not track it anyways
        if (_currentEntityCollisions.ContainsKey(triggerEntity))
        {
            _currentEntityCollisions[triggerEntity].Add(subHandler);
        }
    }
    
    public void OnEntityTriggerExit(Entity triggerEntity)
    {
        OnEntityTriggerExit(triggerEntity, this);
    }
    
    /// <summary>
    /// Continuing the example: A's exit leaves {B} and nothing is reported. B's exit empties the
    /// set, so the container is recycled, E's key is removed and listeners hear one exit.
    /// </summary>
    public void OnEntityTriggerExit(Entity triggerEntity, IEntityTriggerCollisionHandler subHandler)
    {
        // Exits for an entity whose isAlive is false are ignored, so its entry stays in the map
        // until ForceCollisionExits clears it.
        if (!triggerEntity.isAlive)
        {
            return;
        }
        
        if (_currentEntityCollisions.TryGetValue(triggerEntity, out var subHandlerContainer))
        {
            subHandlerContainer.Remove(subHandler);
            if (subHandlerContainer.Count == 0)
            {
                // The container is handed back only after its last handler leaves, and the key is
                // removed right after so no entry points at a recycled container.
                subHandlerContainer.Recycle();
                _currentEntityCollisions.Remove(triggerEntity);
                
                // update listeners
                foreach (var triggerCollisionListener in _registeredEntityCollisionListeners)
                {
                    triggerCollisionListener.OnEntityTriggerExit(triggerEntity);
                }
            }
        }
    }

    public void OnSimpleTriggerEnter(SimpleCollisionObject triggerSimpleObj)
    {
        OnSimpleTriggerEnter(triggerSimpleObj, this);
    }
    
    /// <summary>
    /// Mirrors the entity version for simple objects: listeners hear only the first enter.
    /// </summary>
    public void OnSimpleTriggerEnter(SimpleCollisionObject triggerSimpleObj, ISimpleTriggerCollisionHandler subHandler)
    {
        // figure out if this is the first collision of not
        if (!_currentSimpleCollisions.ContainsKey(triggerSimpleObj))
        {
            _currentSimpleCollisions.Add(triggerSimpleObj, ReusableContainer<HashSet<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>.NewObject());

            // update listeners
            foreach (var triggerCollisionListener in _registeredSimpleCollisionListeners)
            {
                triggerCollisionListener.OnSimpleTriggerEnter(triggerSimpleObj);
            }
        }

        // if this is the first collision track it, if not track it anyways
        if (_currentSimpleCollisions.ContainsKey(triggerSimpleObj))
        {
            _currentSimpleCollisions[triggerSimpleObj].Add(subHandler);
        }
    }
    
    public void OnSimpleTriggerExit(SimpleCollisionObject triggerSimpleObj)
    {
        OnSimpleTriggerExit(triggerSimpleObj, this);
    }
    
    public void OnSimpleTriggerExit(SimpleCollisionObject triggerSimpleObj, ISimpleTriggerCollisionHandler subHandler)
    {
        // Exits are ignored once the simple object's GameObject fails IsValid, leaving its entry
        // for ForceCollisionExits to clear.
        if (!triggerSimpleObj.gameObject.IsValid())
        {
            return;
        }
        
        if (_currentSimpleCollisions.TryGetValue(triggerSimpleObj, out var subHandlerContainer))
        {
            subHandlerContainer.Remove(subHandler);
            if (subHandlerContainer.Count == 0)
            {
                subHandlerContainer.Recycle();
                _currentSimpleCollisions.Remove(triggerSimpleObj);
                
                // update listeners
                foreach (var triggerCollisionListener in _registeredSimpleCollisionListeners)
                {
                    triggerCollisionListener.OnSimpleTriggerExit(triggerSimpleObj);
                }
            }
        }
    }

    /// <summary>
    /// Runs in two phases. First, every current entry is moved into the disabled maps and the
    /// current maps are cleared, so tracking restarts empty. Then ForceTriggerCollisionExit is
    /// called on each moved object once per handler that had touched it, and all containers are
    /// recycled. This method itself sends listeners no exit.
    /// </summary>
    public void ForceCollisionExits()
    {
        // Need to force exits so that entities/simple objects don't collide against removed
        // colliders
        // take a copy so that we don't modify during enumeration
        foreach (var entityCollision in _currentEntityCollisions)
        {
            // For Disable: We specifically stay because the object is being disabled not destroyed.
            // I don't know if I want to figure out why this is necessary right now
                   
            if (!_disabledEntityCollisions.ContainsKey(entityCollision.Key))
            {
                // If the key is already in the disabled map, that entry is kept and the current
                // container is recycled without merging its handlers in.
                _disabledEntityCollisions.Add(entityCollision.Key, entityCollision.Value);
            }
            else
            {
                entityCollision.Value.Recycle();
            }
        }
        
        if (_currentEntityCollisions.Count > 0)
        {
            _currentEntityCollisions.Clear();
        }

        foreach (var simpleCollision in _currentSimpleCollisions)
        {
            // For Disable: We specifically stay because the object is being disabled not destroyed.
            // I don't know if I want to figure out why this is necessary right now
                   
            if (!_disabledSimpleCollisions.ContainsKey(simpleCollision.Key))
            {
                _disabledSimpleCollisions.Add(simpleCollision.Key, simpleCollision.Value);
            }
            else
            {
                simpleCollision.Value.Recycle();
            }
        }
        
        if (_currentSimpleCollisions.Count > 0)
        {
            _currentSimpleCollisions.Clear();
        }
        
        // Entities
        foreach (var entityHandlerList in _disabledEntityCollisions)
        {
            // Handlers are copied into a pooled list, and the forced exits are called from that
            // list rather than from the set.
            var handlers = ReusableContainer<List<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>.NewObject();
            foreach (var handler in entityHandlerList.Value)
            {
                handlers.Add(handler);
            }
            
            foreach (var handler in handlers)
            {
                entityHandlerList.Key.ForceTriggerCollisionExit(handler);
            }
            
            // Both the moved set and the temporary list are returned for reuse once the forced
            // exits are done.
            entityHandlerList.Value.Recycle();
            handlers.Recycle();
        }
        
        if (_disabledEntityCollisions.Count > 0)
        {
            _disabledEntityCollisions.Clear();
        }

        // Simple Objects
        foreach (var simpleHandlerList in _disabledSimpleCollisions)
        {
            var handlers = ReusableContainer<List<ISimpleTriggerCollisionHandler>, ISimpleTriggerCollisionHandler>.NewObject();
            foreach (var handler in simpleHandlerList.Value)
            {
                handlers.Add(handler);
            }
            
            foreach (var handler in handlers)
            {
                simpleHandlerList.Key.ForceTriggerCollisionExit(handler);
            }
            
            simpleHandlerList.Value.Recycle();
            handlers.Recycle();
        }
        
        if (_disabledSimpleCollisions.Count > 0)
        {
            _disabledSimpleCollisions.Clear();
        }
    }

    # region MonoBehaviour Lifecycle

    /// <summary>
    /// Registers the listeners present at creation; OnPoolEnable repeats this after a pooled reuse
    /// has cleared them.
    /// </summary>
    private void Awake()
    {
        Activate();
    }

    /// <summary>
    /// Order matters here: stale contacts are dropped before the sub handlers are switched on.
    /// </summary>
    public void OnEnable()
    {
        // Force an exit for everything for now... doesn't seem to be an issue
        // unless an enemy goes from alive to dead in a single frame... even if that's the case
        // the enemy cannot be killed on the same frame as an AOE so we're fine... for now
        ForceCollisionExits();

        SetSubHandlersActive(true);
    }

    public void OnPoolEnable()
    {
        Activate();
    }

    /// <summary>
    /// GetComponents searches only this GameObject, so only listeners on the same object are
    /// registered automatically; others must call the Register methods.
    /// </summary>
    private void Activate()
    {
        if (!_active)
        {
            _active = true;
            var listeners = GetComponents(typeof(IEntityTriggerCollisionListener));
            foreach (var listener in listeners)
            {
                RegisterEntityTriggerCollisionListener((IEntityTriggerCollisionListener)listener);
            }
            
            var simpleListeners = GetComponents(typeof(ISimpleTriggerCollisionListener));
            foreach (var listener in simpleListeners)
            {
                RegisterSimpleTriggerCollisionListener((ISimpleTriggerCollisionListener)listener);
            }
        }

    }

    public void OnDisable()
    {
        // During application quit, no forced exits or sub handler changes are made.
        if (ApplicationStatusManager.ApplicationHasQuit)
        {
            return;
        }

        ForceCollisionExits();
        SetSubHandlersActive(false);
    }

    /// <summary>
    /// Returns false for a destroyed root (Unity's overloaded check on this), a missing or disabled
    /// Collider, or a GameObject inactive in the hierarchy. The Collider is looked up until found,
    /// then cached.
    /// </summary>
    public bool colliderEnabled
    {
        get
        {
            if (!this)
            {
                return false;
            }

            if (!_collider)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider && _collider.enabled && gameObject.activeInHierarchy;
        }
    }

    private void SetSubHandlersActive(bool active)
    {
        foreach (var subHandler in _subHandlers)
        {
            subHandler.SetSubHandlerActive(active);
        }
    }

    public void OnPoolDisable()
    {
        Deactivate();
    }

    /// <summary>
    /// Clearing the listener sets here means the next Activate collects listeners from the
    /// components again.
    /// </summary>
    private void Deactivate()
    {
        if (_active)
        {
            ForceCollisionExits();
            
            if (_registeredEntityCollisionListeners.Count > 0)
            {
                _registeredEntityCollisionListeners.Clear();
            }
            
            if (_registeredSimpleCollisionListeners.Count > 0)
            {
                _registeredSimpleCollisionListeners.Clear();
            }
            
            _active = false;
        }
    }
    # endregion

    # region Listeners

    /// <summary>
    /// A newly added listener is sent an enter for every entity already tracked, so it starts with
    /// the same view as existing listeners. Adding the same listener twice does nothing.
    /// </summary>
    public void RegisterEntityTriggerCollisionListener(IEntityTriggerCollisionListener listener)
    {
        if (!_registeredEntityCollisionListeners.Contains(listener))
        {
            _registeredEntityCollisionListeners.Add(listener);
            
            // For restarts
            foreach (var currentCollision in _currentEntityCollisions)
            {
                // Only keys that test true are replayed; the others go to the warning branch and
                // are skipped.
                if (currentCollision.Key)
                {
                    listener.OnEntityTriggerEnter(currentCollision.Key);
                }
                else
                {
                    if (LogSettings.LogWarning("CollisionHandlers", 0))
                    {
                        
                    }
                }
            }
        }
    }

    public void DeregisterTriggerCollisionListener(IEntityTriggerCollisionListener listener)
    {
        _registeredEntityCollisionListeners.Remove(listener);
    }
    
    /// <summary>
    /// Same replay for simple objects, but without the key check.
    /// </summary>
    public void RegisterSimpleTriggerCollisionListener(ISimpleTriggerCollisionListener listener)
    {
        if (!_registeredSimpleCollisionListeners.Contains(listener))
        {
            _registeredSimpleCollisionListeners.Add(listener);
            
            // For restarts
            foreach (var currentCollision in _currentSimpleCollisions)
            {
                listener.OnSimpleTriggerEnter(currentCollision.Key);
            }
        }
    }

    public void DeregisterTriggerCollisionListener(ISimpleTriggerCollisionListener listener)
    {
        _registeredSimpleCollisionListeners.Remove(listener);
    }
    # endregion
}

/// <summary>
/// Forwards trigger contacts from a secondary collider to its root handler, naming itself as the
/// handler, and buffers enters while no root is assigned.
/// </summary>
public class TriggerCollisionSubHandler : MonoBehaviour, IEntityTriggerCollisionHandler, ISimpleTriggerCollisionHandler, MonoBehaviourUpdateManager.IUpdateReceiver
{
    public TriggerCollisionRootHandler rootHandler;
    protected Collider _collider;
    /// <summary>
    /// Objects that entered while rootHandler was unset; UpdateManaged flushes them.
    /// </summary>
    private HashSet<Entity> _pendingEntityCollisions = new HashSet<Entity>();
    private HashSet<SimpleCollisionObject> _pendingSimpleCollisions = new HashSet<SimpleCollisionObject>();

    /// <summary>
    /// Moves registration from the old root to the new one; passing null only detaches. Pending
    /// contacts stay here and reach the new root on the next UpdateManaged.
    /// </summary>
    public void SetRootHandler(TriggerCollisionRootHandler newRootHandler)
    {
        if (rootHandler != newRootHandler)
        {
            if (rootHandler)
            {
                rootHandler.DeregisterSubHandler(this);
            }

            if (newRootHandler)
            {
                newRootHandler.RegisterSubHandler(this);
            }

            rootHandler = newRootHandler;
        }
    }

    public virtual void Awake()
    {
        if (rootHandler)
        {
            rootHandler.RegisterSubHandler(this);
        }
    }

    public virtual void OnDestroy()
    {
        if (ApplicationStatusManager.ApplicationHasQuit)
        {
            return;
        }
        
        if (rootHandler)
        {
            rootHandler.DeregisterSubHandler(this);
        }
    }

    public virtual void OnEntityTriggerEnter(Entity triggerEntity)
    {
        if (rootHandler)
        {
            rootHandler.OnEntityTriggerEnter(triggerEntity, this);
        }
        else
        {
            _pendingEntityCollisions.Add(triggerEntity);
        }
    }

    public virtual void OnEntityTriggerExit(Entity triggerEntity)
    {
        // While any entity enter is still pending, exits are only removed from the pending set and
        // are not forwarded, even when a root is set. Example: E enters with no root and leaves
        // before the next UpdateManaged; E is dropped from pending and the root never hears of it.
        if (rootHandler && _pendingEntityCollisions.Count == 0)
        {
            rootHandler.OnEntityTriggerExit(triggerEntity, this);
        }
        else
        {
            _pendingEntityCollisions.Remove(triggerEntity);
        }
    }
    
    public virtual void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject)
    {
        if (rootHandler)
        {
            rootHandler.OnSimpleTriggerEnter(simpleObject, this);
        }
        else
        {
            _pendingSimpleCollisions.Add(simpleObject);
        }
    }

    public virtual void OnSimpleTriggerExit(SimpleCollisionObject simpleObject)
    {
        // Same rule as entity exits, checked against the simple-object buffer.
        if (rootHandler && _pendingSimpleCollisions.Count == 0)
        {
            rootHandler.OnSimpleTriggerExit(simpleObject, this);
        }
        else
        {
            _pendingSimpleCollisions.Remove(simpleObject);
        }
    }
    
    /// <summary>
    /// Runs on each managed update while enabled. If a root is now set, every buffered enter is
    /// sent to it with this sub handler as the source, then the buffer is cleared.
    /// </summary>
    public virtual void UpdateManaged()
    {
        if (rootHandler)
        {
            if (_pendingEntityCollisions.Count > 0)
            {
                foreach (var entity in _pendingEntityCollisions)
                {
                    rootHandler.OnEntityTriggerEnter(entity, this);
                }

                if (_pendingEntityCollisions.Count > 0)
                {
                    _pendingEntityCollisions.Clear();
                }
            }
           
            if (_pendingSimpleCollisions.Count > 0)
            {
                foreach (var simpleObject in _pendingSimpleCollisions)
                {
                    rootHandler.OnSimpleTriggerEnter(simpleObject, this);
                }

                if (_pendingSimpleCollisions.Count > 0)
                {
                    _pendingSimpleCollisions.Clear();
                }
            }
        }
    }
    
    protected virtual void OnPoolEnable()
    {
        if (rootHandler)
        {
            rootHandler.RegisterSubHandler(this);
        }
    }

    /// <summary>
    /// Deregisters from the root and drops buffered entity enters; the simple-object buffer is left
    /// as it is.
    /// </summary>
    protected virtual void OnPoolDisable()
    {
        if (rootHandler)
        {
            rootHandler.DeregisterSubHandler(this);
        }

        if (_pendingEntityCollisions.Count > 0)
        {
            _pendingEntityCollisions.Clear();
        }
    }
    
    /// <summary>
    /// UpdateManaged is called only while this component is enabled, so buffered enters wait until
    /// it is.
    /// </summary>
    public virtual void OnEnable()
    {
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public virtual void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    /// <summary>
    /// Hook the root calls on its enable and disable; the base does nothing, so subclasses override
    /// it.
    /// </summary>
    public virtual void SetSubHandlerActive(bool active)
    {
    }

    /// <summary>
    /// Same checks as the root's colliderEnabled, applied to this component's own Collider.
    /// </summary>
    public bool colliderEnabled
    {
        get
        {
            if (!this)
            {
                return false;
            }

            if (!_collider)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider && _collider.enabled && gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Gives the update manager the MonoBehaviour behind this receiver.
    /// </summary>
    public MonoBehaviour receiver { get { return this; } }
}
