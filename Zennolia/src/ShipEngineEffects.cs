/*
 * Drives a ship's engine particle, light, audio and sound-event effects from engine states such as
 * Thrust and Boost. InitializeEngineEffects indexes the configured states and must run before
 * AttachEngineEffects, which takes the effect-port sockets from the ship body and registers each
 * port with the states it serves. SetEngineStateActive switches states, with coroutines that delay
 * shutdown and emit periodic sound events. Each managed late update resizes the visible sound
 * indicator, lets every state pick its active ports, then lets every port update.
 * DetachEngineEffects clears the lookup, so attaching again needs InitializeEngineEffects first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ShipEngineEffects : MonoBehaviour, MonoBehaviourUpdateManager.ILateUpdateReceiver
{
    /// <summary>
    /// Per-state configuration plus runtime flags; the NonSerialized fields are set only by the
    /// owning component at runtime.
    /// </summary>
    [System.Serializable]
    public class EngineEffectState
    {
        public string                             stateName;
        public EngineStates                       state;
        public ParticleInterpolationAxes[]        interpolationAxes;

        public bool                               useSinglePort;
        public bool                               createSoundEvents;
        /// <summary>
        /// Seconds between sound events while the state is active.
        /// </summary>
        public float                              soundEventPeriod        = 0.5f;
        /// <summary>
        /// Seconds a deactivation request waits before the state actually turns off; reactivating
        /// within this time cancels it.
        /// </summary>
        public float                              minDuration;
        public float                              soundEventMinRadius;
        public float                              soundEventMaxRadius;
        public AnimationCurve                     soundRadiusCurve;
        public bool                               visibleSoundEvents;

        /// <summary>
        /// Filled by AttachEngineEffects with ports flagged exclusivePort that list this state, and
        /// emptied by DetachEngineEffects.
        /// </summary>
        [HideInInspector]
        public List<EngineEffectPort>             exclusivePorts          = new List<EngineEffectPort>();

        /// <summary>
        /// Stays true through a pending deactivation until DelayDeactivateState finishes, so the
        /// sound-event coroutine keeps running in that window.
        /// </summary>
        [System.NonSerialized]
        public bool                               stateActive;
        [System.NonSerialized]
        public bool                               pendingDeactivate;
        /// <summary>
        /// Assigned by InitializeEngineEffects; stateForward and SetTValues read engineModule
        /// through it, so they need that call first.
        /// </summary>
        [System.NonSerialized]
        public ShipEngineEffects                  parent;

        /// <summary>
        /// Rebuilt by StateUpdate each late update, so it reflects the port choice from the last
        /// frame.
        /// </summary>
        public HashSet<EngineEffectPort>          activePorts             = new HashSet<EngineEffectPort>();

        public Vector3 stateForward {
            get { return GetStateForward(state); }
        }

        private Vector3 GetStateForward(EngineStates state)
        {
            return parent.engineModule.GetStateForward(state);
        }

        /// <summary>
        /// Pushes the engine module's current t value for each configured interpolation axis into
        /// the given port.
        /// </summary>
        public void SetTValues(EngineEffectPort port)
        {
            for (int i = 0; i < interpolationAxes.Length; i++)
                port.SetParticleEffectTValue(interpolationAxes[i], parent.engineModule.GetInterpolationTValue(interpolationAxes[i]));
        }

        /// <summary>
        /// Recomputes activePorts from exclusivePorts. In single-port mode it keeps only the port
        /// whose forward axis is closest in angle to the state's forward direction; otherwise it
        /// keeps every live exclusive port.
        /// </summary>
        public void StateUpdate()
        {
            // Vector3.Angle returns 0 to 180 degrees, so a start of 360 lets the first live port
            // always win; on equal angles the earlier port is kept.
            float shortestAngle = 360;
            EngineEffectPort info = null;
            if (activePorts.Count > 0)
                activePorts.Clear();

            for (int i = 0; i < exclusivePorts.Count; i++)
            {
                // Unity's bool conversion is false for destroyed ports, so they are skipped
                // without being removed from the list.
                if (!exclusivePorts[i])
                    continue;
                if (useSinglePort)
                {
                    float localAngle = Vector3.Angle(exclusivePorts[i].transform.forward, stateForward);
                    if (localAngle < shortestAngle)
                    {
                        info = exclusivePorts[i];
                        shortestAngle = localAngle;
                    }
                }
                else
                {
                    activePorts.Add(exclusivePorts[i]);
                }
            }

            // info stays null when single-port mode is off or no live port exists, leaving
            // activePorts empty or filled by the loop.
            if (info != null)
                activePorts.Add(info);
        }
    }

    public IShipEngineModule                                engineModule;

    public EngineEffectState[]                              effectStates;
    public AnimationCurve                                   defaultSoundRadiusCurve;

    /// <summary>
    /// Keyed by the integer value of EngineStates; only the first state entry per value is stored.
    /// </summary>
    private Dictionary<int, EngineEffectState>              _effectStateLookup  = new Dictionary<int, EngineEffectState>();
    private List<EngineEffectPort>                          _effectPorts        = new List<EngineEffectPort>();

    private bool                                            _systemActive;
    /// <summary>
    /// Random offset on the noise's second axis so different ships flicker out of phase.
    /// </summary>
    private float                                           _randomPerlinSeed;

    private Transform                                       _visibleEngineSound;
    /// <summary>
    /// Found by AttachEngineEffects together with _visibleEngineSound; both stay null when no
    /// visible-sound socket has a renderer.
    /// </summary>
    private Renderer                                        _visibileEngineRenderer;
    /// <summary>
    /// Smoothed radius carried between frames; it eases toward the current target rather than
    /// jumping.
    /// </summary>
    private float                                           _visibleEngineSoundRadius;

    /// <summary>
    /// Tuning for the visible sound indicator: noise speed, flicker range, easing rate and the
    /// radius-to-scale factor.
    /// </summary>
    private const float                                     _kVisibleSoundRadiusFlickerTimescale    = 30.0f;
    private const float                                     _kMinVisibleSoundRadiusFlickerIntensity = 0.3f;
    private const float                                     _kMaxVisibleSoundRadiusFlickerIntensity = 1.0f;
    private const float                                     _kVisibleSoundRadiusChangeSpeed         = 8.0f;
    private const float                                     _kVisibleSoundRadiusSizeConstant        = 2.375f;

    /// <summary>
    /// Lets the update manager reach this component through the receiver interface.
    /// </summary>
    public MonoBehaviour receiver
    {
        get { return this; }
    }

    public void Awake()
    {

    }

    public void OnDestroy()
    {

    }

    public void OnEnable()
    {
        // Late updates arrive only while the component is enabled.
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    public void LateUpdateManaged()
    {
        // DisableEngineEffects clears this flag, so no states or ports are updated until
        // EnableEngineEffects runs.
        if (!_systemActive)
            return;

        UpdateVisibleSoundRadius();

        // Update all of our state information.
        for (int i = 0; i < effectStates.Length; i++)
            effectStates[i].StateUpdate();

        // Apply it to each port.
        for (int i = 0; i < _effectPorts.Count; i++)
            _effectPorts[i].PortUpdate();
    }

    public void InitializeEngineEffects()
    {
        // Setup state reference lookup
        for (int i = 0; i < effectStates.Length; i++)
        {
            // A second entry for the same state is skipped, keeps a null parent and never receives
            // ports.
            if (_effectStateLookup.ContainsKey((int)(effectStates[i].state)))
                continue;
            _effectStateLookup.Add((int)effectStates[i].state, effectStates[i]);
            // Store a reference to this component on the engine state.
            effectStates[i].parent = this;
        }

        // Range 0 to 10 picks a start point on the noise's second axis.
        _randomPerlinSeed = Random.Range(0.0f, 10.0f);
    }

    /// <summary>
    /// Overrides the maximum sound radius of the Thrust and Boost states from the entity's stats;
    /// other states keep their serialized values.
    /// </summary>
    public void ApplyStatTable(Entity entity)
    {
        for (int i = 0; i < effectStates.Length; i++)
        {
            if (effectStates[i].state == EngineStates.Thrust)
                effectStates[i].soundEventMaxRadius = entity.statTable.GetFloat(EntityStatKeys.EngineSoundRadius);
            else if (effectStates[i].state == EngineStates.Boost)
                effectStates[i].soundEventMaxRadius = entity.statTable.GetFloat(EntityStatKeys.BoostSoundRadius);
        }
    }

    /// <summary>
    /// Enables the system first, then registers ports. engineModule must be a Module so its entity
    /// and body sockets can be reached.
    /// </summary>
    public void AttachEngineEffects()
    {
        EnableEngineEffects();
        // Initialize all of our engine ports. They should already be a child of the ship.         
        List<Socket> enginesPorts = (engineModule as Module).entity.body.GetSockets(Socket.InputType.EngineEffectPort);
        for (int i = 0; i < enginesPorts.Count; i++)
        {
            EngineEffectPort port = enginesPorts[i].GetComponent<EngineEffectPort>();
            // Turn off any effect lights first.
            if (port.effectLight)
                port.effectLight.enabled = false;

            // A port whose states match none in the lookup is never added to _effectPorts and is
            // left untouched apart from its light.
            bool statesMatched = false;
            for (int j = 0; j < port.statesUsedBy.Count; j++)
            {
                // This is not a valid state for our ship so unregister the port and move on.
                if (!_effectStateLookup.ContainsKey((int)port.statesUsedBy[j]))
                    continue;

                statesMatched = true;
                // A port listing several states is registered with each, and may sit in several
                // exclusivePorts lists.
                EngineEffectState state = _effectStateLookup[(int)port.statesUsedBy[j]];
                // This port is considered exclusive to this state.
                if (port.exclusivePort)
                    state.exclusivePorts.Add(port);

                // Now we should register the port to the state so it can update it.
                port.AddEngineStateToPort(state);
            }

            if (statesMatched)
            {
                _effectPorts.Add(port);
                port.DisableRenderers();
                // Newly registered ports start hidden and shut down until a state turns them on.
                port.ImmediateDeactivatePort(false);
            }
        }
          
        // Search our ports for a visible engine sound renderer.
        List<Socket> particlePorts = (engineModule as Module).entity.body.GetSockets(Socket.InputType.VisibleEngineSoundPort);
        for (int i = 0; i < particlePorts.Count; i++)
        {
            // The first socket with a renderer anywhere in its hierarchy wins; the field is
            // overwritten on each miss, so it ends null when none match.
            _visibileEngineRenderer = particlePorts[i].GetComponentInChildren<Renderer>();
            if (_visibileEngineRenderer != null)
            {
                _visibleEngineSound = particlePorts[i].transform;
                break;
            }            
        }
    }

    public void DetachEngineEffects()
    {
        // DisableEngineEffects returns early when the system is already disabled, so ports are
        // then not shut down again here.
        DisableEngineEffects(true);
        _effectPorts.Clear();
        if (_effectStateLookup.Count > 0)
            _effectStateLookup.Clear();
        for (int i = 0; i < effectStates.Length; i++)
        {
            effectStates[i].pendingDeactivate = false;
            // Clearing stateActive ends running GenerateSoundEvents loops, and clearing
            // pendingDeactivate makes DelayDeactivateState coroutines exit without further
            // changes.
            effectStates[i].stateActive = false;
            effectStates[i].exclusivePorts.Clear();

            if (effectStates[i].activePorts.Count > 0)
                effectStates[i].activePorts.Clear();
        }
    }

    public void EnableEngineEffects()
    {
        _systemActive = true;
    }

    /// <summary>
    /// immediate chooses a hard shutdown of every port instead of each port's normal deactivation.
    /// </summary>
    public void DisableEngineEffects(bool immediate = false)
    {
        if (!_systemActive)
            return;

        _systemActive = false;

        for (int i = 0; i < _effectPorts.Count; i++)
        {
            // Shut down all the ports immediately.
            if (immediate)
                _effectPorts[i].ImmediateDeactivatePort(false);
            else
                _effectPorts[i].DeactivatePort();
        }
    }

    /// <summary>
    /// Applies one factor to start size and start lifetime of every start, constant and delay
    /// particle system on all registered ports. MainModule is a handle onto the native system, so
    /// setting properties on the local copy still changes the particle system.
    /// </summary>
    public void SetEffectScale(float scale)
    {
        for (int i = 0; i < _effectPorts.Count; i++)
        {
            EngineEffectPort port = _effectPorts[i];
            for (int j = 0; j < _effectPorts[i].startParticles.Length; j++)
            {
                ParticleSystem.MainModule main = port.startParticles[j].main;
                main.startSizeMultiplier = scale;
                main.startLifetimeMultiplier = scale;
            }

            for (int j = 0; j < _effectPorts[i].constantParticles.Length; j++)
            {
                ParticleSystem.MainModule main = port.constantParticles[j].main;
                main.startSizeMultiplier = scale;
                main.startLifetimeMultiplier = scale;
            }

            for (int j = 0; j < _effectPorts[i].delayParticles.Length; j++)
            {
                ParticleSystem.MainModule main = port.delayParticles[j].main;
                main.startSizeMultiplier = scale;
                main.startLifetimeMultiplier = scale;
            }
        }
    }

    /// <summary>
    /// The exclusivePorts argument is stored as useSinglePort, so true makes StateUpdate keep one
    /// best-aligned port. Repeating an activation is a no-op unless a deactivation is pending,
    /// which the new request cancels.
    /// </summary>
    public void SetEngineStateActive(EngineStates state, bool active, bool exclusivePorts = true)
    {
        if (_effectStateLookup.ContainsKey((int)state))
        {
            EngineEffectState stateObject = _effectStateLookup[(int)state];
            // The inactive-to-active transition applies exclusivePorts, and so does a request
            // during a pending deactivation, which cancels it. Otherwise repeating is a no-op.
            if (active && (!stateObject.stateActive || stateObject.pendingDeactivate))
            {
                // A pending deactivation leaves the sound events running.
                bool soundEventsRunning = stateObject.stateActive;
                stateObject.stateActive = active;
                stateObject.pendingDeactivate = false;
                stateObject.useSinglePort = exclusivePorts;
                if (stateObject.activePorts.Count > 0)
                    stateObject.activePorts.Clear();

                if (state == EngineStates.Thrust || state == EngineStates.Boost)
                {
                    foreach (var port in stateObject.exclusivePorts)
                    {
                        // Trail effects apply only to ports serving both Thrust and Boost;
                        // ReverseThrust membership decides which throttle sign drives the port.
                        // Example: at throttle 0.6 a forward port triggers and a reverse port does
                        // not.
                        if (port != null && port.statesUsedBy.Contains(EngineStates.Thrust) && port.statesUsedBy.Contains(EngineStates.Boost))
                        {
                            if ((!port.statesUsedBy.Contains(EngineStates.ReverseThrust) && engineModule.thrustThrottle > 0.0f) ||
                                (port.statesUsedBy.Contains(EngineStates.ReverseThrust) && engineModule.thrustThrottle < 0.0f))
                            {
                                DroidAbilityType type = state == EngineStates.Thrust ? DroidAbilityType.ThrustTrail : DroidAbilityType.BoostTrail;
                                DroidEffectsHandler.TriggerEffect((engineModule as Module).entity, type, port.transform, true);
                            }
                        }
                    }
                }

                if (stateObject.createSoundEvents && !soundEventsRunning)
                    StartCoroutine(GenerateSoundEvents(stateObject));
            }
            else if (!active && stateObject.stateActive)
            {
                // The state stays active here; DelayDeactivateState turns it off after minDuration
                // unless the state is reactivated first.
                stateObject.pendingDeactivate = true;

                if (state == EngineStates.Thrust || state == EngineStates.Boost)
                {
                    foreach (var port in stateObject.exclusivePorts)
                    {
                        if (port != null && port.statesUsedBy.Contains(EngineStates.Thrust) && port.statesUsedBy.Contains(EngineStates.Boost))
                        {
                            // Hides the trail when the throttle is on the port's non-driving side,
                            // zero included. The hide call takes only the entity and effect type,
                            // not the port.
                            if ((!port.statesUsedBy.Contains(EngineStates.ReverseThrust) && engineModule.thrustThrottle <= 0.0f) ||
                                (port.statesUsedBy.Contains(EngineStates.ReverseThrust) && engineModule.thrustThrottle >= 0.0f))
                            {
                                DroidAbilityType type = state == EngineStates.Thrust ? DroidAbilityType.ThrustTrail : DroidAbilityType.BoostTrail;
                                DroidEffectsHandler.HideEffect((engineModule as Module).entity, type);
                            }
                        }
                    }
                }

                StartCoroutine(DelayDeactivateState(stateObject));
            }
        }
    }

    /// <summary>
    /// Reaches only the ports chosen by the last StateUpdate, so ports picked in a later frame keep
    /// their previous pitch.
    /// </summary>
    public void SetEngineStateAudioPitch(EngineStates state, float pitch)
    {
        if (_effectStateLookup.ContainsKey((int)state))
        {
            EngineEffectState stateObject = _effectStateLookup[(int)state];
            foreach (var port in stateObject.activePorts)
                port.SetAudioPitch(pitch);
        }
    }

    /// <summary>
    /// Sizes the visible sound indicator from the largest current sound radius among active states
    /// marked visibleSoundEvents, adds a noise flicker, and shows the renderer only above radius 1.
    /// </summary>
    public void UpdateVisibleSoundRadius()
    {
        // Find the largest sound event in all our states.
        float maxRadiusSizeFound = 0.0f;
        for (int i = 0; i < effectStates.Length; i++)
        {
            if (effectStates[i].stateActive &&
                effectStates[i].visibleSoundEvents)
            {
                // A state's curve is used only if it has at least one key; otherwise
                // defaultSoundRadiusCurve applies.
                maxRadiusSizeFound = Mathf.Max(
                                        maxRadiusSizeFound,
                                        CalculateEngineSoundEventRadius(
                                            effectStates[i].state,
                                            effectStates[i].soundEventMinRadius,
                                            effectStates[i].soundEventMaxRadius,
                                            effectStates[i].soundRadiusCurve != null && effectStates[i].soundRadiusCurve.length > 0 ? effectStates[i].soundRadiusCurve : defaultSoundRadiusCurve));
            }
        }

        float flickerValue = Mathf.PerlinNoise(Time.time * _kVisibleSoundRadiusFlickerTimescale, _randomPerlinSeed);
        // Mathf.Lerp clamps its t, so flickerEffect stays between 0.3 and 1.0.
        float flickerEffect = Mathf.Lerp(_kMinVisibleSoundRadiusFlickerIntensity, _kMaxVisibleSoundRadiusFlickerIntensity, flickerValue);

        if (_visibleEngineSound != null)
        {
            // Adjust our visible sound event radius.
            float newVisibleSoundRadius = Mathf.Lerp(_visibleEngineSoundRadius, maxRadiusSizeFound, Time.deltaTime * _kVisibleSoundRadiusChangeSpeed);
            _visibleEngineSoundRadius = newVisibleSoundRadius;

            bool visible = newVisibleSoundRadius <= 1.0f ? false : true;
            _visibileEngineRenderer.enabled = visible;

            if (visible)
            {
                Vector3 originalScale       = _visibleEngineSound.localScale;
                Vector3 lossyScale          = _visibleEngineSound.lossyScale;
                // Dividing local by lossy scale cancels the parents' scale, so the world size is
                // roughly radius × 2.375 plus up to 3 of flicker. Example: radius 10 and flicker
                // 0.5 give 23.75 + 1.5 = 25.25.
                _visibleEngineSound.localScale = new Vector3(originalScale.x / lossyScale.x, 
                                                             originalScale.y / lossyScale.y, 
                                                             originalScale.z / lossyScale.z) * (newVisibleSoundRadius * _kVisibleSoundRadiusSizeConstant + (flickerEffect * 3.0f));
            }
        }
    }

    /// <summary>
    /// Counts minDuration down frame by frame. With minDuration at or below zero the loop is
    /// skipped, and the state turns off during the StartCoroutine call itself.
    /// </summary>
    IEnumerator DelayDeactivateState(EngineEffectState state)
    {
        float startTime = state.minDuration;
        while (startTime > 0.0f)
        {
            // A reactivation clears pendingDeactivate, so the coroutine exits and leaves the state
            // active.
            if (!state.pendingDeactivate)
                yield break;

            yield return null;
            startTime -= Time.deltaTime;
        }

        state.pendingDeactivate = false;
        state.stateActive = false;
    }

    /// <summary>
    /// Walks depth-first, so every descendant's active flag is set before its parent's; enumerating
    /// a Transform yields its direct children.
    /// </summary>
    void RecursiveTransformSetActive(Transform parent, bool active)
    {
        foreach (var child in parent)
            RecursiveTransformSetActive(child as Transform, active);

        parent.gameObject.SetActive(active);
    }

    IEnumerator GenerateSoundEvents(EngineEffectState engineState)
    {
        // Starts at zero, so the first frame goes negative and emits an event right away. The
        // countdown is then reset to the full period, so the surplus time is dropped: at 60 fps
        // and a 0.5 s period, events come about every 31 frames.
        float soundEventCountdown = 0.0f;
        while (engineState.stateActive)
        {
            soundEventCountdown -= Time.deltaTime;
            if (soundEventCountdown < 0.0f)
            {
                soundEventCountdown = engineState.soundEventPeriod;
                SoundEventManagerScript.CreateSoundEvent(
                    (engineModule as Module).entity.gameObject, 
                    CalculateEngineSoundEventRadius(engineState.state,
                                                    engineState.soundEventMinRadius,
                                                    engineState.soundEventMaxRadius,
                                                    engineState.soundRadiusCurve != null && engineState.soundRadiusCurve.length > 0 ? engineState.soundRadiusCurve : defaultSoundRadiusCurve), false);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Maps the engine state's average through the curve between min and max radius. Example: min
    /// 10, max 50 and a curve value of 0.5 give 10 + 40 × 0.5 = 30.
    /// </summary>
    float CalculateEngineSoundEventRadius(EngineStates engineState, float minRadius, float maxRadius, AnimationCurve soundRadiusCurve)
    {
        float engineStateAverage = engineModule.GetEngineStateAverage(engineState);
        float diffSize = maxRadius - minRadius;
        return minRadius + (diffSize * soundRadiusCurve.Evaluate(engineStateAverage));
    }

    /// <summary>
    /// Delegates to each registered port; ports not matched during attach are not reached.
    /// </summary>
    void DisableInactiveRenderers()
    {
        // Turn off inactive and disabled particle renderers.
        for (int i = 0; i < _effectPorts.Count; i++)
            _effectPorts[i].DisableInactiveRenderers();
    }
}
