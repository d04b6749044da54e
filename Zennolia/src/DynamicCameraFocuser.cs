/*
 * Drives a top-down camera that follows one focal object while widening and raising its view to
 * fit other weighted camera targets, with an optional slow spin about the vertical axis. Each
 * Update takes off the previous frame's pan and shake offsets, refreshes all targets in `_targets`
 * (or the scripted `_overrideTargets`), merges their bounds into one box, turns that box into a
 * height using the field of view, and eases a smoothed offset from the focal point toward it. Pan,
 * manual zoom and shake are then applied on top, and the skybox camera is moved by the frame's net
 * displacement. Awake stores the instance in the static `_mainFocuser`, and the static Add/Remove
 * methods reach it through that field, so they need Awake to have run. Easing is stepped once per
 * FixedUpdate counted since the last Update, or by real time while override targets exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicCameraFocuser : MonoBehaviour {
    /// <summary>
    /// Serializable so segments can be edited in the inspector; Awake reads the positions of each
    /// segment's transforms once and links them in order into `boundaryPoints`.
    /// </summary>
    [Serializable]
    public class CameraBoundarySegment {
        public Transform[] boundaryPoints;
    }

    /// <summary>
    /// Spins the camera about the world Y axis while rotation is enabled, by `cameraRotationSpeed`
    /// degrees per second. The current angle is read from `transform.up` projected onto XZ; for
    /// example up = (0,0,1) gives 90°, and with a speed of 1.5 and deltaTime 0.02 the new up is at
    /// 90.03°. LookRotation keeps the current forward and uses the new vector only as the up hint,
    /// so the view direction does not change.
    /// </summary>
    private void TestTilt()
    {

        if (_rotationEnabled)
        {
            var cameraTransform = transform;
            float angle = Mathf.Atan2(cameraTransform.up.z, cameraTransform.up.x) * Mathf.Rad2Deg;

            angle += cameraRotationSpeed * Time.deltaTime;

            angle *= Mathf.Deg2Rad;

            Vector3 newUp = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
            cameraTransform.rotation = Quaternion.LookRotation(cameraTransform.forward, newUp);
        }
       
    }

    public CameraBoundarySegment[] boundarySegments;
    /// <summary>
    /// Flat list of every linked boundary point that Awake builds from `boundarySegments`; only
    /// ClampTargetToBoundaries reads it.
    /// </summary>
    List<CameraBoundaryPoint> boundaryPoints = new List<CameraBoundaryPoint>();
    public bool lerpTargetsFromViewBounds = false;
    /// <summary>
    /// Multiplies the per-step ease factor in LerpPosition; with fixedDeltaTime 0.02 and a value of
    /// 1, each step closes 2% of the remaining gap to the target offset.
    /// </summary>
    public float lerpScalar = 1;
    public Transform skyboxCamera;
    /// <summary>
    /// Camera position written at the end of UpdateCameraFocus, before pan, manual zoom and shake
    /// are added, so readers get the un-offset focus position.
    /// </summary>
    public static Vector3 baseCameraPosition { get; protected set; }

    /// <summary>
    /// Ceiling height; Update eases it toward `_maxHeightOverride` each frame, and
    /// UpdateCameraFocus clamps both the fitted height and the camera's y to it.
    /// </summary>
    public float _maxCameraHeight = 90;
    /// <summary>
    /// Floor height for the fitted zoom; Update eases it toward `_targetCameraHeightDesired *
    /// _cameraTargetHeightScalar`, or toward the current max height while `_forceMaxHeight` is set.
    /// </summary>
    public float _targetCameraHeight = 70;
    /// <summary>
    /// Awake overwrites both desired values with the inspector's starting heights, so only the
    /// scalars and later runtime writes change what the heights ease toward.
    /// </summary>
    public float _maxCameraHeightDesired = 90;
    public float _targetCameraHeightDesired = 70;
    public float _cameraMaxHeightScalar = 1;
    public float _cameraTargetHeightScalar = 1;
    /// <summary>
    /// Rebuilt each frame in UpdateCameraTargets as the largest `maxZoomOverride` of any target,
    /// but never below `_maxCameraHeightDesired * _cameraMaxHeightScalar`.
    /// </summary>
    private float _maxHeightOverride = 0;
    /// <summary>
    /// Set for one frame when any target reports `forceMaxZoom`; it makes the floor height chase
    /// the ceiling, which pulls the camera fully back.
    /// </summary>
    private bool _forceMaxHeight = false;
    public float cameraRotationSpeed = 1.5f;

    public bool debugDrawEnabled = false;
    public bool debugTextEnabled = false;
    /// <summary>
    /// Size of the rolling window of focus offsets that UpdateCameraFocus averages; larger values
    /// give a slower, smoother follow.
    /// </summary>
    public int maxTargetSamples = 15;
    /// <summary>
    /// AddCameraObjectTarget only accepts a TrackableObject whose `distanceFromScreenEdge` is at or
    /// below this value.
    /// </summary>
    public float enemyAcquireDistanceFromScreen = 50;


    // Targets
    public RelativeScreenBoundsTarget playerTarget;
    /// <summary>
    /// Awake registers the player, heading and velocity targets directly; the enemy and object
    /// targets are never registered themselves and serve only as templates whose settings are
    /// copied into pooled per-object targets.
    /// </summary>
    public HeadingTarget headingTarget;
    public VelocityTarget velocityTarget;
    public EnemyTarget enemyTarget;
    public ObjectTarget objectTarget;
    /// <summary>
    /// When RegisterPlayer runs while a focal object already exists, the newly registered player's
    /// object is also queued here; UnregisterPlayer dequeues until it finds a non-null object.
    /// </summary>
    Queue<GameObject> _queuedFocalTargets = new Queue<GameObject>();
    /// <summary>
    /// Prefers the focal entity's body position, then the focal object's transform, and falls back
    /// to the camera's own position so callers always get a value even with no target.
    /// </summary>
    public Vector3 focalTargetPosition {
        get {
            if (_focalEntity) {
                return _focalEntity.body.position;
            } else if (_focalTarget) {
                return _focalTarget.transform.position;
            } else {
                return transform.position;
            }
        }
    }
    /// <summary>
    /// With stereo 3D on, a right-eye camera component and a focal object, the point is shifted
    /// along world X by half the right eye camera's local X offset; an offset of 0.06 moves it 0.03
    /// toward -X.
    /// </summary>
    private Vector3 _cameraFocalPoint {
        get {
            if (Singleton<Stereo3DManager>.Instance.stereo3DEnabled && _rightEyeCam && _focalTarget) {
                return focalTargetPosition - new Vector3(_rightEyeCam._RightEyeCam.transform.localPosition.x * 0.5f,0f,0f);
            } else {
                return focalTargetPosition;   
            }
        }
    }

    /// <summary>
    /// Bounds use the camera transform as their local root only while rotation is on, and null
    /// otherwise; this is why later code reads local Y as screen height when rotating and Z when
    /// not.
    /// </summary>
    private Transform _localBoundsRoot {
        get {
            return _rotationEnabled ? transform : null;
        }
    }

    /// <summary>
    /// Hides the inherited `Component.camera` member and caches GetComponent; Awake also fills the
    /// cache directly.
    /// </summary>
    public new Camera camera {
        get {
            if (_cameraCache == null) {
                _cameraCache = GetComponent<Camera>();
            }
            return _cameraCache;
        }
    }

    /// <summary>
    /// Keyed by priority layer; SortedList walks keys in ascending order, so the lowest-numbered
    /// layer is processed first and its first target seeds the bounds in GetBoundsFromTargets.
    /// </summary>
    private SortedList<int, List<ICameraTarget>> _targets = new SortedList<int, List<ICameraTarget>>();
    /// <summary>
    /// While this list is non-empty, Update keeps running at time scale 0, focus bounds come only
    /// from these actions, and LerpPosition steps by real time.
    /// </summary>
    private List<CameraTargetAction> _overrideTargets = new List<CameraTargetAction>();
    /// <summary>
    /// One set shared by reference with every enemy target's `_neighbors`, so each enemy sees all
    /// enemies added so far.
    /// </summary>
    private HashSet<EnemyTarget> _enemyTargets = new HashSet<EnemyTarget>();

    public bool clampInsideDungeons = false;
    public bool clampAgainstExteriors = false;

    PlayerInputManager _playerInput;
    /// <summary>
    /// PanCamera subtracts this from the position at the end of a frame and Update adds it back
    /// first thing next frame, so focus smoothing always works on the un-panned position.
    /// </summary>
    private Vector3 _cameraPanOffset;

    private bool _enableCameraPan = true;
    private bool _enableManualZoom = false;
    
    /// <summary>
    /// Fraction of the view's screen-vertical size that a full pan input moves the camera; a
    /// 40-unit view with 0.4 pans up to 16 units.
    /// </summary>
    public float _tiltDistancePercentage = 0.4f;
    /// <summary>
    /// Ease rate used while pan input is held; `_returnPanLerpScalar` is used instead when the
    /// requested pan is zero.
    /// </summary>
    public float _panLerpScalar = 3f;
    public float _returnPanLerpScalar = 1.5f;
    public float _manualZoomRate = 10f;
    float _manualZoomAmount = 0f;

    const float _minManualZoom = -50f;
    const float _maxManualZoom = 250f;

    /// <summary>
    /// Reports false when no main focuser exists yet, so callers can query it before Awake.
    /// </summary>
    public static bool rotationEnabled {
        get {
            if(_mainFocuser) {
                return _mainFocuser._rotationEnabled;
            } else {
                return false;
            }
        }
    }

    public bool disableCameraShake = false;
    public float globalShakeScalar = 1.0f;
    public float maxShakeIntensity = 1;
    private Vector3 _cameraShakeOffset;
    private Vector3 _cameraShakeTarget;
    /// <summary>
    /// Fixed pool of five shake slots allocated in Awake; AddCameraShakeEvent fills the first empty
    /// or expired slot, and when all five hold live events the new one is not stored.
    /// </summary>
    private CameraShakeEvent[] _activeShakeEventsNonAlloc;
    public static bool vibrateOnCamerashake = true;
    private float _cameraShakeAngle;
    /// <summary>
    /// Time accumulated toward the next shake re-roll; CameraShakeUpdate keeps at most one interval
    /// of carry-over.
    /// </summary>
    private float _elapsedShakeTime;
    /// <summary>
    /// Time between shake re-rolls, taken from the shortest period among live events, or 0 when
    /// none are live, which makes the next frame re-roll at once.
    /// </summary>
    private float _currentShakeInterval;

    // objects tracked by the camera to determine it's position.
    public HashSet<GameObject> _trackedObjects = new HashSet<GameObject>();

    // Indicates if the camera rotation is enabled or disabled.
    private bool _rotationEnabled = true;
    /// <summary>
    /// Set from PauseManager's event; while true Update does nothing but refresh
    /// `_lastRealTimestamp`.
    /// </summary>
    private bool _paused;
    /// <summary>
    /// Real time at the end of the last Update (early returns included), so the real-time easing in
    /// LerpPosition never counts paused or frozen frames.
    /// </summary>
    private float _lastRealTimestamp;
    /// <summary>
    /// Fraction of a fixed step left over by the real-time easing; carried into the next frame and
    /// cleared by FixedUpdate once physics runs again.
    /// </summary>
    private float _remainingRealTimeDelta;

    public void ToggleCameraRotation() {
        SetRotationEnabled(!_rotationEnabled);
    }

    /// <summary>
    /// While rotating, the skybox camera is unparented and moved by MoveSkyboxCam; with rotation
    /// off it is parented to the camera so it follows automatically, and the camera is snapped so
    /// its up vector points along world +Z.
    /// </summary>
    public void SetRotationEnabled(bool enabled) {
        _rotationEnabled = enabled;
        if (skyboxCamera) {
            skyboxCamera.parent = _rotationEnabled ? null : transform;
        }

        if (!_rotationEnabled) {
            transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.forward);
        }
    }

    /// <summary>
    /// Moves the skybox camera by this frame's XZ displacement, rotated by the angle between the
    /// camera's up vector and world +Z, then sets its height to the end height. With up = +X the
    /// current angle is 0 and the base angle 90, so a move of (1,0,0) at 0° becomes (0,0,1) at 90°.
    /// Runs only while rotation is enabled.
    /// </summary>
    void MoveSkyboxCam(Vector3 startPos, Vector3 endPos) {
        if (_rotationEnabled) {
            float heightOffset = endPos.y;
            startPos.y = 0;
            endPos.y = 0;
        
            Vector3 up = transform.up;
            float currentAngle = Mathf.Atan2(up.z, up.x) * Mathf.Rad2Deg;
            float baseAngle = Mathf.Atan2(Vector3.forward.z, Vector3.forward.x) * Mathf.Rad2Deg;
        
            float angleDifference = Mathf.DeltaAngle(currentAngle, baseAngle);
        
            Vector3 difference = endPos - startPos;
            float magnitude = difference.magnitude;
            float angle = Mathf.Atan2(difference.z, difference.x)  * Mathf.Rad2Deg;
            angle += angleDifference;
            angle *= Mathf.Deg2Rad;
            difference = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * magnitude;
            Vector3 calculatedPos = skyboxCamera.position + difference;
            calculatedPos.y = heightOffset;
            skyboxCamera.position = calculatedPos;
        }
    }

    /// <summary>
    /// Static entry points that fall back to returning the heading unchanged when no main focuser
    /// exists.
    /// </summary>
    public static Vector2 CorrectVec2ForRotation(Vector2 heading, bool counterRotate = true) {
        if(_mainFocuser) {
            return _mainFocuser.CorrectVec2_Instance(heading, counterRotate);
        }
        
        return heading;
    }

    public static Vector3 CorrectVec3ForRotation(Vector3 heading, bool counterRotate = true) {
        if(_mainFocuser) {
            return _mainFocuser.CorrectVec3_Instance(heading, counterRotate);
        }
        
        return heading;
    }

    /// <summary>
    /// Treats the 2D heading's x and y as world X and Z and rotates it by the difference between
    /// the camera's up angle and world +Z, keeping its length. With up = +X the difference is 90°,
    /// so a counter-rotated (0,1) at 90° becomes (1,0). A zero heading stays zero because its
    /// magnitude is 0.
    /// </summary>
    protected Vector2 CorrectVec2_Instance(Vector2 heading, bool counterRotate = true) {
        if (_rotationEnabled) {
            Vector3 up = transform.up;
            float currentAngle = Mathf.Atan2(up.z, up.x) * Mathf.Rad2Deg;
            float baseAngle = Mathf.Atan2(Vector3.forward.z, Vector3.forward.x) * Mathf.Rad2Deg;
            
            float angleDifference = Mathf.DeltaAngle(currentAngle, baseAngle);
        
            float angle = Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg;
        
            if (counterRotate) {
                angle -= angleDifference;
            } else {
                angle += angleDifference;
            }
            angle *= Mathf.Deg2Rad;
            heading = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * heading.magnitude;
            return heading;
        }
        return heading;
    }

    /// <summary>
    /// Same rotation in the XZ plane for a 3D heading; the result's y is always 0 and its length is
    /// the input's full 3D length, so any y component is folded into the horizontal result.
    /// </summary>
    protected Vector3 CorrectVec3_Instance(Vector3 heading, bool counterRotate = true) {
        if (_rotationEnabled) {
            Vector3 up = transform.up;
            float currentAngle = Mathf.Atan2(up.z, up.x) * Mathf.Rad2Deg;
            float baseAngle = Mathf.Atan2(Vector3.forward.z, Vector3.forward.x) * Mathf.Rad2Deg;
            
            float angleDifference = Mathf.DeltaAngle(currentAngle, baseAngle);
        
            float angle = Mathf.Atan2(heading.z, heading.x) * Mathf.Rad2Deg;
        
            if (counterRotate) {
                angle -= angleDifference;
            } else {
                angle += angleDifference;
            }
            angle *= Mathf.Deg2Rad;
            heading = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * heading.magnitude;
            return heading;
        }
        return heading;
    }

    /// <summary>
    /// Subscribed to OnPlayerCreated in Awake. Makes the player the focal object and entity and,
    /// because `instantMove` is always true, snaps the camera straight above the focal point at the
    /// max height instead of easing there.
    /// </summary>
    public void RegisterPlayer(Entity player) {
        bool instantMove = true;
        if(_focalTarget) {
            _queuedFocalTargets.Enqueue(player.gameObject);
        }
        _focalTarget = player.gameObject;
        _focalEntity = player;
        if(instantMove) {
            // Move instantly to player position to avoid lerp.
            transform.position = _cameraFocalPoint + new Vector3(0f, _maxCameraHeight, 0f);
            // Zeroing the smoothed offset and queueing a zero sample makes the next averaged
            // offset start from the snapped position.
            _currentFocalTargetOffset = Vector3.zero;
            _focalTargetOffsetAverages.Enqueue(_currentFocalTargetOffset);
            transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.forward);
            // Re-applies the current rotation flag so the skybox parent matches the reset
            // orientation.
            SetRotationEnabled(_rotationEnabled);
            // A 20000-unit square centred on the camera's XZ position; it is only used by
            // ClampCamera once `_maxCameraBoundsSet` is true, which this method does not set.
            _maxCameraBounds = new Rect(transform.position.x - 10000, transform.position.z - 10000, 20000, 20000);
        }
    }

    /// <summary>
    /// Clears the focal object and entity regardless of which player is passed, then pops queued
    /// objects until a non-null one is found; destroyed Unity objects compare equal to null and are
    /// skipped.
    /// </summary>
    public void UnregisterPlayer(Entity player) {
        _focalTarget = null;
        _focalEntity = null;
        while (_focalTarget == null && _queuedFocalTargets.Count > 0) {
            _focalTarget = _queuedFocalTargets.Dequeue();
        }
    }

    /// <summary>
    /// Changes only the focal object; a focal entity that is still set keeps priority in
    /// `focalTargetPosition`.
    /// </summary>
    public void RegisterFocalTarget(GameObject focalTarget) {
        _focalTarget = focalTarget;
    }

    // gameobject focused on by the camera.
    [HideInInspector] private Entity _focalEntity;
    public GameObject _focalTarget;

    // resulting view bounds of the camera.
    LocalSpaceBounds _viewBounds;
    /// <summary>
    /// Reused several times per frame: sized at the target height in Update and UpdateCameraFocus,
    /// resized at the desired max height in GetBoundsFromTargets to limit target merging, and
    /// finally replaced with the actual view.
    /// </summary>
    public LocalSpaceBounds targetViewBounds;
    /// <summary>
    /// Copy of the target view bounds with its centre moved onto the focal target.
    /// </summary>
    public LocalSpaceBounds layerViewBounds;

    /// <summary>
    /// Smoothed offset from the camera focal point; LerpPosition places the camera at focal point
    /// plus this offset.
    /// </summary>
    private Vector3 _currentFocalTargetOffset = Vector3.zero;

    /// <summary>
    /// Number of FixedUpdate calls since the last Update; it sets how many ease steps LerpPosition
    /// and PanCamera take, so a frame with no physics step leaves the smoothed offset unchanged.
    /// Update resets it after use.
    /// </summary>
    private int _physicsFramesThisUpdate;
    
    private RightEyeCamera _rightEyeCam;

    private void OnPausedEvent(bool paused) {
        _paused = paused;
    }

    /// <summary>
    /// Skipped during application quit; otherwise unsubscribes from the player and pause events and
    /// calls Remove on every registered target so they can release themselves.
    /// </summary>
    private void OnDestroy() {
        if(ApplicationStatusManager.ApplicationHasQuit) {
            return;
        }
        PlayerEntity.OnPlayerCreated -= RegisterPlayer;
        PlayerEntity.OnPlayerDestroyed -= UnregisterPlayer;
        if(Singleton<PauseManager>.Exists) {
            Singleton<PauseManager>.Instance.OnPausedEvent -= OnPausedEvent;
        }
        foreach (var targetList in _targets) {
            for (int i = 0; i < targetList.Value.Count; i++) {
                targetList.Value[i].Remove();
            }
        }
        DebugMenuManager.RemoveMenuItems(this);
    }

    /// <summary>
    /// Cached delegate so the per-frame Sort calls do not allocate a new delegate each time.
    /// </summary>
    static Comparison<ICameraTarget> _cameraTargetCompare = CameraTargetCompare;
    /// <summary>
    /// SortedList.Keys is a live view, so layers added after Awake are still visited through this
    /// cache.
    /// </summary>
    IList<int> _targetsKeyCache;

    /// <summary>
    /// Parks the camera far away at the max height until a player registers, records the starting
    /// heights as the desired ones, sets the static main focuser before anything can call the
    /// static helpers, and registers the three built-in targets in their priority layers. Needs
    /// InputManager and PauseManager singleton instances to exist.
    /// </summary>
    void Awake() {
        transform.position = new Vector3(-5000,_maxCameraHeight,-5000);
        _maxCameraHeightDesired = _maxCameraHeight;
        _targetCameraHeightDesired = _targetCameraHeight;

        _mainFocuser = this;

        _rightEyeCam = GetComponent<RightEyeCamera>();
        
        PlayerEntity.OnPlayerCreated += RegisterPlayer;
        PlayerEntity.OnPlayerDestroyed += UnregisterPlayer;

        // targets
        _playerInput = Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerNumber.ONE];
        Singleton<PauseManager>.Instance.OnPausedEvent += OnPausedEvent;
        headingTarget.focuser = this;
        if (!_targets.ContainsKey(headingTarget.priority))
            _targets.Add(headingTarget.priority, new List<ICameraTarget>());
        _targets[headingTarget.priority].Add(headingTarget);

        velocityTarget.focuser = this;
        if (!_targets.ContainsKey(velocityTarget.priority))
            _targets.Add(velocityTarget.priority, new List<ICameraTarget>());
        _targets[velocityTarget.priority].Add(velocityTarget);

        playerTarget.focuser = this;
        if (!_targets.ContainsKey(playerTarget.priority))
            _targets.Add(playerTarget.priority, new List<ICameraTarget>());
        _targets[playerTarget.priority].Add(playerTarget);

        _targetsKeyCache = _targets.Keys;

        // Links points only within each segment; the last point of one segment is not joined to
        // the next segment's first, so only edges inside a segment are tested later. Positions are
        // copied once, so moving the transforms afterwards has no effect.
        for (int i = 0; i < boundarySegments.Length; i++) {
            CameraBoundarySegment currentPointSegment = boundarySegments[i];
            CameraBoundaryPoint lastPoint = null;
            for (int j = 0; j < currentPointSegment.boundaryPoints.Length; j++) {
                CameraBoundaryPoint newPoint = new CameraBoundaryPoint();
                newPoint.point = currentPointSegment.boundaryPoints[j].transform.position;
                if (lastPoint != null) {
                    newPoint.prevPoint = lastPoint;
                    lastPoint.nextPoint = newPoint;
                }
                boundaryPoints.Add(newPoint);
                lastPoint = newPoint;
            }
        }

        // Both input features are switched off here regardless of inspector state, so PanCamera
        // and ManualZoom do nothing unless these private flags are changed later.
        _enableCameraPan = false;
        _enableManualZoom = false;
        
        _activeShakeEventsNonAlloc = new CameraShakeEvent[5];
        _cameraCache = GetComponent<Camera>();
    }

    static DynamicCameraFocuser _mainFocuser;

    /// <summary>
    /// Per-frame pipeline: remove last frame's offsets, spin, refresh targets, ease heights, size
    /// the view, then (only with a focal object) focus, pan, zoom, shake and move the skybox.
    /// </summary>
    void Update() {
        // Stops when paused, or when time is frozen and no scripted override needs the camera to
        // keep moving in real time.
        if (_paused || (Time.timeScale == 0f && _overrideTargets.Count == 0)) {
            _lastRealTimestamp = Time.realtimeSinceStartup;
            return;
        }
        // Captured before the offsets are removed, so the skybox moves by the full visible
        // displacement between frames.
        Vector3 basePosition = transform.position;
        // Base Position
        if (_cameraPanOffset.sqrMagnitude > 0f) {
            transform.position += _cameraPanOffset;
        }

        if (_cameraShakeOffset.sqrMagnitude > 0f) {
            transform.position -= _cameraShakeOffset;
        }
        TestTilt();
        // Update Focus
        UpdateCameraTargets();

        // START - Update Camera Zoom
        _maxCameraHeight = Mathf.Lerp (_maxCameraHeight, _maxHeightOverride, Time.deltaTime);
        float desiredTarget = _forceMaxHeight ? _maxCameraHeight : _targetCameraHeightDesired * _cameraTargetHeightScalar;
        _targetCameraHeight = Mathf.Lerp(_targetCameraHeight, desiredTarget, Time.deltaTime);

        Camera cameraRef = camera;
        
        // Computed here so both bounds hold sensible sizes even on frames that return early
        // without a focal object; UpdateCameraFocus recomputes them otherwise.
        _viewBounds.Reset(_localBoundsRoot);
        SetViewBounds(cameraRef, ref _viewBounds, _maxCameraHeight);

        targetViewBounds.Reset(_localBoundsRoot);
        SetViewBounds(cameraRef, ref targetViewBounds, _targetCameraHeight);
        // END - Update Camera Zoom

        if(!_focalTarget) {
            // The offsets were just taken off and are not reapplied this frame.
            _cameraPanOffset = Vector3.zero;
            // Shake is cleared together with pan because the early return skips the code that
            // would add them back.
            _cameraShakeOffset = Vector3.zero;
            _lastRealTimestamp = Time.realtimeSinceStartup;
            return;
        }

        // Order matters: focus sets the base position absolutely, and pan, zoom and shake are then
        // layered on top of it.
        UpdateCameraFocus();

        // START - Pan the camera based on player input
        PanCamera();


        // START - Zoom the camera based on player input
        ManualZoom();


        // START - Shake the camera based on random amount
        CameraShake();
        

        // START - Move the skybox camera
        Vector3 endPos = transform.position;
        MoveSkyboxCam(basePosition, endPos);

        // Reset only after LerpPosition and PanCamera have consumed the count.
        _physicsFramesThisUpdate = 0;

        _lastRealTimestamp = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Resets the zoom overrides, then walks every layer in key order. Targets flagged for removal
    /// are dropped both before and after their update, so a target that flags itself while updating
    /// is gone the same frame. Each layer ends sorted by influence, and the desired max height
    /// times its scalar is used as a floor for the override.
    /// </summary>
    private void UpdateCameraTargets() {
        // Update Camera Targets
        _maxHeightOverride = 0f;
        _forceMaxHeight = false;
        for (int i = 0; i < _targets.Count; i++) {
            for (int j = 0; j < _targets.Values[i].Count; j++) {
                ICameraTarget target = _targets.Values[i][j];
                if (target.removeTarget) {
                    target.Remove();
                    // Values[i] is the list stored in the SortedList, so RemoveAt edits it in
                    // place; `j--` keeps the loop on the item that slid into this index.
                    _targets.Values[i].RemoveAt(j);
                    j--;
                    continue;
                }

                // Any exception from these two calls is discarded and the zoom checks below still
                // run for this target; override targets further down have no such guard.
                try
                {
                    target.UpdateTargetInfluence();
                    target.UpdateTargetPriorityInfluence();
                }
                catch (Exception)
                {
                }
                    
                if (target.forceMaxZoom) {
                    _forceMaxHeight = true;
                }
                
                if (target.maxZoomOverride > _maxHeightOverride) {
                    _maxHeightOverride = target.maxZoomOverride;
                }

                if (target.removeTarget) {
                    target.Remove();
                    _targets.Values[i].RemoveAt(j);
                    j--;
                }

            }
            // List.Sort is not stable, so targets with equal priorityInfluence may swap order
            // between frames.
            _targets.Values[i].Sort(_cameraTargetCompare);
        }

        for (int i = 0; i < _overrideTargets.Count; i++) {
            ICameraTarget target = _overrideTargets[i];
            if (target.removeTarget) {
                target.Remove();
                _overrideTargets.RemoveAt(i);
                i--;
                continue;
            }

            target.UpdateTargetInfluence();
            target.UpdateTargetPriorityInfluence();

            if (target.forceMaxZoom) {
                _forceMaxHeight = true;
            }

            if (target.maxZoomOverride > _maxHeightOverride) {
                _maxHeightOverride = target.maxZoomOverride;
            }
            if (target.removeTarget) {
                target.Remove();
                _overrideTargets.RemoveAt(i);
                i--;
            }
        }

        // Example: desired 90 with scalar 1 and a largest override of 60 yields 90; an override of
        // 120 stays 120.
        if (_maxCameraHeightDesired * _cameraMaxHeightScalar > _maxHeightOverride) {
            _maxHeightOverride = _maxCameraHeightDesired * _cameraMaxHeightScalar;
        }
        // End Update Camera Targets
    }

    /// <summary>
    /// Orders by descending priorityInfluence: for lhs 2 and rhs 5 it returns 5.CompareTo(2) = 1,
    /// so rhs sorts first.
    /// </summary>
    static int CameraTargetCompare(ICameraTarget lhs, ICameraTarget rhs) {
        return rhs.priorityInfluence.CompareTo(lhs.priorityInfluence);
    }

    /// <summary>
    /// Projects the bottom-left and top-right viewport corners at a depth of `cameraHeight` in
    /// front of the camera and stores them as the min and max; the parameter shadows the field of
    /// the same name.
    /// </summary>
    public void SetViewBounds(Camera camera, ref LocalSpaceBounds targetViewBounds, float cameraHeight) {
        Vector3 minScreen = camera.ViewportToWorldPoint(new Vector3(0f, 0f, cameraHeight));
        Vector3 maxScreen = camera.ViewportToWorldPoint(new Vector3(1f, 1f, cameraHeight));
        targetViewBounds.SetMinMax(minScreen, maxScreen);
    }

    /// <summary>
    /// Builds the target bounds, fits a height to them, averages the resulting offset over recent
    /// frames, eases the camera toward it, caps its height, and records the actual view and base
    /// position.
    /// </summary>
    private void UpdateCameraFocus() {

        // Get targetViewBounds size at target camera height.
        targetViewBounds = new LocalSpaceBounds(_localBoundsRoot);
        // Fetched with GetComponent on each call instead of the cached `camera` property.
        Camera cameraRef = GetComponent<Camera>();
        SetViewBounds(cameraRef, ref targetViewBounds, _targetCameraHeight);

        layerViewBounds = targetViewBounds;
        layerViewBounds.worldCenter = focalTargetPosition;

        // Update Camera Focus
        // Use the proper method based on if there are override targets (for scripted events. ex: dungeon entry DynamicDirectionTarget)
        LocalSpaceBounds targetBounds = (_overrideTargets.Count > 0) ? GetBoundsFromOverrides() : GetBoundsFromTargets();

        if(debugDrawEnabled) {
            DebugDrawHelpers.DebugDrawBounds(targetBounds, Color.cyan, false, false);
        }

        // Extract XZ extents from targetBounds.
        float extentsWidth = targetBounds.localBounds.extents.x;
        // Which local axis is screen height depends on the bounds root chosen by
        // `_localBoundsRoot`.
        float extentsHeight = _rotationEnabled ? targetBounds.localBounds.extents.y : targetBounds.localBounds.extents.z;
        
        // Convert extents to target height based on FoV and aspect ratio.
        float cameraTargetHeight = CalculateCameraZoomFromBounds(extentsWidth, extentsHeight);

        // START - Clamp camera target height between min and max targets.
        if (cameraTargetHeight < _targetCameraHeight) {
            cameraTargetHeight = _targetCameraHeight;
        } 
        if (cameraTargetHeight > _maxCameraHeight) {
            cameraTargetHeight = _maxCameraHeight;
        }
        // END - Clamp camera target height between min and max targets.

        // Calculate offset for target camera focus based on targetBounds.
        Vector3 targetOffset = targetBounds.worldCenter;
        // Flattened to the ground plane so the desired camera point is directly above the bounds
        // centre at the chosen height.
        Vector3 targetCenter = new Vector3(targetOffset.x, 0.0f, targetOffset.z);

        // The focal point's y is not removed, so the offset's y is the chosen height minus the
        // focal point's height.
        Vector3 focalTargetOffset = (targetCenter + new Vector3(0f, cameraTargetHeight, 0f)) - _cameraFocalPoint;

        // Rolling average over the last `maxTargetSamples` offsets; samples (0,70,0), (2,70,0) and
        // (4,70,0) average to (2,70,0). The queue is never empty when divided because a sample was
        // just added, and lowering the window at runtime drops only one old sample per frame.
        _focalTargetOffsetAverages.Enqueue(focalTargetOffset);
        if (_focalTargetOffsetAverages.Count > maxTargetSamples) {
            _focalTargetOffsetAverages.Dequeue();
        }

        Vector3 focalTargetOffsetAverage = Vector3.zero;
        foreach (var offset in _focalTargetOffsetAverages) {
            focalTargetOffsetAverage += offset;
        }
        focalTargetOffsetAverage /= _focalTargetOffsetAverages.Count;

        // Calculate target camera focus.
        
        Vector3 targetCameraFocus = _cameraFocalPoint + focalTargetOffsetAverage;

        focalTargetOffsetAverage = targetCameraFocus - _cameraFocalPoint;

        // Lerp position towards target camera focus.
        LerpPosition(focalTargetOffsetAverage, _cameraFocalPoint);

        // START - Clamp camera at max target height.
        if (transform.position.y > _maxCameraHeight) {
            // Pulls the camera straight down to the ceiling if the ease overshot it; x and z are
            // untouched.
            transform.position -= new Vector3(0f, transform.position.y - _maxCameraHeight, 0f);
        }
        // END - Clamp camera at max target height.

        // also update the viewbounds at camera height
        _viewBounds = new LocalSpaceBounds(_localBoundsRoot);
        // The visible area at the camera's actual height, which GetCameraBounds and PanCamera read
        // afterwards.
        SetViewBounds(cameraRef, ref _viewBounds, transform.position.y);

        // clamp our visibility target viewbounds to the window.
        targetViewBounds = _viewBounds;

        // Captured before pan, manual zoom and shake are applied.
        baseCameraPosition = transform.position;

        if(debugDrawEnabled) {
            DebugDrawHelpers.DebugDrawBounds(_viewBounds, Color.gray, false, false);
        }
    }

    /// <summary>
    /// Unions the bounds of every override action around its adjusted target; unlike normal targets
    /// the sizes are not doubled. Only called when the list is non-empty, so the result always
    /// comes from at least one action.
    /// </summary>
    private LocalSpaceBounds GetBoundsFromOverrides() {
        LocalSpaceBounds resultBoundsReturn = new LocalSpaceBounds(_localBoundsRoot);
        bool firstPassComplete = false;
        for (int i = 0; i < _overrideTargets.Count; i++) {
            LocalSpaceBounds overrideBoundsActual = new LocalSpaceBounds(_localBoundsRoot, _overrideTargets[i].adjustedTarget,
                                                                    _overrideTargets[i].targetBounds);

            if (!firstPassComplete) {
                resultBoundsReturn = overrideBoundsActual;
                firstPassComplete = true;
            } else {
                resultBoundsReturn.Encapsulate(overrideBoundsActual);
            }
        }
        return resultBoundsReturn;
    }

    /// <summary>
    /// Merges camera targets into one box. The first target visited (the highest-influence target
    /// in the lowest-numbered layer) seeds the box; each later target is added only if
    /// TargetWithinMaxBounds reports false, so the box never grows past the view size at the
    /// desired max height. With no targets the result is an empty bounds around the local root.
    /// </summary>
    private LocalSpaceBounds GetBoundsFromTargets() {
        //Get a target-specific view bounds. Set them to have a default local center of the focaltarget.
        targetViewBounds.Reset(_localBoundsRoot);
        // This sizing is what TargetWithinMaxBounds compares against, so it limits how far apart
        // merged targets may be.
        SetViewBounds(camera, ref targetViewBounds, _maxCameraHeightDesired);
        layerViewBounds = targetViewBounds;
        layerViewBounds.localCenter = focalTargetPosition;

        LocalSpaceBounds resultBounds = new LocalSpaceBounds(_localBoundsRoot);

        // Starts true and marks the seed target; it is cleared after the first target.
        bool firstPassComplete = true;
        for (int tlI = 0; tlI < _targetsKeyCache.Count; tlI++) {
            List<ICameraTarget> targetLayer = _targets[_targetsKeyCache[tlI]];
            for (int tI = 0; tI < targetLayer.Count; tI++) {

                ICameraTarget target = targetLayer[tI];
                if (firstPassComplete) {

                    if (debugDrawEnabled) {

                        LocalSpaceBounds actualTargetBounds = new LocalSpaceBounds(_localBoundsRoot, target.actualTarget,
                                                                                        target.targetBounds * 2.0f);
                        LocalSpaceBounds adjustedTargetBounds = new LocalSpaceBounds(_localBoundsRoot, target.adjustedTarget, 
                                                                                        target.targetBounds * 2.0f);

                        DebugDrawHelpers.DebugDrawBounds(actualTargetBounds, target.actualTargetColor, false, false);
                        DebugDrawHelpers.DebugDrawBounds(adjustedTargetBounds, target.priorityAdjustedColor, false, false);
                    }
                  
                    resultBounds = new LocalSpaceBounds(_localBoundsRoot, target.adjustedTarget, target.targetBounds * 2.0f);
                    firstPassComplete = false;
                } else {

                    LocalSpaceBounds targetBoundsActual = new LocalSpaceBounds(_localBoundsRoot, target.actualTarget,
                                                                                    target.targetBounds * 2.0f);
                    // Targets left out last frame need 10 extra units of room to be added again,
                    // which stops a target near the edge from flickering in and out. Example with
                    // the box's min x 0 and a view width of 50: an active target with max x 45 is
                    // kept (45 > 50 is false), but an inactive one tests 55 > 50 and stays out.
                    float padding = target.active ? 0 : 10f;
                    bool targetWithinBounds = TargetWithinMaxBounds(targetBoundsActual, padding, resultBounds);

                    if (targetWithinBounds) {
                        if (debugDrawEnabled) {
                            DebugDrawHelpers.DebugDrawBounds(targetBoundsActual, target.adjustedTargetColor, false, false);
                        }
                        // `active` is written back onto the target, so the padding choice above
                        // depends on the previous frame's result.
                        target.active = false;
                    } else {
                        target.active = true;
                        LocalSpaceBounds adjustedTargetBounds = new LocalSpaceBounds(_localBoundsRoot, target.adjustedTarget, 
                                                                                        target.targetBounds * 2.0f);

                        if (debugDrawEnabled) {
                            DebugDrawHelpers.DebugDrawBounds(targetBoundsActual, target.actualTargetColor, false, false);
                            DebugDrawHelpers.DebugDrawBounds(adjustedTargetBounds, target.priorityAdjustedColor, false, false);
                        }

                        resultBounds.Encapsulate(adjustedTargetBounds);
                    }
                }
            }
        }

        return resultBounds;
    }

    /// <summary>
    /// Returns true when including the target would make the box span more than the view size on
    /// either axis, that is, the target reaches past the box's far edge minus a view width.
    /// Rotation picks local Y or world Z as the screen-vertical axis.
    /// </summary>
    bool TargetWithinMaxBounds(LocalSpaceBounds targetBoundsActual, float padding, LocalSpaceBounds adjustedBounds) {
        
        if (_rotationEnabled) {
            if (targetBoundsActual.localMax.x + padding > (adjustedBounds.localMin.x + targetViewBounds.localSize.x)) {
                return true;
            }
            if (targetBoundsActual.localMin.x - padding < (adjustedBounds.localMax.x - targetViewBounds.localSize.x)) {
                return true;
            }
            if (targetBoundsActual.localMax.y + padding > (adjustedBounds.localMin.y + targetViewBounds.localSize.y)) {
                return true;
            }
            if (targetBoundsActual.localMin.y - padding < (adjustedBounds.localMax.y - targetViewBounds.localSize.y)) {
                return true;
            }
        } else {
            if (targetBoundsActual.localMax.x + padding > (adjustedBounds.localMin.x + targetViewBounds.localSize.x)) {
                return true;
            }
            if (targetBoundsActual.localMin.x - padding < (adjustedBounds.localMax.x - targetViewBounds.localSize.x)) {
                return true;
            }
            if (targetBoundsActual.localMax.z + padding > (adjustedBounds.localMin.z + targetViewBounds.localSize.z)) {
                return true;
            }
            if (targetBoundsActual.localMin.z - padding < (adjustedBounds.localMax.z - targetViewBounds.localSize.z)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests a proposed camera position by temporarily moving the camera there, measuring its XZ
    /// view rectangle, shifting that rectangle inside `_maxCameraBounds` when dungeon clamping is
    /// on and bounds are set, and restoring the real position. Rect.y stands for world z. Example:
    /// a bounds xMax of 100 and a view xMax of 110 move the centre by -10. Only one side per axis
    /// is corrected, so a view wider than the bounds stays over the opposite edge.
    /// </summary>
    private Vector3 ClampCamera(Vector3 proposedPos) {
        // set our camera properties to the proposed position to make the view bounds calculations.
        Vector3 oldPos = transform.position;
        transform.position = proposedPos;
        LocalSpaceBounds proposedViewBounds = new LocalSpaceBounds(_localBoundsRoot);
        SetViewBounds(gameObject.GetComponent<Camera>(), ref proposedViewBounds, transform.position.y);
        Bounds proposedWorldBounds = proposedViewBounds.worldBounds;

        Rect boundsRect = new Rect(proposedWorldBounds.min.x, 
                                    proposedWorldBounds.min.z, 
                                    proposedWorldBounds.size.x, 
                                    proposedWorldBounds.size.z);

        // restrict camera inside dungeon bounds
        if (clampInsideDungeons && _maxCameraBoundsSet) {
            if (boundsRect.xMax > _maxCameraBounds.xMax) {
                float diffLength = boundsRect.xMax - _maxCameraBounds.xMax;
                boundsRect.center -= new Vector2(diffLength, 0.0f);
            } else if (boundsRect.xMin < _maxCameraBounds.xMin) {
                float diffLength = _maxCameraBounds.xMin - boundsRect.xMin;
                boundsRect.center += new Vector2(diffLength, 0.0f);
            }

            if (boundsRect.yMax > _maxCameraBounds.yMax) {
                float diffLength = boundsRect.yMax - _maxCameraBounds.yMax;
                boundsRect.center -= new Vector2(0.0f, diffLength);
            } else if (boundsRect.yMin < _maxCameraBounds.yMin) {
                float diffLength = _maxCameraBounds.yMin - boundsRect.yMin;
                boundsRect.center += new Vector2(0.0f, diffLength);
            }
        }

        transform.position = oldPos;
        return new Vector3(boundsRect.center.x, proposedPos.y, boundsRect.center.y);
    }


    // START - Lerp position variables
    private Queue<Vector3> _focalTargetOffsetAverages = new Queue<Vector3>();

    /// <summary>
    /// Counts physics steps between Updates and discards the real-time remainder, since normal
    /// easing takes over whenever physics is running.
    /// </summary>
    private void FixedUpdate() {
        _remainingRealTimeDelta = 0;
        _physicsFramesThisUpdate++;
    }

    /// <summary>
    /// Eases the smoothed offset toward the new one and places the camera at focal point plus
    /// offset. With overrides it steps by real time so it still moves when the time scale is 0:
    /// 0.05 s of real time with fixedDeltaTime 0.02 gives 2.5 steps, so 2 are taken and 0.01 s
    /// carries over. Otherwise it takes one step per physics step, scaled by the time scale. Either
    /// way the position is rebuilt from the current focal point, so the camera stays tied to the
    /// target even when no step runs.
    /// </summary>
    private void LerpPosition(Vector3 focalTargetOffset, Vector3 focalCenter) {
        if(_overrideTargets.Count > 0) {
            float unlockedDeltaTime = Time.realtimeSinceStartup - _lastRealTimestamp + _remainingRealTimeDelta;
            float fixedFrameCount = unlockedDeltaTime / Time.fixedDeltaTime;
            int actualFrameCount = Mathf.FloorToInt(fixedFrameCount);
            _remainingRealTimeDelta = (fixedFrameCount - actualFrameCount) * Time.fixedDeltaTime;
            for (int i = 0; i < actualFrameCount; i++) {
                _currentFocalTargetOffset = Vector3.Lerp(_currentFocalTargetOffset, focalTargetOffset, Time.fixedDeltaTime * lerpScalar);
            }
            transform.position = focalCenter + _currentFocalTargetOffset;
        } else {
            for (int i = 0; i < _physicsFramesThisUpdate; i++) 
            {
                _currentFocalTargetOffset = Vector3.Lerp(_currentFocalTargetOffset, focalTargetOffset, Time.fixedDeltaTime * Time.timeScale * lerpScalar);
            }
            transform.position = focalCenter + _currentFocalTargetOffset;
        }
        
    }
    // END - Lerp position variables

    public Bounds GetCameraBounds() {
        // Returns the view measured in UpdateCameraFocus at the camera's height before pan, zoom
        // and shake, or the one measured in Update on frames without a focal object.
        return _viewBounds.worldBounds;
    }

    /// <summary>
    /// XZ clamp rectangle used by ClampCamera; its y and height describe world z.
    /// </summary>
    private Rect _maxCameraBounds;
    private bool _maxCameraBoundsSet = false;
    /// <summary>
    /// Ignored while rotation is on. Otherwise, on each axis where the focal object lies outside
    /// the given rectangle, that axis is replaced by a 2000-unit span centred on the object; x
    /// bounds 0..100 with the object at x 150 become -850..1150.
    /// </summary>
    public void SetMaxCameraBounds(Rect cameraBounds) {
        if(_rotationEnabled) {
            _maxCameraBoundsSet = false;
        } else {
            _maxCameraBoundsSet = true;
            if (_focalTarget != null) {
                if (_focalTarget.transform.position.x < cameraBounds.xMin || _focalTarget.transform.position.x > cameraBounds.xMax) {
                    cameraBounds.xMin = _focalTarget.transform.position.x - 1000.0f;
                    cameraBounds.xMax = _focalTarget.transform.position.x + 1000.0f;
                }
                if (_focalTarget.transform.position.z < cameraBounds.yMin || _focalTarget.transform.position.z > cameraBounds.yMax) {
                    cameraBounds.yMin = _focalTarget.transform.position.z - 1000.0f;
                    cameraBounds.yMax = _focalTarget.transform.position.z + 1000.0f;
                }
            }
            _maxCameraBounds = cameraBounds;
        }
    }

    public void ClearMaxCameraBounds() {
        _maxCameraBoundsSet = false;
    }

    public void SetCameraObstacleBounds(Rect cameraBounds) {
    }

    public void ClearCameraObstacleBounds() {
    }

    /// <summary>
    /// Builds a pooled enemy target for a trackable object: the timing, proximity, priority and
    /// debug colours come from the `enemyTarget` template, and the zoom, tracking and rank settings
    /// come from the object itself. The object is recorded in `_trackedObjects` so later calls do
    /// not add it twice, and the target goes into its priority layer.
    /// </summary>
    void AddEnemyTarget(TrackableObject trackableObject) {
        Entity entity = trackableObject.GetComponent<Entity>();
        _trackedObjects.Add(trackableObject.gameObject);
        ReusableObjectTarget<EnemyTarget> newTarget = ReusableObjectTarget<EnemyTarget>.NewObject();
        newTarget.focuser = this;
        newTarget.target = trackableObject.gameObject;
        newTarget.forceMaxZoom = trackableObject.forceCameraPullback;
        newTarget.maxZoomOverride = trackableObject.cameraZoomOverride;
        newTarget.alwaysUseActualPos = trackableObject.alwaysTrackActualPosition;
        newTarget.trackedTargetProperties = trackableObject;
        newTarget.fadeInDuration = enemyTarget.fadeInDuration;
        newTarget.fadeOutDuration = enemyTarget.fadeOutDuration;
        newTarget.minProximity = enemyTarget.minProximity;
        newTarget.maxProximity = enemyTarget.maxProximity;
        newTarget.maxTimeOffscreen = enemyTarget.maxTimeOffscreen;
        newTarget.minTimeOffscreen = enemyTarget.minTimeOffscreen;
        newTarget.priority = enemyTarget.priority;
        newTarget._actualTargetColor = enemyTarget._actualTargetColor;
        newTarget._adjustedTargetColor = enemyTarget._adjustedTargetColor;
        newTarget._priorityAdjustedColor = enemyTarget._priorityAdjustedColor;
        // This local shadows the `objectTarget` field; it holds the new target's inner enemy
        // target, which is what joins the shared neighbour set.
        var objectTarget = newTarget.objectTarget;
        objectTarget.maxNeighborPriorityDistance = enemyTarget.maxNeighborPriorityDistance;
        objectTarget.distanceCurve = enemyTarget.distanceCurve;
        objectTarget.maxDistance = enemyTarget.maxDistance;
        objectTarget.targetEntity = entity;
        objectTarget.rankScalar = trackableObject.cameraTargetRank;
        objectTarget._neighbors = _enemyTargets;
        _enemyTargets.Add(objectTarget);
        objectTarget.targetBoundsPadding = enemyTarget.targetBoundsPadding;
        if (!_targets.ContainsKey(newTarget.priority)) {
            _targets.Add(newTarget.priority, new List<ICameraTarget>());
        }
        _targets[newTarget.priority].Add(newTarget);
    }

    /// <summary>
    /// Builds a pooled plain object target from the `objectTarget` template; its bounds use the
    /// template padding on X and Z with zero height.
    /// </summary>
    void AddObjectTarget(TrackableObject target) {
        _trackedObjects.Add(target.gameObject);
        ReusableObjectTarget<ObjectTarget> newTarget = ReusableObjectTarget<ObjectTarget>.NewObject();
        newTarget.focuser = this;
        newTarget.target = target.transform.gameObject;
        newTarget.trackedTargetProperties = target;
        newTarget.fadeInDuration = objectTarget.fadeInDuration;
        newTarget.fadeOutDuration = objectTarget.fadeOutDuration;
        newTarget.minProximity = objectTarget.minProximity;
        newTarget.maxProximity = objectTarget.maxProximity;
        newTarget.maxTimeOffscreen = objectTarget.maxTimeOffscreen;
        newTarget.minTimeOffscreen = objectTarget.minTimeOffscreen;
        newTarget.priority = objectTarget.priority;
        newTarget._actualTargetColor = objectTarget._actualTargetColor;
        newTarget._adjustedTargetColor = objectTarget._adjustedTargetColor;
        newTarget._priorityAdjustedColor = objectTarget._priorityAdjustedColor;
        newTarget.targetBounds = new Vector3(objectTarget.targetBoundsPadding, 0, objectTarget.targetBoundsPadding);
        if (!_targets.ContainsKey(newTarget.priority)) {
            _targets.Add(newTarget.priority, new List<ICameraTarget>());
        }
        _targets[newTarget.priority].Add(newTarget); 
    }

    /// <summary>
    /// Needs the main focuser to exist. The enemy tag is checked first, so an object tagged enemy
    /// is never considered as a plain camera target, and both kinds must be within the acquire
    /// distance of the screen edge. Already tracked objects are skipped.
    /// </summary>
    public static void AddCameraObjectTarget(TrackableObject target) {
        if(target.distanceFromScreenEdge <= _mainFocuser.enemyAcquireDistanceFromScreen && 
            CYTagsManager.CheckTag(target.gameObject, "enemy")) {
            if (!_mainFocuser._trackedObjects.Contains(target.gameObject)) {
                _mainFocuser.AddEnemyTarget(target);
            }
        }
        else if(target.distanceFromScreenEdge <= _mainFocuser.enemyAcquireDistanceFromScreen && 
                CYTagsManager.CheckTag(target.gameObject, "cameraTarget") &&
                !_mainFocuser._trackedObjects.Contains(target.gameObject)) {
            _mainFocuser.AddObjectTarget(target);
        } 
    }

    /// <summary>
    /// Ignored when the point is null; otherwise added to its priority layer, creating the layer if
    /// needed.
    /// </summary>
    public static void AddAbsolutePointTarget(AbsolutePointTarget target) {
        if(target.absolutePoint == null) {
            return;
        }
        if (!_mainFocuser._targets.ContainsKey(target.priorityLayer)) {
            _mainFocuser._targets.Add(target.priorityLayer, new List<ICameraTarget>  ());
        }
        _mainFocuser._targets[target.priorityLayer].Add(target);
    }

    /// <summary>
    /// Removal is deferred: UpdateCameraTargets drops flagged targets and calls their Remove on its
    /// next pass.
    /// </summary>
    public static void RemoveAbsolutePointTarget(AbsolutePointTarget target) {
        target.removeTarget = true;
    }

    public static void AddRelativePointTarget(RelativePointTarget target) {
        if (!_mainFocuser._targets.ContainsKey(target.priorityLayer)) {
            _mainFocuser._targets.Add(target.priorityLayer, new List<ICameraTarget> ());
        }
        _mainFocuser._targets[target.priorityLayer].Add(target);
    }

    public static void RemoveRelativePointTarget(RelativePointTarget target) {
        target.removeTarget = true;
    }

    public static void AddDynamicDirectionTarget(DynamicDirectionTarget target) {
        if (!_mainFocuser._targets.ContainsKey(target.priorityLayer)) {
            _mainFocuser._targets.Add(target.priorityLayer, new List<ICameraTarget> ());
        }
        _mainFocuser._targets[target.priorityLayer].Add(target);
    }

    public static void RemoveDynamicDirectionTarget(DynamicDirectionTarget target) {
        target.removeTarget = true;
    }

    /// <summary>
    /// Adds an action as an ordinary prioritized target and initialises it only after it is in its
    /// layer.
    /// </summary>
    public static void AddTargetAction(CameraTargetAction targetAction) {
        targetAction.overrideAction = false;
        if (!_mainFocuser._targets.ContainsKey(targetAction.priorityLayer)) {
            _mainFocuser._targets.Add(targetAction.priorityLayer, new List<ICameraTarget>());
        }
        _mainFocuser._targets[targetAction.priorityLayer].Add(targetAction);
        
        targetAction.InitializeAction();
    }

    /// <summary>
    /// Override actions bypass the layers; while any exist they alone set the focus bounds.
    /// </summary>
    public static void AddOverrideTargetAction(CameraTargetAction targetAction) {
        targetAction.overrideAction = true;
        _mainFocuser._overrideTargets.Add(targetAction);
        targetAction.InitializeAction();
    }

    /// <summary>
    /// Moves an action between layer lists; the old layer must exist, since the SortedList indexer
    /// throws KeyNotFoundException for a missing key.
    /// </summary>
    public static void ChangeTargetActionPriority(CameraTargetAction targetAction, int newPriority) {
        if (targetAction.priorityLayer != newPriority) {
            _mainFocuser._targets[targetAction.priorityLayer].Remove(targetAction);
            targetAction.priorityLayer = newPriority;
            if (!_mainFocuser._targets.ContainsKey(targetAction.priorityLayer)) {
                _mainFocuser._targets.Add(targetAction.priorityLayer, new List<ICameraTarget>());
            }
            _mainFocuser._targets[targetAction.priorityLayer].Add(targetAction);
        }
    }

    /// <summary>
    /// Sorts ascending, so lower priority values run earlier in a focus sequence.
    /// </summary>
    private class FocusSequenceTarget : IComparable<FocusSequenceTarget> {
        public CameraTargetAction target;
        public int priority;

        public FocusSequenceTarget(CameraTargetAction target, int priority) {
            this.target = target;
            this.priority = priority;
        }

        public int CompareTo(FocusSequenceTarget obj) {
            return this.priority.CompareTo(obj.priority);
        }
    }

    bool _focusTargetSequenceActive = false;
    private List<FocusSequenceTarget> _focusTargets = new List<FocusSequenceTarget>();
    /// <summary>
    /// Requests made before a main focuser exists are dropped.
    /// </summary>
    public static void AddFocusSequenceTarget(CameraTargetAction focusTarget, int priority = 0) {
        if (_mainFocuser) {
            _mainFocuser._focusTargets.Add(new FocusSequenceTarget(focusTarget, priority));
        }
    }

    public static void ActivateFocusSequence() {
        if(_mainFocuser) {
            _mainFocuser.StartCoroutine(_mainFocuser.RunFocusSequence());
        }
    }

    /// <summary>
    /// Waits for any running sequence, then eases the "focusTargetSequence" time modifier from 1 to
    /// 0 over 0.5, starts the first action as an override and chains each later one as the previous
    /// one's `nextAction`. A final action eases back to where the focal object was when the
    /// sequence began over 1.5 seconds with no hold. Once that action flags itself removed, the
    /// modifier is eased back to 1 and removed.
    /// </summary>
    IEnumerator RunFocusSequence() {
        while (_focusTargetSequenceActive) {
            // NOTE: if we try to activate focus sequences while another is going on we are going to trunscate the
            // existing focus targets just to reset them.  Do we have a need for multiple sequences?  possibly for a 
            // party outcome or something... but maybe.
            yield return null;
        }
        if (_focusTargets.Count == 0) {
            yield break;
        }
        _focusTargetSequenceActive = true;

        Singleton<TimeScaleManager>.Instance.AddTimeModifier("focusTargetSequence", 1f, TimeScaleManager.TimeModifierPriority.Medium);
        yield return StartCoroutine(Singleton<TimeScaleManager>.Instance.LerpTimeScaleModifier("focusTargetSequence", 1, 0, .5f));

        _focusTargets.Sort();
        for (int i = 0; i < _focusTargets.Count; i++) {
            if (i == 0) {
                AddOverrideTargetAction(_focusTargets[i].target);
            }
            else {
                _focusTargets[i-1].target.nextAction = _focusTargets[i].target;
            }
        }

        CameraTargetAction finalTarget = new CameraTargetAction();
        finalTarget.actualTarget = focalTargetPosition;
        finalTarget.moveToDuration = 1.5f;
        finalTarget.holdDuration = 0f;
        _focusTargets[_focusTargets.Count - 1].target.nextAction = finalTarget;
        // Cleared here, so targets queued while this sequence plays are kept for the next
        // activation.
        _focusTargets.Clear();

        while (!finalTarget.removeTarget) {
            yield return null;
        }

        yield return StartCoroutine(Singleton<TimeScaleManager>.Instance.LerpTimeScaleModifier("focusTargetSequence", 0, 1, .5f));

        Singleton<TimeScaleManager>.Instance.RemoveTimeModifier("focusTargetSequence");
        _focusTargetSequenceActive = false;
    }

    /// <summary>
    /// Casts a segment from the focal object to `actualTarget` against every linked boundary edge
    /// and keeps the intersection nearest the focal object. When no edge is crossed the result is
    /// the focal object's position, not `actualTarget`. Intersections come back with y = 0, and a
    /// focal object must exist.
    /// </summary>
    Vector3 ClampTargetToBoundaries(Vector3 actualTarget) {
        Vector3 bestLocation = actualTarget;
        bool foundLocation = false;
        for (int i = 0; i < boundaryPoints.Count; i++) {
            CameraBoundaryPoint currentPoint = boundaryPoints[i];
            if (currentPoint.nextPoint != null) {
                Vector3 firstPoint = currentPoint.point;
                Vector3 secondPoint = currentPoint.nextPoint.point;
                
                Vector3 tempLocation = GetIntersectionPoint(firstPoint, secondPoint, actualTarget);
                
                if ((_focalTarget.transform.position - tempLocation).sqrMagnitude <
                    (_focalTarget.transform.position - bestLocation).sqrMagnitude) {
                    foundLocation = true;
                    bestLocation = tempLocation;
                }
            }
        }
        if (!foundLocation) {
            return _focalTarget.transform.position;
        }
        else {
            return bestLocation;
        }
    }

    /// <summary>
    /// Segment-segment intersection in the XZ plane, with r from the focal object to the target and
    /// s along the edge; `u` is the fraction along r and `t` along s. Example: focal (0,0), target
    /// (10,0) and edge (5,-5)→(5,5) give cross 100, u = 0.5 and t = 0.5, so the result is (5,0,0).
    /// Parallel or non-touching segments return `actualTarget`.
    /// </summary>
    private Vector3 GetIntersectionPoint(Vector3 segmentStartPoint, Vector3 segmentEndPoint, Vector3 actualTarget) {
        Vector2 r0 = new Vector2(_focalTarget.transform.position.x, _focalTarget.transform.position.z);
        Vector2 r = new Vector2(actualTarget.x, actualTarget.z) - r0;
        Vector2 s0 = new Vector2(segmentStartPoint.x, segmentStartPoint.z);
        Vector2 s = new Vector2(segmentEndPoint.x, segmentEndPoint.z) - s0;

        float cross = Cross2D(r, s);
        if (cross != 0f) {
            float u = Cross2D(s0 - r0, s) / cross;
            float t = Cross2D(s0 - r0, r) / cross;

            if (u < 0f || u > 1f || t < 0f || t > 1f) {
                //NOTE: vectors do not intersect
                return actualTarget;
            }
            Vector2 intersection = r0 + (r * u);
            return new Vector3(intersection.x, 0, intersection.y);
        }
        else {
            return actualTarget;
        }
    }

    /// <summary>
    /// Z component of the 3D cross product; zero when the vectors are parallel.
    /// </summary>
    float Cross2D(Vector2 v, Vector2 w) {
        return (v.x * w.y - v.y * w.x);
    }

    /// <summary>
    /// The first field holds half of `camera.fieldOfView` in radians, and the second is the
    /// matching half-angle on the other axis, atan(tan(half) × aspect). With 60° and 16:9 these are
    /// 30° and about 45.7°.
    /// </summary>
    struct RadianFoV {
        public float _horizFoV;
        public float _vertFoV;

        public RadianFoV(float fov, float aspect) {
            _horizFoV = fov * Mathf.Deg2Rad * 0.5f;
            _vertFoV = Mathf.Atan(Mathf.Tan(_horizFoV) * aspect);
        }
    }

    /// <summary>
    /// Returns the height at which each extent just fits its half-angle, extent ÷ tan(angle), and
    /// takes the larger so both fit. With the 60°, 16:9 example, extents 20 and 15 need 19.5 and
    /// 26.0, so 26.0 is returned.
    /// </summary>
    float CalculateCameraZoomFromBounds(float xExtent, float yExtent) {
        RadianFoV radFoV = new RadianFoV(camera.fieldOfView, camera.aspect);
        
        // Calculate vertical and horizontal camera heights to encapsulate xExtent and yExtent.
        float vertHeight = xExtent / Mathf.Tan(radFoV._vertFoV);
        float horizHeight = yExtent / Mathf.Tan(radFoV._horizFoV);

        return Mathf.Max(vertHeight, horizHeight);
    }

    /// <summary>
    /// Reads pan input from the stick, or from four keys when the last device was keyboard and
    /// mouse, turns it into a world-space offset sized as a fraction of the view, trims each axis
    /// so the moved view stays inside ClampCamera's bounds, eases the stored pan offset toward it
    /// once per physics step, and subtracts it from the position.
    /// </summary>
    void PanCamera() {
        if (_enableCameraPan) {
            Vector2 input = Vector2.zero;
            if (_playerInput.lastDeviceUsed != InputDeviceType.KeyboardAndMouse) {
                input = _playerInput.CheckInput(InputActions.PanGameCamera).velocity;
            } else {
                float up = _playerInput.CheckInput(InputActions.PanGameCameraUp).value;
                float down = -_playerInput.CheckInput(InputActions.PanGameCameraDown).value;
                float left = -_playerInput.CheckInput(InputActions.PanGameCameraLeft).value;
                float right = _playerInput.CheckInput(InputActions.PanGameCameraRight).value;

                input = new Vector2(left + right, down + up);
            }

            // Same as player movement (for now (no north/east biasing)).
            Vector3 tilt = CorrectVec3ForRotation(new Vector3(-input.x, 0f, -input.y), true);

            float viewOffset = _rotationEnabled ? _viewBounds.localSize.y : _viewBounds.localSize.z;
            Vector3 newTilt = (tilt.magnitude > Mathf.Epsilon) ? tilt *
                                (viewOffset * _tiltDistancePercentage) : Vector3.zero;
            // Abort movement if it leads to camera position outside of bounds.
            if (newTilt.sqrMagnitude > 0f) {
                Vector3 proposedPos = transform.position - newTilt;
                Vector3 clampedProposedPos = ClampCamera(proposedPos);
                // Shrinks the pan on this axis by the amount clamping took back; a 10-unit move
                // pulled back by 4 becomes 6 with the original sign, and a pullback of 10 or more
                // cancels that axis.
                if (proposedPos.x != clampedProposedPos.x) {
                    float baseDeltaX = Mathf.Abs(proposedPos.x - transform.position.x);   
                    float overshoot = Mathf.Abs(proposedPos.x - clampedProposedPos.x);
                    if (baseDeltaX > overshoot) {
                        newTilt.x = Mathf.Abs(baseDeltaX - overshoot) * Mathf.Sign(newTilt.x);
                    }
                    else {
                        newTilt.x = 0;
                    }
                }
                if (proposedPos.z != clampedProposedPos.z) {
                    float baseDeltaZ = Mathf.Abs(proposedPos.z - transform.position.z);   
                    float overshoot = Mathf.Abs(proposedPos.z - clampedProposedPos.z);
                    if (baseDeltaZ > overshoot) {
                        newTilt.z = Mathf.Abs(baseDeltaZ - overshoot) * Mathf.Sign(newTilt.z);
                    }
                    else {
                        newTilt.z = 0;
                    }
                }
            }

            // Lerp camera pan offset towards new tilt state.
            float magnitudeChange = (_cameraPanOffset - newTilt).magnitude;
            // Uses the return rate when no pan is requested, and snaps straight to the new value
            // once the difference is negligible.
            float lerp = (newTilt == Vector3.zero) ? _returnPanLerpScalar : _panLerpScalar;
            for (int i = 0; i < _physicsFramesThisUpdate; i++) {
                _cameraPanOffset = (magnitudeChange > Mathf.Epsilon) ? 
                                    Vector3.Lerp(_cameraPanOffset, newTilt, Time.fixedDeltaTime * lerp) : 
                                    newTilt;
            }
            transform.position -= _cameraPanOffset;
        }
    }

    /// <summary>
    /// Uses the vertical axis of the pan stick to grow or shrink an accumulated amount, and adds it
    /// to the height after focus has positioned the camera for this frame.
    /// </summary>
    void ManualZoom() {
        if (_enableManualZoom) {
            float velocity = _playerInput.CheckInput(InputActions.PanGameCamera).velocity.y;
            _manualZoomAmount += (_manualZoomRate * Time.deltaTime * -velocity);
            transform.position += new Vector3(0, _manualZoomAmount, 0);
        }
    }

    /// <summary>
    /// Once the current interval has elapsed, sums the strength of every live shake event, re-rolls
    /// a random horizontal offset of that size, and takes the next interval from the shortest event
    /// period. Expired or finished events are recycled and their slots freed.
    /// </summary>
    void CameraShakeUpdate(float deltaTime) {
        if (disableCameraShake) {
            return;
        }

        _elapsedShakeTime += deltaTime;
        if (_elapsedShakeTime >= _currentShakeInterval) {
            float? minPeriod = null;
            float magnitude = 0;

            _cameraShakeOffset = Vector3.zero;
            
            for (int i = 0; i < _activeShakeEventsNonAlloc.Length; i++) {
                if (_activeShakeEventsNonAlloc[i] != null) {
                    CameraShakeEvent e = _activeShakeEventsNonAlloc[i];
                    if (!e.isExpired && e.shakeTimer <= e.shakeDuration) {
                        // Goes from 1 at the start of an event to 0 at its end; duration 2 with
                        // timer 0.5 gives 0.75. A zero duration counts as full strength.
                        float pct = (e.shakeDuration > 0) ? 1 - Mathf.Clamp01(e.shakeTimer / e.shakeDuration) : 1;
                        float curveShake = e.shakeDecayCurve.Evaluate(pct) * e.startingShakeIntensity;
                        if (e.epicenter.HasValue && e.maxDistance > 0) {
                            float distance = (e.epicenter.Value - _focalTarget.transform.position).magnitude;
                            // An event at its epicentre samples the falloff curve at 1, and one at
                            // or beyond `maxDistance` samples it at 0.
                            float falloff = e.shakeFalloffWithDistance.Evaluate(1 - Mathf.Clamp01(distance / e.maxDistance));
                            curveShake *= falloff;
                        }
                        
                        magnitude += curveShake;

                        // A curve value of 1 gives `minShakePeriod` and 0 gives `maxShakePeriod`;
                        // with 0.02 and 0.1 and a value of 0.5 the period is 0.06.
                        float eventPeriod = e.maxShakePeriod - e.shakeDecayCurve.Evaluate(pct) * (e.maxShakePeriod - e.minShakePeriod);
                        if (!minPeriod.HasValue || (minPeriod.HasValue && eventPeriod < minPeriod.Value)) {
                            minPeriod = eventPeriod;
                        }

                        if (!e.recurring) {
                            // Recurring events never advance their timer, so they shake until they
                            // expire.
                            e.shakeTimer += _elapsedShakeTime;
                        }
                    } else {
                        ReusableObjectBase<CameraShakeEvent>.Recycle(e);
                        _activeShakeEventsNonAlloc[i] = null;
                    }
                }
            }
            // Carries leftover time into the next interval but never more than one interval's
            // worth.
            _elapsedShakeTime -= _currentShakeInterval;
            if (_elapsedShakeTime > _currentShakeInterval) {
                _elapsedShakeTime = _currentShakeInterval;
            }
            _currentShakeInterval = (minPeriod.HasValue) ? minPeriod.Value : 0;

            Vector2 randomScalar = UnityEngine.Random.insideUnitCircle;
            // Scale magnitude by global shake scalar.
            magnitude *= globalShakeScalar;

            // A cap of 0 or less disables clamping of the combined magnitude.
            if (maxShakeIntensity > 0f) {
                if (magnitude > maxShakeIntensity) {
                    magnitude = maxShakeIntensity;
                }
            }
            
            _cameraShakeOffset = new Vector3(randomScalar.x, 0, randomScalar.y) * magnitude;
        }
    }

    /// <summary>
    /// Runs the shake update, replaces a NaN offset with zero so the camera position is never
    /// corrupted, and adds the offset; Update subtracts it again at the start of the next frame.
    /// </summary>
    void CameraShake() {
        CameraShakeUpdate(Time.deltaTime);
        bool checkNan = false;

        if (float.IsNaN(_cameraShakeOffset.x)) {
            checkNan = true;
        } else if (float.IsNaN(_cameraShakeOffset.y)) {
            checkNan = true;
        } else if (float.IsNaN(_cameraShakeOffset.z)) {
            checkNan = true;
        }

        if (checkNan) {
            _cameraShakeOffset = Vector3.zero;
        }

        transform.position += _cameraShakeOffset;
    }

    /// <summary>
    /// Stores the event in a free slot and, for non-recurring events while rumble is enabled and
    /// the intensity cap is positive, sends a matching rumble to player one. Rumble strength is the
    /// event's share of the cap times 0.65, so 0.5 against a cap of 1 gives 0.325. Without a main
    /// focuser the event is recycled at once.
    /// </summary>
    public static void AddCameraShakeEvent(CameraShakeEvent newShakeEvent) {
        // Make sure the DynamicCameraFocuser has init'd first before queueing a new camera shake event.
        if (_mainFocuser) {
            // Add the new non-recurring camera shake event to the nonalloc array.
            for (int i = 0; i < _mainFocuser._activeShakeEventsNonAlloc.Length; i++) {
                if (_mainFocuser._activeShakeEventsNonAlloc[i] == null || 
                    _mainFocuser._activeShakeEventsNonAlloc[i].isExpired) {
                    // Overwrite the first logically dead shake events.
                    _mainFocuser._activeShakeEventsNonAlloc[i] = newShakeEvent;
                    break;
                }
            }

            if (vibrateOnCamerashake && !newShakeEvent.recurring && _mainFocuser.maxShakeIntensity > 0) {
                ControllerRumbleEvent e = ControllerRumbleEvent.NewObject();
                e.rumbleDecayCurve = newShakeEvent.shakeDecayCurve;
                e.rumbleDuration = newShakeEvent.shakeDuration;
                e.rumbleFalloffWithDistance = newShakeEvent.shakeFalloffWithDistance;
                e.maxDistance = newShakeEvent.maxDistance;
                e.epicenter = newShakeEvent.epicenter;
                e.startingLargeMotorIntensity = Mathf.Clamp01(newShakeEvent.startingShakeIntensity / _mainFocuser.maxShakeIntensity) * .65f;

                // Legacy add.
                e.switchFrequencyLow = 90f;
                e.switchFrequencyHigh = 130f;
                e.switchAmplitudeHigh = e.startingLargeMotorIntensity;
                e.switchAmplitudeLow = e.startingLargeMotorIntensity;

                Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerNumber.ONE].AddControllerRumbleEvent(e);
            }
        } else {
            // Assumes that a DynamicCameraFocuser script has not init'd yet and we will never need
            // that particular camera shake event.
            ReusableObjectBase<CameraShakeEvent>.Recycle(newShakeEvent);
        }
    }

    /// <summary>
    /// Filled lazily by the `camera` property and eagerly in Awake.
    /// </summary>
    Camera _cameraCache;
}
