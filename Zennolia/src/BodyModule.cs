/*
 * Manages an entity's body: a target model-space rotation, a pivot offset, the sockets found under
 * the body, collision pairing with other bodies, and a mirror copy of the body's transform tree.
 * Awake builds the mirror tree in a shared static container and can flatten the real tree.
 * Initialize groups sockets by each input-type flag, reads the pivot points and merges
 * damage-collider bounds. GetSockets and the other socket users need Initialize to have run first.
 * RotateBodyToward* only store a rotation, and UpdateManaged writes it to modelSpaceRoot while the
 * component is enabled and registered. EntityCollisionInfo wraps the entity's CYCollisionInfo and
 * returns defaults when that component is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Valrinix.Stores.Entity;

/// <summary>
/// primary goals of body module:
/// manage the rotation space for each frame - OPTIONAL - not all entities have a rotatin space
/// manage the overall transform offset for each frame
/// </summary>
[LinkedComponent(typeof(BodyModule))]
public class BodyModule : Module, MonoBehaviourUpdateManager.IUpdateReceiver
{
    /// <summary>
    /// Chooses which lifecycle callback runs TransferEntityRotation once, when
    /// transferStartingEnityRotation is set.
    /// </summary>
    public enum RotationTransferMode
    {
        Awake,
        Initialize,
        Start
    }

    public bool isMechBody;
    public bool transferStartingEnityRotation = false;
    public RotationTransferMode transferMode = RotationTransferMode.Start;

    /// <summary>
    /// Union of the bounds of every DamageCollider socket, filled in Initialize. It keeps its
    /// default zero size when there are no such sockets.
    /// </summary>
    protected Bounds _damageColliderBounds;
    /// <summary>
    /// GetSockets returns this same instance for every type that has no sockets, so adding to the
    /// result would change it for all of those callers.
    /// </summary>
    private readonly List<Socket> _emptySockets = new List<Socket>();
    /// <summary>
    /// Pivot location in the body transform's local space. It is applied through the entity
    /// transform by position and SetPivotOffset.
    /// </summary>
    private Vector3 _pivotOffset = Vector3.zero;

    public bool flattenHierarchy;
    /// <summary>
    /// Root of this body's mirror tree, assigned in Awake from the static registry.
    /// </summary>
    public Transform hierarchyObject;

    public EntityCollisionInfo collisionInfo = new EntityCollisionInfo();

    /// <summary>
    /// Filled once in Awake. Damage colliders added to the body later are not in it.
    /// </summary>
    private DamageCollider[] _damageCollidersCache = null;

    //this controls all the rotations in model space, defaults to the root body transform
    public Transform modelSpaceRoot;
    /// <summary>
    /// This transform is not descended into by FlattenHierarchy.
    /// </summary>
    public GameObject model;
    /// <summary>
    /// Target rotation that UpdateManaged copies to modelSpaceRoot. _rotationIsLocal tells whether
    /// it is a local or a world rotation.
    /// </summary>
    [SharedComponentMember]
    private Quaternion _currentModelSpaceRotation = Quaternion.identity;
    [SharedComponentMember]
    private bool _rotationIsLocal = false;

    /// <summary>
    /// Colliders that DisableActiveColliders(true) switched off, kept so that exactly these are
    /// switched back on.
    /// </summary>
    private List<Collider> _activeColliders = new List<Collider>();
    /// <summary>
    /// Body scale captured in Initialize. SetBodyScale multiplies it, so repeated calls do not
    /// compound.
    /// </summary>
    private Vector3 _localScale = Vector3.one;

    private float _pivotShiftValue;
    /// <summary>
    /// Only the forward setter and LookAt set this. Other changes to the entity's rotation leave
    /// the cached angle as it was.
    /// </summary>
    private bool _angleOfForwardDirty = true;
    private float _angleOfForward;
    private float _currentGroundPlaneDepth;
    /// <summary>
    /// Taken from the first three reference transforms of a PivotPoint socket, in the order
    /// default, forward, rear.
    /// </summary>
    private Transform _defaultPivotPoint;
    private Transform _forwardPivotPoint;
    private Transform _rearPivotPoint;

    private List<LOSHelper.RaycastCollider> _raycastColliders = new List<LOSHelper.RaycastCollider>();

    /// <summary>
    /// Key is the int value of a single Socket.InputType flag. The map is null until Initialize
    /// runs.
    /// </summary>
    private Dictionary<int, List<Socket>> sockets;

    /// <summary>
    /// Keys come from _hierarchyKeys, which only increases, so a key is never reused while the
    /// domain lives.
    /// </summary>
    private static Dictionary<int, Transform> _bodyHierarchies = new Dictionary<int, Transform>();
    private static int _hierarchyKeys = 0;
    private int _bodyHierarchyKey;
    /// <summary>
    /// Taken from the last socket that carries the BodyAnimationSequencer flag. Every use checks it
    /// for null.
    /// </summary>
    private BodyAnimationSequencer _animationSequencer;

    private static Transform _bodyHierarchyContainer;

    /// <summary>
    /// Set only by FaceCamera. While it is set, RotateBodyToward* return early unless overrideLock
    /// is passed.
    /// </summary>
    private bool _modelRotationLocked = false;

    public Vector3 damageColliderBoundsSize { get { return _damageColliderBounds.size; } }

    /// <summary>
    /// Linear scan of the Awake cache, matching by collider reference. Returns null before Awake,
    /// when the cache is empty, or when nothing matches.
    /// </summary>
    public DamageCollider FindDamageCollider(Collider collider)
    {
        if (_damageCollidersCache == null || _damageCollidersCache.Length == 0)
            return null;

        for(int i = 0; i < _damageCollidersCache.Length; ++i)
        {
            if (_damageCollidersCache[i].collider == collider)
                return _damageCollidersCache[i];
        }

        return null;
    }

    /// <summary>
    /// The mirror tree is built before flattening, so it records the original parent structure. The
    /// damage-collider cache is read afterwards; flattening only reparents inside this subtree, so
    /// every collider is still found.
    /// </summary>
    public virtual void Awake()
    {
        _bodyHierarchyKey = BodyModule.BuildBodyModuleHierarchy(this.transform);
        hierarchyObject = _bodyHierarchies[_bodyHierarchyKey];

        if (flattenHierarchy)
        {
            FlattenHierarchy(transform, transform, new List<Transform>());
        }

        if (transferStartingEnityRotation && transferMode == RotationTransferMode.Awake)
        {
            TransferEntityRotation();
        }

        _damageCollidersCache = GetComponentsInChildren<DamageCollider>();
    }

    /// <summary>
    /// Reparents every deeper descendant of a root directly under that root. The body transform is
    /// the first root, and modelSpaceRoot or any node with TransformHierarchyRoot starts a new root
    /// with its own list. Example: R-&gt;A-&gt;B-&gt;C becomes R-&gt;A, R-&gt;B, R-&gt;C, because A
    /// is already a direct child and is not collected. A nested root is collected into its outer
    /// root's list, but its own descendants go into its list.
    /// </summary>
    private void FlattenHierarchy(Transform currentRoot, Transform currentParent, List<Transform> currentRootChildren)
    {
        //don't go into the model hierarchy
        if (model != null && currentParent == model.transform || currentParent.GetComponent<PreserveTransformHierarchy>())
            return;

        //if we're at a new root, cache off the children
        if (currentParent == this.modelSpaceRoot || currentParent.GetComponent<TransformHierarchyRoot>())
        {
            currentRoot = currentParent;
            currentRootChildren = new List<Transform>();
        }

        //build the hierarchy
        foreach (Transform child in currentParent)
        {
            if (currentParent != currentRoot)
                currentRootChildren.Add(child);

            FlattenHierarchy(currentRoot, child, currentRootChildren);
        }

        //and reset the parents
        if (currentParent == currentRoot)
        {
            // Runs after the foreach over the root's children has finished, so the child
            // collection being iterated is not changed during the loop.
            for (int i = 0; i < currentRootChildren.Count; ++i)
            {
                currentRootChildren[i].parent = currentRoot;
            }
        }
    }

    public void OnEnable()
    {
        // Registration ties UpdateManaged to the enabled state. Background deactivates the object
        // and so stops the updates until Background is removed.
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    public override void OnDestroy()
    {
        // When _quit is set, both the mirror-tree removal and base.OnDestroy are skipped.
        if (_quit)
            return;

        RemoveBodyModuleHierarchy(this._bodyHierarchyKey, this.gameObject.name);
        base.OnDestroy();
    }

    /// <summary>
    /// Writes the stored rotation in the space recorded by the last RotateBodyToward* call. The
    /// comparison avoids rewriting an unchanged rotation. Without modelSpaceRoot it does nothing.
    /// </summary>
    public void UpdateManaged()
    {
        if (modelSpaceRoot)
        {
            if (_rotationIsLocal && modelSpaceRoot.localRotation != _currentModelSpaceRotation)
                modelSpaceRoot.localRotation = _currentModelSpaceRotation;
            else if (!_rotationIsLocal && modelSpaceRoot.rotation != _currentModelSpaceRotation)
                modelSpaceRoot.rotation = _currentModelSpaceRotation;
        }
    }

    /// <summary>
    /// Rebuilds the socket map from scratch, so sockets registered before this call are dropped.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if(transferStartingEnityRotation && transferMode == RotationTransferMode.Initialize)
        {
            TransferEntityRotation();
        }

        sockets = new Dictionary<int, List<Socket>>();

        Socket[] bodySockets = GetComponentsInChildren<Socket>();
        Socket.InputType[] inputTypes = (Socket.InputType[])Enum.GetValues(typeof(Socket.InputType));

        for (int i = 0; i < bodySockets.Length; i++)
        {
            Socket socket = bodySockets[i];
            socket.bodyModule = this;

            for (int j = 0; j < inputTypes.Length; j++)
            {
                Socket.InputType type = inputTypes[j];
                // A socket is listed under every flag it carries. For example
                // Collider|DamageCollider appears in both lists. If the enum has a zero member,
                // every socket matches it.
                if ((socket.inputType & type) == type)
                {
                    if (!sockets.ContainsKey((int)type)) sockets.Add((int)type, new List<Socket>());

                    sockets[(int)type].Add(socket);

                    if (type == Socket.InputType.DamageCollider)
                        socket.GetInterfaceComponent(typeof(IDamageCollider));
                    else if (type == Socket.InputType.ShipShield)
                        socket.GetInterfaceComponent(typeof(IShieldEffects));
                    else if (type == Socket.InputType.BodyAnimationSequencer)
                        _animationSequencer = socket.GetComponent<BodyAnimationSequencer>();
                }
            }
        }

        this.entity.GetInterfaceComponent(typeof(IGrabbableObject));

        collisionInfo.componentReference = entity.GetComponent<CYCollisionInfo>();
        collisionInfo.wrapperReference = entity.GetComponent<CYCollisionInfoWrapper>();
        collisionInfo.bodyModule = this;

        _localScale = this.transform.localScale;

        // Each PivotPoint socket that has references overwrites the pivot fields and calls
        // SetPivotOffset, so the last such socket wins.
        List<Socket> pivotSockets = GetSockets(Socket.InputType.PivotPoint);

        for (int i = 0; i < pivotSockets.Count; ++i)
        {
            Socket pivotSocket = pivotSockets[i];

            if (pivotSocket.referenceTransforms.Count > 0)
            {
                _defaultPivotPoint = pivotSocket.referenceTransforms[0];
                this.SetPivotOffset(this.transform.InverseTransformPoint(_defaultPivotPoint.position));
            }
            if (pivotSocket.referenceTransforms.Count > 1)
            {
                _forwardPivotPoint = pivotSocket.referenceTransforms[1];
            }
            if (pivotSocket.referenceTransforms.Count > 2)
            {
                _rearPivotPoint = pivotSocket.referenceTransforms[2];
            }
        }

        List<Socket> damageColliders = GetSockets(Socket.InputType.DamageCollider);

        for (int i = 0; i < damageColliders.Count; ++i)
        {
            Bounds colliderBounds = ColliderHelpers.GetAccurateBounds(damageColliders[i].GetComponent<Collider>());
            // The first collider sets the bounds and later ones grow them. Starting from the
            // default Bounds would also include the origin.
            if (i == 0)
                _damageColliderBounds = colliderBounds;
            else
                _damageColliderBounds.Encapsulate(colliderBounds);
        }
    }

    public virtual void Start()
    {
        if (transferStartingEnityRotation && transferMode == RotationTransferMode.Start)
        {
            TransferEntityRotation();
        }
    }

    /// <summary>
    /// Moves the entity's roll into the body. Example: entity local euler (0,90,30) gives the body
    /// a local target of (0,0,30), and the entity is re-aimed along its own forward with world up,
    /// which drops the roll. Speed 0 applies it immediately unless the rotation is locked.
    /// </summary>
    private void TransferEntityRotation()
    {
        Quaternion bodyRotation = Quaternion.Euler(new Vector3(0f, 0f, this.entity.transform.localRotation.eulerAngles.z));
        Vector3 forward = this.entity.transform.forward;
        this.entity.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        this.entity.body.RotateBodyTowardLocalState(bodyRotation);
    }

    public override void AddModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                // Refused while any module of the entity is Locked. SetActive(false) also triggers
                // OnDisable, which unregisters UpdateManaged.
                if ((this.moduleState & state) == 0 && this.entity.GetModulesWithState(ModuleStates.Locked).Count == 0)
                {
                    this.moduleState |= state;
                    this.gameObject.SetActive(false);
                }
                break;
            // Stunned and Background change moduleState directly. Frozen and Elec go through
            // HasState/ApplyState. Each case acts only when its state is absent, so repeated adds
            // have no effect.
            case ModuleStates.Stunned:
                if ((this.moduleState & state) == 0)
                {
                    this.moduleState |= state;
                    if(_animationSequencer)
                    {
                        _animationSequencer.SetSpeed(0f);
                    }
                }
                break;
            case ModuleStates.Frozen:
                if (!this.HasState(ModuleStates.Frozen))
                {
                    if (_animationSequencer)
                    {
                        // Frozen runs the sequencer at half speed. Stunned and Elec stop it.
                        _animationSequencer.SetSpeed(0.5f);
                    }
                    this.ApplyState(state);
                }
                break;
            case ModuleStates.Elec:
                if (!this.HasState(ModuleStates.Elec))
                {
                    if (_animationSequencer)
                    {
                        _animationSequencer.SetSpeed(0f);
                    }
                    this.ApplyState(state);
                }
                break;

            default:
                base.AddModuleState(state);
                break;
        }
    }

    public override void RemoveModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if ((this.moduleState & state) != 0)
                {
                    // This recursive call takes the Frozen branch, so leaving the background also
                    // unfreezes.
                    this.RemoveModuleState(ModuleStates.Frozen);
                    this.moduleState &= ~state;
                    this.gameObject.SetActive(true);
                    // Re-queues the stored rotation at speed 0, so it is written on the next
                    // managed update now that the object is active again. The lock still applies
                    // here.
                    if (_rotationIsLocal)
                        this.RotateBodyTowardLocalState(_currentModelSpaceRotation);
                    else
                        this.RotateBodyTowardWorldState(_currentModelSpaceRotation);
                    // Re-aims the entity along the body's forward. Through the forward setter this
                    // also marks angleOfForward dirty.
                    this.forward = this.transform.forward;
                }
                break;
            case ModuleStates.Stunned:
                if ((this.moduleState & state) != 0)
                {
                    this.moduleState &= ~state;
                    if (_animationSequencer)
                    {
                        // Every removal sets speed 1, even if another state that slows the
                        // sequencer is still applied.
                        _animationSequencer.SetSpeed(1f);
                    }
                }
                break;
            case ModuleStates.Frozen:
                if (this.HasState(ModuleStates.Frozen))
                {
                    if (_animationSequencer)
                    {
                        _animationSequencer.SetSpeed(1f);
                    }
                    this.UnApplyState(ModuleStates.Frozen);
                }
                break;
            case ModuleStates.Elec:
                if (this.HasState(ModuleStates.Elec))
                {
                    if (_animationSequencer)
                    {
                        _animationSequencer.SetSpeed(1f);
                    }
                    this.UnApplyState(ModuleStates.Elec);
                }
                break;

            default:
                base.RemoveModuleState(state);
                break;
        }
    }

    /// <summary>
    /// Removes the socket from each flag list it belongs to and clears its back-reference. Requires
    /// Initialize to have created the map.
    /// </summary>
    public void UngregisterSocket(Socket socket)
    {
        Socket.InputType[] inputTypes = (Socket.InputType[])Enum.GetValues(typeof(Socket.InputType));
        for (int j = 0; j < inputTypes.Length; j++)
        {
            Socket.InputType type = inputTypes[j];

            if ((socket.inputType & type) == type && sockets.ContainsKey((int)type))
                sockets[(int)type].Remove(socket);
        }
        socket.bodyModule = null;
    }

    public virtual Vector3 position
    {
        // World position of the pivot. Example with an unrotated, unscaled entity at p and offset
        // (0,0,1): returns p-(0,0,1). The setter puts the entity at v+(0,0,1), so reading it back
        // gives v.
        get { return this.entity.transform.TransformPoint(-_pivotOffset); }
        set
        {
            this.entity.transform.position = this.entity.transform.TransformPoint(this.entity.transform.InverseTransformPoint(value) + _pivotOffset);
        }
    }

    /// <summary>
    /// Returns the stored target when it is held as a local rotation. Otherwise it reads the root's
    /// actual local rotation. Without modelSpaceRoot it uses the body transform.
    /// </summary>
    public virtual Quaternion modelLocalRotation
    {
        get
        {
            if (modelSpaceRoot)
            {
                if (_rotationIsLocal)
                    return _currentModelSpaceRotation;
                else
                    return modelSpaceRoot.localRotation;
            }

            return transform.localRotation;
        }
    }

    /// <summary>
    /// Mirror of modelLocalRotation for world space: the stored target when it is held as a world
    /// rotation, otherwise the root's actual world rotation.
    /// </summary>
    public virtual Quaternion modelWorldRotation
    {
        get
        {
            if (modelSpaceRoot)
            {
                if (!_rotationIsLocal)
                    return _currentModelSpaceRotation;
                else
                    return modelSpaceRoot.rotation;
            }

            return transform.rotation;
        }
    }

    public virtual Vector3 forward
    {
        get { return this.entity.transform.forward; }
        set  
        {
            //Guard against having a 0 direction
            if(value.sqrMagnitude > 0.01f)
            {
                this.entity.transform.forward = value;
                _angleOfForwardDirty = true;
            }
        }
    }

    public virtual Vector3 right
    {
        get { return this.entity.transform.right; }
        set { this.entity.transform.right = value; }
    }

    public virtual Vector3 up
    {
        get { return this.entity.transform.up; }
        set { this.entity.transform.up = value; }
    }

    public virtual void LookAt(Vector3 point)
    {
        this.entity.transform.LookAt(point);
        _angleOfForwardDirty = true;
    }

    /// <summary>
    /// Heading in the XZ plane in degrees, from Atan2(z, x), in the range (-180, 180]. Example:
    /// forward (0,0,1) gives 90, (1,0,0) gives 0 and (-1,0,0) gives 180. It is recomputed only when
    /// dirty.
    /// </summary>
    public virtual float angleOfForward
    {
        get
        {
            if (!_angleOfForwardDirty)
                return _angleOfForward;

            _angleOfForward = (Mathf.Atan2(this.entity.transform.forward.z, this.entity.transform.forward.x) * Mathf.Rad2Deg);
            _angleOfForwardDirty = false;

            return _angleOfForward;
        }
    }

    public Vector3 localScale { get { return this.transform.localScale; } }

    /// <summary>
    /// Returns the live registry list, so changes by callers alter the registry. Throws if called
    /// before Initialize, because the map is still null then.
    /// </summary>
    public List<Socket> GetSockets(Socket.InputType inputType)
    {
        List<Socket> inputSockets = null;

        if (sockets.TryGetValue((int)inputType, out inputSockets)) {
            return inputSockets;
        } else {
            return _emptySockets;
        }
    }

    public Vector3 defaultLocalScale
    {
        get { return _localScale; }
    }

    /// <summary>
    /// Copies the world rotation and converts the position into the entity transform's local space.
    /// Null resets the body to identity rotation at local zero.
    /// </summary>
    public void SetFixedTransform(Transform fixedTransform)
    {
        if (fixedTransform)
        {
            this.transform.rotation = fixedTransform.rotation;
            this.transform.localPosition = this.entity.transform.InverseTransformPoint(fixedTransform.position);
        }
        else
        {
            this.transform.localRotation = Quaternion.identity;
            this.transform.localPosition = Vector3.zero;
        }
    }

    public void ClearFixedTransform()
    {
        this.SetFixedTransform(null);
    }

    /// <summary>
    /// Only stores a target, which UpdateManaged applies later. rotationSpeed is the most degrees
    /// moved per call. Example: 90° apart at speed 30 gives fraction 1/3, so it turns 30°. With 0°
    /// apart the division gives infinity, clamped to 1. A negative speed clamps to 0 and does not
    /// move.
    /// </summary>
    public virtual void RotateBodyTowardLocalState(Quaternion desiredState, float rotationSpeed = 0f, bool overrideLock = false)
    {
        if (_modelRotationLocked && !overrideLock)
            return;

        Quaternion currentState = this.modelLocalRotation;
        Quaternion newState = Quaternion.identity;

        if (rotationSpeed == 0f)
        {
            newState = desiredState;
        }
        else
        {
            float angle = Quaternion.Angle(currentState, desiredState);
            float fraction = Mathf.Clamp01(rotationSpeed / angle);

            newState = Quaternion.Slerp(currentState, desiredState, fraction);
        }

        // A NaN result is dropped and the previous target kept. The space flag below is still
        // switched to local.
        if (!float.IsNaN(newState.x) && !float.IsNaN(newState.y) && !float.IsNaN(newState.z) && !float.IsNaN(newState.w))
            _currentModelSpaceRotation = newState;

        _rotationIsLocal = true;
    }

    /// <summary>
    /// Same stepping as RotateBodyTowardLocalState, but it reads and stores a world rotation and
    /// sets the flag to world.
    /// </summary>
    public virtual void RotateBodyTowardWorldState(Quaternion desiredState, float rotationSpeed = 0f, bool overrideLock = false)
    {
        if (_modelRotationLocked && !overrideLock)
            return;

        Quaternion currentState = this.modelWorldRotation;
        Quaternion newState = Quaternion.identity;

        if (rotationSpeed == 0f)
        {
            newState = desiredState;
        }
        else
        {
            float angle = Quaternion.Angle(currentState, desiredState);
            float fraction = Mathf.Clamp01(rotationSpeed / angle);

            newState = Quaternion.Slerp(currentState, desiredState, fraction);
        }

        if (!float.IsNaN(newState.x) && !float.IsNaN(newState.y) && !float.IsNaN(newState.z) && !float.IsNaN(newState.w))
            _currentModelSpaceRotation = newState;

        _rotationIsLocal = false;
    }

    public float pivotShiftValue { get { return _pivotShiftValue; } }

    /// <summary>
    /// Does nothing without a default pivot. Positive values blend toward the forward pivot and
    /// negative toward the rear. Lerp clamps, so 0.5 is midway and -2 is the rear point. If the
    /// needed pivot is missing, the default is used but the given value is still recorded.
    /// </summary>
    public void SetPivotShift(float shiftValue)
    {
        if (this._defaultPivotPoint)
        {
            Vector3 newOffset = Vector3.zero;

            if (shiftValue > 0f && _forwardPivotPoint)
            {
                newOffset = Vector3.Lerp(_defaultPivotPoint.position, _forwardPivotPoint.position, shiftValue);
            }
            else if (shiftValue < 0f && _rearPivotPoint)
            {
                newOffset = Vector3.Lerp(_defaultPivotPoint.position, _rearPivotPoint.position, -shiftValue);
            }
            else
            {
                newOffset = _defaultPivotPoint.position;
            }

            _pivotShiftValue = shiftValue;

            this.SetPivotOffset(this.transform.InverseTransformPoint(newOffset));
        }
    }

    /// <summary>
    /// Keeps the pivot fixed in the world while the offset changes: the old pivot position is
    /// saved, the new offset is set, and the entity is moved back under it. The body transform is
    /// then placed at that pivot point.
    /// </summary>
    private void SetPivotOffset(Vector3 offset)
    {
        var oldPos = this.position;

        CYCollisionInfoWrapper wrapper = entity.GetComponent<CYCollisionInfoWrapper>();

        if (wrapper)
        {
            // Adds the old offset back and then subtracts the new one, a net change of old minus
            // new on X and Z only. Example: old z 1 and new z 3 lower OffsetZ by 2.
            wrapper.OffsetX += _pivotOffset.x;
            wrapper.OffsetZ += _pivotOffset.z;
        }

        _pivotOffset = offset;

        if (wrapper)
        {
            wrapper.OffsetX -= _pivotOffset.x;
            wrapper.OffsetZ -= _pivotOffset.z;
            wrapper.SetProperties();
        }

        this.position = oldPos;

        this.transform.position = this.entity.transform.TransformPoint(-_pivotOffset);
    }

    public virtual void SetBodyDepth(float offset)
    {
        // Places the body straight above or below the entity on world Y. This replaces any X/Z
        // placement made by SetPivotOffset.
        this.transform.position = this.entity.transform.position + new Vector3(0f, offset, 0f);
    }

    public virtual void SetBodyScale(float scale)
    {
        this.transform.localScale = _localScale * scale;
    }

    /// <summary>
    /// Pairs each Collider socket of the other entity with this body's colliders. Null sockets are
    /// skipped, and triggers are skipped when asked.
    /// </summary>
    public void IgnoreCollisionWithBody(Entity entity, bool ignoreTriggerColliders = false)
    {
        List<Socket> sockets = entity.body.GetSockets(Socket.InputType.Collider);

        for (int j = 0; j < sockets.Count; j++)
        {
            if (sockets[j] == null) continue;

            Collider ignoredCollider = sockets[j].GetComponent<Collider>();

            if (ignoreTriggerColliders && ignoredCollider.isTrigger)
                continue;

            SetCollisionWithBody(ignoredCollider, true);
        }
    }

    public void IgnoreCollisionWithBody(Collider ignoredCollider)
    {
        SetCollisionWithBody(ignoredCollider, true);
    }

    public void RestoreCollisionWithBody(Entity entity)
    {
        List<Socket> sockets = entity.body.GetSockets(Socket.InputType.Collider);

        for (int j = 0; j < sockets.Count; j++)
        {
            if (sockets[j] == null) continue;
            SetCollisionWithBody(sockets[j].GetComponent<Collider>(), false);
        }
    }

    public void RestoreCollisionWithBody(Collider ignoredCollider)
    {
        SetCollisionWithBody(ignoredCollider, false);
    }

    private void SetCollisionWithBody(Collider ignoredCollider, bool ignore)
    {
        // Copies the registry list so that adding damage-collider sockets below does not change
        // the shared Collider list. The Contains check keeps a socket with both flags from being
        // handled twice.
        List<Socket> bodyColliders = new List<Socket>(GetSockets(Socket.InputType.Collider));
        List<Socket> bodyDamageColliders = GetSockets(Socket.InputType.DamageCollider);

        for (int i = 0; i < bodyDamageColliders.Count; i++)
        {
            if (!bodyColliders.Contains(bodyDamageColliders[i]))

                bodyColliders.Add(bodyDamageColliders[i]);
        }

        for (int i = 0; i < bodyColliders.Count; i++)
        {
            if (!bodyColliders[i])
                continue;

            var componentsInChildren2 = bodyColliders[i].GetComponentsInChildren<Collider>();

            foreach (Collider bodyCollider in componentsInChildren2)
            {
                // A pair is changed only when both colliders are enabled and active in the
                // hierarchy, and a collider is never paired with itself. Pairs that are off at
                // call time keep their previous setting.
                if (bodyCollider != ignoredCollider && 
                    bodyCollider.GetComponent<Collider>().enabled && 
                    ignoredCollider.enabled && 
                    bodyCollider.gameObject.activeInHierarchy && 
                    ignoredCollider.gameObject.activeInHierarchy)
                {
                    Physics.IgnoreCollision(ignoredCollider, bodyCollider, ignore);
                }

            }
        }
    }

    /// <summary>
    /// true disables and records only the colliders that are currently enabled under active
    /// Collider sockets. false re-enables exactly the recorded ones and clears the record.
    /// </summary>
    public void DisableActiveColliders(bool disable)
    {
        if (disable)
        {
            List<Socket> sockets = GetSockets(Socket.InputType.Collider);
            for (int i = 0; i < sockets.Count; i++)
            {
                Socket socket = sockets[i];
                if (socket.gameObject.activeInHierarchy)
                {
                    var componentsInChildren = socket.GetComponentsInChildren<Collider>();
                    foreach (Collider collider in componentsInChildren)
                    {
                        if (collider.enabled)
                        {
                            _activeColliders.Add(collider);
                            collider.enabled = false;
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < _activeColliders.Count; i++)
            {
                _activeColliders[i].enabled = true;
            }
            _activeColliders.Clear();
        }
    }

    /// <summary>
    /// Creates the shared container on first use, then a mirror object for the body and,
    /// recursively, one for each descendant. Each mirror object has a ModuleChildReference pointing
    /// at its real transform. Post-increment makes the first key 0.
    /// </summary>
    public static int BuildBodyModuleHierarchy(Transform bodyTransform)
    {
        if (!_bodyHierarchyContainer)
            _bodyHierarchyContainer = new GameObject("BodyModuleHierarchies").transform;

        Transform bodyHierarchyParent = new GameObject(bodyTransform.gameObject.name).transform;
        bodyHierarchyParent.parent = _bodyHierarchyContainer;

        ModuleChildReference bodyRef = bodyHierarchyParent.gameObject.AddComponent<ModuleChildReference>();
        bodyRef.transformActual = bodyTransform.transform;

        SaveTransformHierarchyRecursive(bodyTransform.transform, bodyHierarchyParent);

        int key = _hierarchyKeys++;
        _bodyHierarchies.Add(key, bodyHierarchyParent);

        return key;
    }

    private static void SaveTransformHierarchyRecursive(Transform currTransform, Transform parentTransform)
    {
        foreach (Transform trans in currTransform)
        {
            Transform bodyHierarchyParent = new GameObject(trans.name).transform;
            bodyHierarchyParent.parent = parentTransform;

            ModuleChildReference bodyRef = bodyHierarchyParent.gameObject.AddComponent<ModuleChildReference>();
            bodyRef.transformActual = trans.transform;

            SaveTransformHierarchyRecursive(trans, bodyHierarchyParent);
        }
    }

    /// <summary>
    /// An unknown key throws from the dictionary indexer. The entry is left mapped to the destroyed
    /// object, so Unity's bool check makes a second call do nothing.
    /// </summary>
    public static void RemoveBodyModuleHierarchy(int hierachyKey, string name = null)
    {
        if (_bodyHierarchies[hierachyKey])
        {
            GameObject.Destroy(_bodyHierarchies[hierachyKey].gameObject);
        }
    }

    public void SetRaycastMode(LOSHelper.RaycastMode raycastMode)
    {
        // Before a new Hide or Target mode is applied, earlier entries are restored through one
        // recursive Normal call, so layers are not recorded twice.
        if (raycastMode != LOSHelper.RaycastMode.Normal)
        {
            if (_raycastColliders.Count > 0)
            {
                SetRaycastMode(LOSHelper.RaycastMode.Normal);
            }
        }

        switch (raycastMode)
        {
            case LOSHelper.RaycastMode.Normal:
                for (int i = 0; i < _raycastColliders.Count; i++) {
                    _raycastColliders[i].RestoreLayer();
                }
                _raycastColliders.Clear();
                break;
            case LOSHelper.RaycastMode.Hide:
            case LOSHelper.RaycastMode.Target:
                foreach (var collider in GetSockets(Socket.InputType.Collider))
                {
                    _raycastColliders.Add(LOSHelper.RaycastCollider.New(collider.GetComponent<Collider>(), raycastMode));
                }
                break;
        }
    }

    /// <summary>
    /// Locks out other callers and starts a coroutine that runs every frame. Only the overrideLock
    /// calls inside it still turn the body.
    /// </summary>
    public void FaceCamera()
    {
        this._modelRotationLocked = true;
        this.StartCoroutine(this.RotateTowardCamera());
    }

    System.Collections.IEnumerator RotateTowardCamera()
    {
        while (true)
        {
            yield return null;
            // Turns at most 360° per second toward a world rotation whose forward is world up. The
            // largest possible gap of 180° closes in about half a second.
            this.RotateBodyTowardWorldState(Quaternion.LookRotation(Vector3.up, Vector3.forward), (360f * Time.deltaTime), overrideLock: true);
        }
    }
}

/// <summary>
/// Every read returns 0, zero or null when componentReference is missing, and the setters do
/// nothing then. MyRigid and MyTransform instead fall back to the entity through bodyModule, which
/// Initialize assigns.
/// </summary>
public class EntityCollisionInfo {

    public BodyModule bodyModule;

    public CYCollisionInfo componentReference;
    public CYCollisionInfoWrapper wrapperReference;

    public float AngleToCorner
    {
        get { return componentReference ? componentReference.AngleToCorner : 0; }
    }

    public float Buffer
    {
        get { return componentReference ? componentReference.Buffer : 0; }
        set
        {
            if (componentReference)
                componentReference.Buffer = value;
        }
    }

    public Vector3 CenterOffset
    {
        get { return componentReference ? componentReference.CenterOffset : Vector3.zero; }
    }

    public Collider Collider
    {
        get { return componentReference ? componentReference.GetComponent<Collider>() : null; }
    }

    public float Hypotenuse {
        get { return componentReference ? componentReference.Hypotenuse : 0; }
    }

    public Vector3 MyPosition
    {
        get { return componentReference ? componentReference.MyPosition : Vector3.zero; }
    }

    public Rigidbody MyRigid
    {
        get { return componentReference ? componentReference.MyRigid : bodyModule.entity.mobility.entityRigidbody; }
    }

    public Transform MyTransform
    {
        get { return componentReference ? componentReference.MyTransform : bodyModule.entity.transform; }
    }

    public float OffsetX
    { 
        get { return componentReference ? componentReference.OffsetX : 0; } 
    }

    public float OffsetZ
    {
        get { return componentReference ? componentReference.OffsetZ : 0; }
    }

    public float Priority
    {
        get { return componentReference ? componentReference.Priority : 0; }
        set
        {
            if (componentReference)
                componentReference.Priority = value;
        }
    }

    public float ThreatLevel
    {
        get { return componentReference ? componentReference.ThreatLevel : 0; }
        set
        {
            if (componentReference)
                componentReference.ThreatLevel = value;
        }
    }

    public float RadiusMax
    {
        get { return componentReference ? componentReference.RadiusMax : 0; }
    }

    public float RadiusMin
    {
        get { return componentReference ? componentReference.RadiusMin : 0; }
    }

    public float ExtentX
    {
        get { return componentReference ? componentReference.ExtentX : 0; }
    }

    public float ExtentZ
    {
        get { return componentReference ? componentReference.ExtentZ : 0; }
    }

    public float Radius {
        get { return componentReference ? componentReference.Radius : 0; }
    }

    /// <summary>
    /// Forwards to the wrapper when one exists. Otherwise it does nothing.
    /// </summary>
    public void SetProperties()
    {
        if (wrapperReference)
            wrapperReference.SetProperties();
    }
}
