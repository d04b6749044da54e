/*
 * Builds a game entity out of swappable modules: one fixed slot per ModuleType in moduleDefs, plus
 * a growable abilityDefs list. Modules come from prefabs, or for static entities from pre-placed
 * children that are reactivated; each is parented to the entity and initialized body-first, and
 * the typed getters return a shared dummy when a slot is empty. Entity-wide state flags such as
 * Background and Grabbed are pushed down to every module, and going to background waits frame by
 * frame for locked modules before silently exiting trigger contacts. Collision events are routed
 * from added handler components to the modules registered per collider, and trigger contacts are
 * counted per handler so a handler is notified only on the first contact and after the last. Stat
 * modifiers feed a stat table created in Start and raise onStatTableDidChange when any is actually
 * added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class Entity : MonoBehaviour, IGrabbableObject
{
    public static bool notifyIfPooledModule = false;

    /// <summary>
    /// Serialized per-slot record: prefab is what CreateModule instantiates and instance is the
    /// live module, and a slot counts as empty when instance is null.
    /// </summary>
    [System.Serializable]
    public class ModuleDefinition
    {
        public GameObject prefab;
        public Module instance;
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;
    }

    /// <summary>
    /// Fixed module slots, sized (int)ModuleType.Ability so indices 0 to 7 run Brain through
    /// HUDRenderer; for example moduleDefs[(int)ModuleType.Body] is moduleDefs[1]. Every loop over
    /// this array reads each element's instance without a null check, so each slot needs a
    /// ModuleDefinition object.
    /// </summary>
    public ModuleDefinition[] moduleDefs = new ModuleDefinition[(int)ModuleType.Ability];
    /// <summary>
    /// Ability slots; each entry's index is handed to its module through SetAbilityModuleIndex, so
    /// detaching leaves the entry in place with a null instance rather than shifting later
    /// abilities.
    /// </summary>
    public List<ModuleDefinition> abilityDefs = new List<ModuleDefinition>();
    /// <summary>
    /// Scratch list that every GetModulesWithState call clears, fills and returns.
    /// </summary>
    private List<Module> _modulesByState = new List<Module>();
    /// <summary>
    /// Maps one of the entity's own colliders to every module registered for its collision events.
    /// </summary>
    private Dictionary<Collider, List<CollisionReceiver>> _collisionReceivers = new Dictionary<Collider, List<CollisionReceiver>>();
    /// <summary>
    /// For each trigger handler currently touched, the pooled set of this entity's trigger
    /// colliders touching it; an entry exists only while its set is non-empty.
    /// </summary>
    private Dictionary<IEntityTriggerCollisionHandler, ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>> _triggerCollisions = new Dictionary<IEntityTriggerCollisionHandler, ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>>();

    [SerializeField]
    protected string _dataLookupKey;

    /// <summary>
    /// Created in Start from DataLookupKey, so it is null before Start and stat modifiers added
    /// earlier are dropped.
    /// </summary>
    protected ModifiedStatTable _statTable;

    /// <summary>
    /// Raised once per AddStatModifier or AddStatModiferList call in which at least one modifier
    /// was actually added.
    /// </summary>
    public System.Action onStatTableDidChange;

    public ObjectiveTargetOverlay _objectiveOverlay;

    public bool _statsBeingModifiedByAura;

    virtual public string DataLookupKey
    {
        get { return _dataLookupKey; }
        set { _dataLookupKey = value; }
    }

    /// <summary>
    /// Returns the same key as DataLookupKey here; being virtual, a subclass can give a base key
    /// that differs from its lookup key.
    /// </summary>
    virtual public string DataLookupBaseKey
    {
        get { return _dataLookupKey; }
    }

    public IStatTable statTable
    {
        get { return _statTable; }
    }

    /// <summary>
    /// Unlike the other module getters this has no dummy fallback: it returns null when the Body
    /// slot is empty, and the as cast also gives null if the instance is not a BodyModule.
    /// </summary>
    virtual public BodyModule body
    {
        get
        {
            return moduleDefs[(int)ModuleType.Body].instance as BodyModule;
        }
    }

    /// <summary>
    /// An empty Brain slot yields the shared Brain.dummyModule instead of null; the other interface
    /// getters below follow the same pattern with their own dummy. A filled slot whose instance
    /// does not implement the interface still yields null from the as cast.
    /// </summary>
    virtual public IBrain brain
    {
        get
        {
            return moduleDefs[(int)ModuleType.Brain].instance != null ? moduleDefs[(int)ModuleType.Brain].instance as IBrain : Brain.dummyModule;
        }
    }

    virtual public IEnergyModule energy
    {
        get
        {
            return moduleDefs[(int)ModuleType.Energy].instance != null ? moduleDefs[(int)ModuleType.Energy].instance as IEnergyModule : EnergyModule.dummyModule;
        }
    }

    virtual public IDamageModule damage
    {
        get
        {
            return moduleDefs[(int)ModuleType.Damage].instance != null ? moduleDefs[(int)ModuleType.Damage].instance as IDamageModule : DamageModule.dummyModule;
        }
    }

    virtual public IMobilityModule mobility
    {
        get
        {
            return moduleDefs[(int)ModuleType.Mobility].instance != null ? moduleDefs[(int)ModuleType.Mobility].instance as IMobilityModule : MobilityModule.dummyModule;
        }
    }

    virtual public ISensorsModule sensors
    {
        get
        {
            return moduleDefs[(int)ModuleType.Sensors].instance != null ? moduleDefs[(int)ModuleType.Sensors].instance as ISensorsModule : SensorsModule.dummyModule;
        }
    }

    virtual public IVoiceModule voice
    {
        get
        {
            return moduleDefs[(int)ModuleType.Voice].instance != null ? moduleDefs[(int)ModuleType.Voice].instance as IVoiceModule : VoiceModule.dummyModule;
        }
    }

    virtual public IHUDRendererModule hudRenderer
    {
        get
        {
            return moduleDefs[(int)ModuleType.HUDRenderer].instance != null ? moduleDefs[(int)ModuleType.HUDRenderer].instance as IHUDRendererModule : HUDRendererModule.dummyModule;
        }
    }

    /// <summary>
    /// Created on first access and cached; it wraps this entity instead of copying abilityDefs, so
    /// every lookup reads the current list.
    /// </summary>
    public AbilityModuleDefinitions abilities
    {
        get
        {
            if (_abilities == null)
            {
                _abilities = new AbilityModuleDefinitions(this);
            }

            return _abilities;
        }
    }

    /// <summary>
    /// Collects fixed modules first, then abilities, whose instance exists and passes HasState with
    /// the given target and ignored flags. The result is the shared _modulesByState, cleared at the
    /// start of each call, so a caller must copy it before calling again. The implicit bool test on
    /// instance also skips modules Unity has destroyed.
    /// </summary>
    public List<Module> GetModulesWithState(ModuleStates targetStates, ModuleStates ignoredStates = ModuleStates.None)
    {
        _modulesByState.Clear();
        for(int i = 0; i < moduleDefs.Length; i++)
        {
            ModuleDefinition moduleDef = moduleDefs[i];
            if(moduleDef.instance && moduleDef.instance.HasState(targetStates, ignoredStates))
            {
                _modulesByState.Add(moduleDef.instance);
            }
        }

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition moduleDef = abilityDefs[i];
            if(moduleDef.instance && moduleDef.instance.HasState(targetStates, ignoredStates))
            {
                _modulesByState.Add(moduleDef.instance);
            }
        }

        return _modulesByState;
    }

    /// <summary>
    /// Adds a state flag to every existing module, fixed slots before abilities; RemoveEntityState
    /// below mirrors it, and GrabObject and ReleaseObject use the pair for Grabbed.
    /// </summary>
    public void AddEntityState(ModuleStates state)
    {
        for(int i = 0; i < moduleDefs.Length; i++)
        {
            ModuleDefinition module = moduleDefs[i];
            if(module.instance != null)
            {
                module.instance.AddModuleState(state);
            }
        }

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition module = abilityDefs[i];
            if(module.instance != null)
            {
                module.instance.AddModuleState(state);
            }
        }
    }

    public void RemoveEntityState(ModuleStates state)
    {
        for(int i = 0; i < moduleDefs.Length; i++)
        {
            ModuleDefinition module = moduleDefs[i];
            if(module.instance != null)
            {
                module.instance.RemoveModuleState(state);
            }
        }

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition module = abilityDefs[i];
            if(module.instance != null)
            {
                module.instance.RemoveModuleState(state);
            }
        }
    }

    /// <summary>
    /// False hands over to SetEntityBackgroundState. True first clears _backgroundStateSet, which
    /// also ends a running WaitForLockedModules loop without it re-entering background, then strips
    /// Background from abilities and then fixed modules.
    /// </summary>
    public void SetEntityActive(bool setActive)
    {
        if(!setActive) SetEntityBackgroundState();
        else
        {
            _backgroundStateSet = false;

            for(int i = 0; i < abilityDefs.Count; i++)
            {
                ModuleDefinition module = abilityDefs[i];
                if(module.instance == null) continue;
                module.instance.RemoveModuleState(ModuleStates.Background);
            }

            for(int i = 0; i < moduleDefs.Length; i++)
            {
                ModuleDefinition module = moduleDefs[i];
                if(module.instance == null) continue;
                module.instance.RemoveModuleState(ModuleStates.Background);
            }
        }
    }

    /// <summary>
    /// Marks every module Background and notes whether any carries the Locked flag. If one does,
    /// WaitForLockedModules polls until none do and then calls this method again; otherwise trigger
    /// contacts are silently exited one frame later. Example: an ability still Locked makes the
    /// first pass start the wait, and once it unlocks the second pass reaches
    /// DelaySilentTriggerExit.
    /// </summary>
    protected void SetEntityBackgroundState()
    {
        _backgroundStateSet = true;
        bool waitForLockedModules = false;

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition module = abilityDefs[i];
            if(module.instance == null) continue;
            module.instance.AddModuleState(ModuleStates.Background);
            if((module.instance.moduleState & ModuleStates.Locked) != 0) waitForLockedModules = true;
        }

        for(int i = 0; i < moduleDefs.Length; i++)
        {
            ModuleDefinition module = moduleDefs[i];
            if(module.instance == null) continue;
            module.instance.AddModuleState(ModuleStates.Background);
            if((module.instance.moduleState & ModuleStates.Locked) != 0) waitForLockedModules = true;
        }

        if(waitForLockedModules)
        {
            StartCoroutine(WaitForLockedModules());
        }
        else
        {
            StartCoroutine(DelaySilentTriggerExit());
        }
    }

    /// <summary>
    /// True from SetEntityBackgroundState until SetEntityActive(true); WaitForLockedModules checks
    /// it each frame so it stops if the entity is reactivated meanwhile.
    /// </summary>
    private bool _backgroundStateSet = false;
    /// <summary>
    /// Each frame scans abilities and then fixed modules for the Locked flag, stopping at the first
    /// hit. The loop yields before testing its condition, so it waits at least one frame, and exits
    /// when nothing is locked or background was cancelled. Only if background still holds does it
    /// rerun SetEntityBackgroundState, which re-adds Background and re-checks the locks.
    /// </summary>
    private IEnumerator WaitForLockedModules()
    {
        bool modulesLocked = false;
        do
        {
            modulesLocked = false;

            for(int i = 0; i < abilityDefs.Count; i++)
            {
                ModuleDefinition module = abilityDefs[i];
                if(module.instance != null && (module.instance.moduleState & ModuleStates.Locked) != 0)
                {
                    modulesLocked = true;
                    break;
                }
            }

            if(!modulesLocked)
            {
                for(int i = 0; i < moduleDefs.Length; i++)
                {
                    ModuleDefinition module = moduleDefs[i];
                    if(module.instance != null && (module.instance.moduleState & ModuleStates.Locked) != 0)
                    {
                        modulesLocked = true;
                        break;
                    }
                }
            }

            yield return null;
        }
        while(modulesLocked && _backgroundStateSet);

        if(_backgroundStateSet) SetEntityBackgroundState();
    }

    /// <summary>
    /// Waits one frame, then gathers every EntityTriggerCollider under the body module's GameObject
    /// into a pooled list, calls SilentTriggerExit on each and returns the list to the pool. It
    /// reads the Body slot directly, so the body instance must still exist by then.
    /// </summary>
    private IEnumerator DelaySilentTriggerExit()
    {
        yield return null;

        var triggerColliders = ReusablePrioritizedObjectBase<ReusableContainer<List<EntityTriggerCollider>, EntityTriggerCollider>>.NewObject();
        moduleDefs[(int)ModuleType.Body].instance.gameObject.GetComponentsInAllChildren<EntityTriggerCollider>(triggerColliders.container, false);
        for(int i = 0; i < triggerColliders.Count; i++) triggerColliders.container[i].SilentTriggerExit();
        triggerColliders.Recycle();
    }

    TagsComponent _tagsRef;
    public TagsComponent tags
    {
        get
        {
            // Cached on first use; Unity's bool conversion makes it fetch again while the cached
            // component is missing or destroyed.
            if(!_tagsRef) _tagsRef = GetComponent<TagsComponent>();
            return _tagsRef;
        }
    }

    TrackableObject _trackableObjectRef;
    public TrackableObject trackableObject
    {
        get
        {
            // Same caching rule as tags.
            if(!_trackableObjectRef) _trackableObjectRef = GetComponent<TrackableObject>();
            return _trackableObjectRef;
        }
    }

    /// <summary>
    /// Static entities keep pre-placed module children in their slots instead of instantiating from
    /// prefabs; isInstantiated lets InitializeEntity and UninitalizeEntity return early when called
    /// twice.
    /// </summary>
    public bool isStatic;
    public bool isInstantiated;
    public bool isAlive
    {
        get;
        protected set;
    }

    /// <summary>
    /// For static entities the pre-placed modules are deactivated here and reactivated by
    /// InstantiateModules when the entity initializes. The aura stat handler is created for every
    /// entity.
    /// </summary>
    virtual protected void Awake()
    {
        if(isStatic)
        {
            for(int i = 0; i < moduleDefs.Length; i++)
            {
                if(moduleDefs[i].instance != null)
                {
                    moduleDefs[i].instance.gameObject.SetActive(false);
                }
            }

            for(int i = 0; i < abilityDefs.Count; i++)
            {
                if(abilityDefs[i].instance != null)
                {
                    abilityDefs[i].instance.gameObject.SetActive(false);
                }
            }
        }

        _auraModifyStatsHandler = new AuraModifyStatsEntityHandler(this);
    }

    /// <summary>
    /// On enable the entity re-initializes; on disable its modules are torn down with
    /// perserveBodyModule set to true, so the body stays attached for the next use.
    /// </summary>
    virtual protected void OnPoolEnable()
    {
        InitializeEntity();
    }

    virtual protected void OnPoolDisable()
    {
        UninitalizeEntity(true);
    }

    /// <summary>
    /// The stat table is created only once, so later initializations keep the same table.
    /// InitializeEntity may also be reached through OnPoolEnable, and its isInstantiated guard
    /// makes the second call do nothing.
    /// </summary>
    virtual protected void Start()
    {
        if(_statTable == null)
        {
            _statTable = Singleton<EntityStatManager>.Instance.CreateModifiableStatTable(this.DataLookupKey);
        }

        InitializeEntity();
    }

    /// <summary>
    /// Creates modules, then initializes them, then flags the entity instantiated and alive; the
    /// order matters because InitializeModules reads the Body instance that InstantiateModules
    /// creates.
    /// </summary>
    virtual protected void InitializeEntity()
    {
        if(isInstantiated) return;

        InstantiateModules();
        InitializeModules();
        isInstantiated = true;
        isAlive = true;
    }

    /// <summary>
    /// Clears the alive and instantiated flags first, then detaches and destroys every fixed module
    /// except the body, then every ability instance, and last the body unless perserveBodyModule is
    /// true. Ability entries stay in abilityDefs with a null instance, and the entity leaves the
    /// entity list at the end.
    /// </summary>
    virtual protected void UninitalizeEntity(bool perserveBodyModule = false)
    {
        if(!isInstantiated) return;

        isAlive = false;
        isInstantiated = false;

        for(int i = 0; i < moduleDefs.Length; i++)
        {
            if(i == (int)ModuleType.Body) continue;

            ModuleDefinition moduleDef = moduleDefs[i];
            if(moduleDef.instance)
            {
                DetachModule((ModuleType)i, true);
            }
        }

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition moduleDef = abilityDefs[i];
            if(moduleDef.instance)
            {
                DetachAbilityModuleByIndex(i, true);
            }
        }

        if(!perserveBodyModule)
        {
            DetachModule(ModuleType.Body, true);
        }

        this.RemoveEntityFromEntityList();
    }

    /// <summary>
    /// Initializes the body first, which therefore must exist, then the other fixed modules and the
    /// abilities not yet initialized. Each ability is told its index in abilityDefs just before
    /// Initialize; for example the third entry gets 2.
    /// </summary>
    public void InitializeModules()
    {
        if(!moduleDefs[(int)ModuleType.Body].instance.isInitialized) moduleDefs[(int)ModuleType.Body].instance.Initialize();
        for(int i = 0; i < moduleDefs.Length; i++)
        {
            if(i == (int)ModuleType.Body) continue;

            ModuleDefinition moduleDef = moduleDefs[i];
            if(moduleDef.instance != null && !moduleDef.instance.isInitialized)
            {
                moduleDef.instance.Initialize();
            }
        }

        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition moduleDef = abilityDefs[i];
            if(moduleDef.instance != null && !moduleDef.instance.isInitialized)
            {
                (moduleDef.instance as AbilityModule).SetAbilityModuleIndex(i);
                moduleDef.instance.Initialize();
            }
        }
    }

    /// <summary>
    /// Clears the body's initialized flag so the next InitializeModules runs its Initialize again.
    /// </summary>
    public void ResetBodyModuleInitialized()
    {
        moduleDefs[(int)ModuleType.Body].instance.ResetInitializedState();
    }

    /// <summary>
    /// Resets the body module as well as every ability instance, so a following InitializeModules
    /// re-initializes all of them while other fixed modules keep their state.
    /// </summary>
    public void ResetAbilityModulesInitialized()
    {
        moduleDefs[(int)ModuleType.Body].instance.ResetInitializedState();
        for(int i = 0; i < abilityDefs.Count; i++)
        {
            ModuleDefinition moduleDef = abilityDefs[i];
            if(moduleDef.instance != null)
            {
                moduleDef.instance.ResetInitializedState();
            }
        }
    }

    /// <summary>
    /// Non-static entities create the body first, then the other slots and the abilities from their
    /// prefabs; CreateModule skips slots that already hold an instance or have no prefab. Static
    /// entities only bind their pre-placed modules to this entity and reactivate them.
    /// </summary>
    protected void InstantiateModules()
    {
        if(!isStatic)
        {
            CreateModule(moduleDefs[(int)ModuleType.Body]);
            for(int i = 0; i < moduleDefs.Length; i++)
            {
                if(i == (int)ModuleType.Body) continue;

                CreateModule(moduleDefs[i]);
            }

            for(int i = 0; i < abilityDefs.Count; i++)
            {
                CreateModule(abilityDefs[i]);
            }
        }
        else
        {
            for(int i = 0; i < moduleDefs.Length; i++)
            {
                if(moduleDefs[i].instance != null)
                {
                    moduleDefs[i].instance.entity = this;
                    moduleDefs[i].instance.gameObject.SetActive(true);
                }
            }

            for(int i = 0; i < abilityDefs.Count; i++)
            {
                if(abilityDefs[i].instance != null)
                {
                    abilityDefs[i].instance.entity = this;
                    abilityDefs[i].instance.gameObject.SetActive(true);
                }
            }
        }
    }

    virtual protected void OnStatTableDidChange()
    {
        if(onStatTableDidChange != null) onStatTableDidChange();
    }

    /// <summary>
    /// Fires the change callback only when the item was actually added.
    /// </summary>
    virtual public void AddStatModifier(EntityStatModifier entityStatModifier)
    {
        if(AddStatModifierItem(entityStatModifier))
        {
            OnStatTableDidChange();
        }
    }

    /// <summary>
    /// The non-short-circuit |= keeps adding every item after the first success, and the callback
    /// fires once for the whole batch. A null list, or one where nothing is added, raises nothing.
    /// </summary>
    virtual public void AddStatModiferList(List<EntityStatModifier> entityStatModifiers)
    {
        bool statModifierWasAdded = false;
        if(entityStatModifiers != null)
        {
            for(int i = 0; i < entityStatModifiers.Count; i++)
            {
                statModifierWasAdded |= AddStatModifierItem(entityStatModifiers[i]);
            }
        }

        if(statModifierWasAdded)
        {
            OnStatTableDidChange();
        }
    }

    /// <summary>
    /// Returns false and adds nothing when the stat table does not exist yet or the modifier is
    /// null.
    /// </summary>
    virtual protected bool AddStatModifierItem(EntityStatModifier entityStatModifier)
    {
        bool statModifierWasAdded = false;
        if(this._statTable != null)
        {
            if(entityStatModifier != null)
            {
                statModifierWasAdded = true;
                this._statTable.AddModifier(entityStatModifier);
            }
        }

        return statModifierWasAdded;
    }

    /// <summary>
    /// Bit flags, so one registration can ask for several events; OnEnter | OnExit is 5.
    /// </summary>
    [System.Flags]
    public enum CollisionType
    {
        None = 0,
        OnEnter = 1,
        OnStay = 2,
        OnExit = 4
    }

    /// <summary>
    /// One module's subscription to events of a collider, stored under that collider in
    /// _collisionReceivers.
    /// </summary>
    private struct CollisionReceiver
    {
        public Collider collider;
        public Module module;
        public CollisionType collisionType;
    }

    /// <summary>
    /// Entry points for the handler components that RegisterCollider adds; each forwards the
    /// collision tagged with its event type.
    /// </summary>
    public void OnSocketCollisionEnter(Collision collision)
    {
        ForwardCollisionEvent(collision, CollisionType.OnEnter);
    }

    public void OnSocketCollisionStay(Collision collision)
    {
        ForwardCollisionEvent(collision, CollisionType.OnStay);
    }

    public void OnSocketCollisionExit(Collision collision)
    {
        ForwardCollisionEvent(collision, CollisionType.OnExit);
    }

    /// <summary>
    /// Looks up receivers by this entity's own collider from the first contact, then forwards to
    /// each receiver whose flags include the event and whose module implements the matching
    /// detailed interface. Example: a receiver registered with 5 gets enter and exit but not stay,
    /// since 5 &amp; 2 is 0.
    /// </summary>
    private void ForwardCollisionEvent(Collision collision, CollisionType collisionType)
    {
        List<CollisionReceiver> collisionReceivers;
        if(_collisionReceivers.TryGetValue(collision.contacts[0].thisCollider, out collisionReceivers))
        {
            for(int i = 0; i < collisionReceivers.Count; i++)
            {
                CollisionReceiver collisionReceiver = collisionReceivers[i];
                if((collisionReceiver.collisionType & collisionType) == collisionType)
                {
                    if(collisionType == CollisionType.OnEnter)
                    {
                        ICollisionEnterDetailed collisionEnter = collisionReceiver.module as ICollisionEnterDetailed;
                        if(collisionEnter != null) collisionEnter.OnCollisionEnter(collision);
                    }
                    else if(collisionType == CollisionType.OnStay)
                    {
                        ICollisionStayDetailed collisionStay = collisionReceiver.module as ICollisionStayDetailed;
                        if(collisionStay != null) collisionStay.OnCollisionStay(collision);
                    }
                    else if(collisionType == CollisionType.OnExit)
                    {
                        ICollisionExitDetailed collisionExit = collisionReceiver.module as ICollisionExitDetailed;
                        if(collisionExit != null) collisionExit.OnCollisionExit(collision);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Receiver counts per event type across all colliders; a count going from 0 to 1 adds that
    /// event's handler component, and one dropping to 0 destroys it.
    /// </summary>
    private int _onEnterReceivers;
    private int _onStayReceivers;
    private int _onExitReceivers;
    /// <summary>
    /// Appends a receiver for the module under the collider, creating its list on first use.
    /// Registering the same module twice adds two entries and counts twice. Handler components are
    /// added only in play mode, though the counts rise in edit mode too. Example: OnEnter | OnStay
    /// on a fresh entity adds the enter and stay handlers and leaves counts 1, 1, 0.
    /// </summary>
    public void RegisterCollider(Collider collider, Module module, CollisionType collisionType)
    {
        if(!_collisionReceivers.ContainsKey(collider))
        {
            _collisionReceivers.Add(collider, new List<CollisionReceiver>());
        }

        CollisionReceiver collisionReceiver = new CollisionReceiver();
        collisionReceiver.collisionType = collisionType;
        collisionReceiver.module = module;
        _collisionReceivers[collider].Add(collisionReceiver);

        if((collisionType & CollisionType.OnEnter) == CollisionType.OnEnter)
        {
            if(_onEnterReceivers == 0 && Application.isPlaying)
            {
                gameObject.AddComponent<EntityOnCollisionEnterHandler>();
            }

            _onEnterReceivers++;
        }
        if((collisionType & CollisionType.OnStay) == CollisionType.OnStay)
        {
            if(_onStayReceivers == 0 && Application.isPlaying)
            {
                gameObject.AddComponent<EntityOnCollisionStayHandler>();
            }

            _onStayReceivers++;
        }
        if((collisionType & CollisionType.OnExit) == CollisionType.OnExit)
        {
            if(_onExitReceivers == 0 && Application.isPlaying)
            {
                gameObject.AddComponent<EntityOnCollisionExitHandler>();
            }

            _onExitReceivers++;
        }
    }

    /// <summary>
    /// Removes only the first entry for this module under the collider, drops the collider key once
    /// its list is empty, and decrements the counts for the flags that entry carried, destroying a
    /// handler component when its count reaches 0.
    /// </summary>
    public void UnregisterCollider(Collider collider, Module module)
    {
        if(!_collisionReceivers.ContainsKey(collider)) return;

        List<CollisionReceiver> collisionReceivers = _collisionReceivers[collider];
        for(int i = 0; i < collisionReceivers.Count; i++)
        {
            CollisionReceiver collisionReceiver = collisionReceivers[i];
            if(collisionReceiver.module == module)
            {
                collisionReceivers.RemoveAt(i);
                if(collisionReceivers.Count == 0)
                {
                    _collisionReceivers.Remove(collider);
                }

                CollisionType collisionType = collisionReceiver.collisionType;
                if((collisionType & CollisionType.OnEnter) == CollisionType.OnEnter)
                {
                    _onEnterReceivers--;
                    if(_onEnterReceivers == 0)
                    {
                        EntityOnCollisionEnterHandler handler = gameObject.GetComponent<EntityOnCollisionEnterHandler>();
                        Destroy(handler);
                    }
                }

                if((collisionType & CollisionType.OnStay) == CollisionType.OnStay)
                {
                    _onStayReceivers--;
                    if(_onStayReceivers == 0)
                    {
                        EntityOnCollisionStayHandler handler = gameObject.GetComponent<EntityOnCollisionStayHandler>();
                        Destroy(handler);
                    }
                }

                if((collisionType & CollisionType.OnExit) == CollisionType.OnExit)
                {
                    _onExitReceivers--;
                    if(_onExitReceivers == 0)
                    {
                        EntityOnCollisionExitHandler handler = gameObject.GetComponent<EntityOnCollisionExitHandler>();
                        Destroy(handler);
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Sets the slot's prefab and instantiates it; if the slot already holds an instance the prefab
    /// is still replaced but nothing is created.
    /// </summary>
    public void CreateModule(ModuleType type, GameObject prefab)
    {
        ModuleDefinition moduleDef = moduleDefs[(int)type];
        moduleDef.prefab = prefab;
        CreateModule(moduleDef);
    }

    /// <summary>
    /// The prefab's own Module decides between the pooled instantiation extension and a plain
    /// Instantiate. The new module is parented to the entity with its local transform reset to
    /// identity and bound to this entity; unlike AttachModule, Attach is not called.
    /// </summary>
    private void CreateModule(ModuleDefinition moduleDef)
    {
        if(moduleDef == null || moduleDef.prefab == null || moduleDef.instance != null) return;

        Module module = null;
        if(moduleDef.prefab.GetComponent<Module>().isPoolable)
        {
            module = gameObject.InstantiatePooled(moduleDef.prefab).GetComponent<Module>();
        }
        else
        {
            module = Instantiate(moduleDef.prefab).GetComponent<Module>();
        }

        moduleDef.instance = module;
        module.transform.parent = transform;
        module.transform.localPosition = Vector3.zero;
        module.transform.localRotation = Quaternion.identity;
        module.transform.localScale = Vector3.one;
        module.entity = this;
    }

    /// <summary>
    /// A fixed slot that already has an instance makes the call do nothing. An ability goes into
    /// the first entry with neither prefab nor instance, else it is appended; entries emptied by
    /// DetachAbilityModuleByIndex keep their prefab and so are not reused. The prefab is cleared so
    /// the slot holds only the live module, which is then parented, reset, bound and told Attach.
    /// </summary>
    virtual public void AttachModule(ModuleType type, Module module)
    {
        ModuleDefinition moduleDef;
        if(type != ModuleType.Ability)
        {
            moduleDef = moduleDefs[(int)type];
            if(moduleDef.instance != null) return;
        }
        else
        {
            moduleDef = new ModuleDefinition();
            bool abilityPlacementFound = false;
            for(int i = 0; i < abilityDefs.Count; i++)
            {
                if(abilityDefs[i].prefab == null && abilityDefs[i].instance == null)
                {
                    abilityDefs[i] = moduleDef;
                    abilityPlacementFound = true;
                    break;
                }
            }

            if(!abilityPlacementFound)
            {
                abilityDefs.Add(moduleDef);
            }
        }

        moduleDef.prefab = null;
        moduleDef.instance = module;
        module.transform.parent = transform;
        module.transform.localPosition = Vector3.zero;
        module.transform.localRotation = Quaternion.identity;
        module.transform.localScale = Vector3.one;
        module.entity = this;
        module.Attach();
    }

    /// <summary>
    /// Detaches and unparents a fixed module and returns it, or returns null once it is destroyed
    /// through the pooled destroy. The slot is cleared in every fixed case. For ModuleType.Ability
    /// nothing happens and null is returned; abilities go through the DetachAbilityModule methods.
    /// </summary>
    virtual public Module DetachModule(ModuleType type, bool destroyModule = false)
    {
        Module module = null;
        if(type != ModuleType.Ability)
        {
            ModuleDefinition moduleDef = moduleDefs[(int)type];
            module = moduleDef.instance;
            if(module != null)
            {
                module.Detach();
                module.transform.parent = null;
                if(destroyModule)
                {
                    gameObject.DestroyPooled(module.gameObject);
                    module = null;
                }
            }

            moduleDef.instance = null;
        }

        return module;
    }

    /// <summary>
    /// Returns the index of the first ability whose type matches, or null when none does.
    /// </summary>
    virtual public int? GetAbilityModuleIndexByType(AbilityModule.AbilityType type)
    {
        for(int i = 0; i < abilityDefs.Count; i++)
        {
            if(abilityDefs[i].instance != null && (abilityDefs[i].instance as AbilityModule).abilityType == type)
            {
                return i;
            }
        }

        return null;
    }

    virtual public Module GetAbilityModuleByType(AbilityModule.AbilityType type)
    {
        int? index = GetAbilityModuleIndexByType(type);
        return index != null ? abilityDefs[(int)index].instance : null;
    }

    /// <summary>
    /// Matches by case-sensitive substring of the GameObject name, so Shield also matches an
    /// instance named Shield(Clone); the first hit wins.
    /// </summary>
    virtual public int? GetAbilityModuleIndexByName(string name)
    {
        for(int i = 0; i < abilityDefs.Count; i++)
        {
            if(abilityDefs[i].instance != null && abilityDefs[i].instance.gameObject.name.Contains(name))
            {
                return i;
            }
        }

        return null;
    }

    virtual public Module GetAbilityModuleByName(string name)
    {
        int? index = GetAbilityModuleIndexByName(name);
        return index != null ? abilityDefs[(int)index].instance : null;
    }

    virtual public Module DetachAbilityModuleByType(AbilityModule.AbilityType type, bool destroyModule = false)
    {
        int? index = GetAbilityModuleIndexByType(type);
        return index != null ? DetachAbilityModuleByIndex((int)index, destroyModule) : null;
    }

    virtual public Module DetachAbilityModuleByName(string name, bool destroyModule = false)
    {
        int? index = GetAbilityModuleIndexByName(name);
        return index != null ? DetachAbilityModuleByIndex((int)index, destroyModule) : null;
    }

    /// <summary>
    /// Indices at or beyond the count return null. The entry stays in abilityDefs with its instance
    /// cleared so later abilities keep their indices; the module is detached, unparented and either
    /// returned or destroyed through the pooled destroy, in which case null is returned.
    /// </summary>
    virtual public Module DetachAbilityModuleByIndex(int index, bool destroyModule = false)
    {
        Module module = null;
        if(index < abilityDefs.Count)
        {
            ModuleDefinition moduleDef = abilityDefs[index];
            module = moduleDef.instance;
            if(module != null)
            {
                module.Detach();
                module.transform.parent = null;
                moduleDef.instance = null;
                if(destroyModule)
                {
                    gameObject.DestroyPooled(module.gameObject);
                    module = null;
                }
            }
        }

        return module;
    }

    void OnDrawGizmos()
    {
        DrawEntityMarker();
    }

    /// <summary>
    /// Draws a yellow cube two units wide at the entity position and restores the previous Gizmos
    /// color afterwards.
    /// </summary>
    virtual protected void DrawEntityMarker()
    {
        Color _lastColor = Gizmos.color;
        Gizmos.color = Color.yellow;
        Gizmos.DrawCube(transform.position, new Vector3(2, 2, 2));
        Gizmos.color = _lastColor;
    }

    /// <summary>
    /// Indexed view over the owning entity's ability list.
    /// </summary>
    public class AbilityModuleDefinitions
    {
        protected Entity _entity;

        public AbilityModuleDefinitions(Entity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Out-of-range indices and empty entries give AbilityModule.dummyModule instead of
        /// throwing or returning null; with two entries, index 5 or -1 gives the dummy.
        /// </summary>
        virtual public IAbilityModule this[int index]
        {
            get
            {
                return index >= 0 && index < _entity.abilityDefs.Count && _entity.abilityDefs[index].instance != null ? (_entity.abilityDefs[index].instance as IAbilityModule) : AbilityModule.dummyModule;
            }
        }

        /// <summary>
        /// Count of ability entries, empty ones included, returned as a float.
        /// </summary>
        public float Length
        {
            get
            {
                return _entity.abilityDefs.Count;
            }
        }
    }

    /// <summary>
    /// Values index moduleDefs, so reordering them remaps serialized slots. Ability is 8, equal to
    /// the array length, and has no fixed slot; Count is 9.
    /// </summary>
    public enum ModuleType
    {
        Brain,
        Body,
        Energy,
        Damage,
        Mobility,
        Sensors,
        Voice,
        HUDRenderer,
        Ability,
        Count
    }

    /// <summary>
    /// Set when the application quits so OnDestroy skips its cleanup during shutdown.
    /// </summary>
    private bool _applicationQuit;
    private void OnApplicationQuit()
    {
        _applicationQuit = true;
    }

    /// <summary>
    /// On normal destruction every trigger handler still in contact gets OnEntityTriggerExit, the
    /// effects registration and objective overlay are torn down, and the entity leaves the entity
    /// list.
    /// </summary>
    void OnDestroy()
    {
        if(!_applicationQuit)
        {
            isAlive = false;

            foreach(KeyValuePair<IEntityTriggerCollisionHandler, ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>> pair in _triggerCollisions)
            {
                pair.Key.OnEntityTriggerExit(this);
            }

            DroidEffectsHandler.UnregisterDroidEffects(this);
            if(_objectiveOverlay != null)
            {
                Destroy(_objectiveOverlay.gameObject);
            }

            this.RemoveEntityFromEntityList();
        }
    }

    /// <summary>
    /// Counts the entity's trigger colliders per handler: the handler hears OnEntityTriggerEnter
    /// only when its set is first created, and only if it is a MonoBehaviour whose GameObject is
    /// active in the hierarchy. The set ignores a repeated collider. Example: colliders A then B
    /// entering handler H raise one enter.
    /// </summary>
    public void TriggerCollisionEnter(EntityTriggerCollider triggerCollider, IEntityTriggerCollisionHandler collisionHandler)
    {
        if(!_triggerCollisions.ContainsKey(collisionHandler))
        {
            _triggerCollisions.Add(collisionHandler, ReusablePrioritizedObjectBase<ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>>.NewObject());
            if(collisionHandler as MonoBehaviour && (collisionHandler as MonoBehaviour).gameObject.activeInHierarchy) collisionHandler.OnEntityTriggerEnter(this);
        }

        _triggerCollisions[collisionHandler].Add(triggerCollider);
    }

    /// <summary>
    /// Continuing that example, A exiting leaves B in the set and raises nothing; B exiting empties
    /// it, so the set is recycled, the key removed and H, if active, gets OnEntityTriggerExit.
    /// </summary>
    public void TriggerCollisionExit(EntityTriggerCollider triggerCollider, IEntityTriggerCollisionHandler collisionHandler)
    {
        if(_triggerCollisions.ContainsKey(collisionHandler))
        {
            _triggerCollisions[collisionHandler].Remove(triggerCollider);
            if(_triggerCollisions[collisionHandler].Count == 0)
            {
                ReusablePrioritizedObjectBase<ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>>.Recycle(_triggerCollisions[collisionHandler]);
                _triggerCollisions.Remove(collisionHandler);
                if(collisionHandler as MonoBehaviour && (collisionHandler as MonoBehaviour).gameObject.activeInHierarchy) collisionHandler.OnEntityTriggerExit(this);
            }
        }
    }

    /// <summary>
    /// Tells each touching collider to force its exit from the handler, then recycles the set,
    /// removes the key and notifies the handler; unlike TriggerCollisionExit it notifies without
    /// checking whether the handler is active.
    /// </summary>
    public void ForceTriggerCollisionExit(IEntityTriggerCollisionHandler collisionHandler)
    {
        if(_triggerCollisions.ContainsKey(collisionHandler))
        {
            foreach(EntityTriggerCollider collider in _triggerCollisions[collisionHandler])
            {
                collider.ForceCollisionExit(collisionHandler);
            }

            ReusablePrioritizedObjectBase<ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>>.Recycle(_triggerCollisions[collisionHandler]);
            _triggerCollisions.Remove(collisionHandler);
            collisionHandler.OnEntityTriggerExit(this);
        }
    }

    /// <summary>
    /// Handlers are first copied into a pooled list because ForceTriggerCollisionExit removes
    /// dictionary entries, which would break enumerating the dictionary directly.
    /// </summary>
    public void ForceTriggerCollisionExits()
    {
        var collisionHandlers = ReusablePrioritizedObjectBase<ReusableContainer<List<IEntityTriggerCollisionHandler>, IEntityTriggerCollisionHandler>>.NewObject();
        foreach(KeyValuePair<IEntityTriggerCollisionHandler, ReusableContainer<HashSet<EntityTriggerCollider>, EntityTriggerCollider>> pair in _triggerCollisions)
        {
            IEntityTriggerCollisionHandler colliderHandler = pair.Key;
            collisionHandlers.Add(colliderHandler);
        }

        foreach(IEntityTriggerCollisionHandler collisionHandler in collisionHandlers.container)
        {
            ForceTriggerCollisionExit(collisionHandler);
        }
        collisionHandlers.Recycle();
    }

    // IGrabbable implementation
    public bool isHeld { get { return mobility.isHeld; } }
    /// <summary>
    /// Grab queries are delegated to the mobility getter, which is the dummy when no mobility
    /// module is attached.
    /// </summary>
    public bool isGrabbable { 
        get { 
            return mobility.IsGrabbable(); 
        }
    }
    public bool isGrabPending { 
        get; set; 
    }

    public IGrabbingObject grabbingObject;
    public bool fixedOrientation { get { return false; } }
    public Vector3 grabPoint { get { return Vector3.zero; } }
    public Vector3 orientationForward { get { return Vector3.zero; } }
    
    /// <summary>
    /// Stores the grabber and marks every module Grabbed; ReleaseObject clears both.
    /// </summary>
    public void GrabObject(IGrabbingObject grabber) {
        grabbingObject = grabber;
        AddEntityState(ModuleStates.Grabbed);
    }
    public void ReleaseObject() {
        grabbingObject = null;
        RemoveEntityState(ModuleStates.Grabbed);
    }
    /// <summary>
    /// True only when mobility is an actual MobilityModule with rigidbodyOverride set and its
    /// deferred rigidbody root is the given object; the dummy or any other implementation gives
    /// false.
    /// </summary>
    public bool IsGrabbedBy(GameObject grabbingObject) {
        if(mobility is MobilityModule) {
            MobilityModule module = mobility as MobilityModule;
            if (module.rigidbodyOverride){
                return module.GetDeferredRigidbodyRoot() == grabbingObject;
            }
            return false;
        } 
        return false;
    }
    /// <summary>
    /// Uses Unity's destroyed-object check, so a destroyed entity reports null.
    /// </summary>
    public GameObject rootObject { get { return this ? gameObject : null; } }


    /// <summary>
    /// The getter reads the body module's position while the setter moves the entity transform; a
    /// destroyed entity reads zero and ignores writes.
    /// </summary>
    public Vector3 position {
        get { return this ? body.position : Vector3.zero; }
        set {
            if (this) {
                transform.position = value;
            }
        }
    }

    public float rotationScalar { get { return 1f; } }

    public float approachScalar { get { return 1f; } }

    public event System.Action<IGrabbingObject> OnGrabbed;

    public event System.Action<IGrabbingObject> OnReleased;

    /// <summary>
    /// Backing field for the lazily created abilities view.
    /// </summary>
    private AbilityModuleDefinitions _abilities;

    public void SetGrabbable(bool grabbable)
    {

    }

    /// <summary>
    /// Created in Awake for every entity.
    /// </summary>
    public AuraModifyStatsEntityHandler _auraModifyStatsHandler;
}
