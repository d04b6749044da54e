/*
 * Keeps a stored copy of Mecanim trigger, bool, float and int parameters so their values outlast
 * periods when the Animator is inactive, and pushes them to the Animator through hashed IDs when
 * it can. Awake builds the parameter, state-name and texture-set lookups from the inspector
 * arrays. Start and OnEnable then replay the stored values while the setters are muted by
 * _reapplyingParamaters. Named sequencer states map game-side names to Animator state names for
 * time, speed and activity queries. Texture sets swap a material slot on matching renderers for
 * each texture state and route shader property changes to per-property animator components, while
 * string animation events reach only receivers registered for that key.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Body animation sequencer.
/// 
/// Manages Mecanim parameters and sequencing logic.
///     Maintains a reflection of parameter state (intended state regardless of whether animator is being processed or not)
///     Propagates animation completion callbacks
/// Sequences ("states") are associated with a particular Animator state name for easy bidirectional mapping between animation code and Mecanim state machines
/// Texture sets change material references on the associated mesh renderers based on the current texture set state
/// </summary>
public class BodyAnimationSequencer : MonoBehaviour, IAnimationEventReceiver
{
//	Inspector Properties
    public string[] triggerParameters;
    public string[] boolParameters;
    public string[] floatParameters;
    public string[] intParameters;

    public SequencerState[] states;
    public BodyTextureSet[] textureSets;
    public bool debugOutput = false;

//	Internal States
    /// <summary> Parameter control state. Used to ignore parameter updates while parameters are being reapplied. </summary>
    protected bool _reapplyingParamaters = false;

    protected BodyModule _bodyModule;
    protected Animator _animator;
    protected AnimationEventHandler _eventHandler;

    /// <summary>
    /// Last value requested for each parameter, keyed by name. These are the values Start and
    /// OnEnable replay, and a setter ignores any name that is absent here.
    /// </summary>
    protected Dictionary<string, bool> _triggerParamters = new Dictionary<string, bool>();
    protected Dictionary<string, bool> _boolParameters = new Dictionary<string, bool>();
    protected Dictionary<string, float> _floatParameters = new Dictionary<string, float>();
    protected Dictionary<string, int> _intParameters = new Dictionary<string, int>();
    /// <summary>
    /// Maps names to Animator.StringToHash IDs for all four parameter kinds together in one
    /// dictionary.
    /// </summary>
    protected Dictionary<string, int> _paramHashIDMap = new Dictionary<string, int>();

    /// <summary>
    /// Maps each game-side state name to its SequencerState, filled from states in Awake.
    /// </summary>
    protected Dictionary<string, SequencerState> _stateNameMap = new Dictionary<string, SequencerState>();

    protected Dictionary<string, BodyTextureSet> _textureSetNameMap = new Dictionary<string, BodyTextureSet>();
    /// <summary>
    /// Set names in inspector order. The all-sets property setters walk this list.
    /// </summary>
    protected List<string> _textureSetNames = new List<string>();

    /// <summary>
    /// For each receiver, the string event keys it asked for. Each key set comes from
    /// ReusableContainer.NewObject and goes back through Recycle when it empties or when this
    /// component is destroyed.
    /// </summary>
    protected Dictionary<IAnimationStringEventKeyReceiver, ReusableContainer<HashSet<string>, string>> _eventKeyReceivers = new Dictionary<IAnimationStringEventKeyReceiver, ReusableContainer<HashSet<string>, string>>();

    protected Material _instancedMaterial;
    protected Material _sharedMaterial;
    /// <summary>
    /// Set by OnApplicationQuit so OnDestroy can skip its cleanup during shutdown.
    /// </summary>
    protected bool _quit = false;

//	MonoBehaviour Interface
    virtual protected void Awake()
    {
        // Needs a Socket on the same GameObject, and its bodyModule is read once here.
        _bodyModule = GetComponent<Socket>().bodyModule;

        _eventHandler = GetComponent<AnimationEventHandler>();
        if(_eventHandler)
        {
            // Registering this component lets string events from the handler reach
            // AnimationEventPassthrough(string) below, which fans them out by key.
            _eventHandler.eventReceivers.Add(this);
        }

        //	Hash for faster parameter setting
        foreach(var key in triggerParameters)
        {
            _triggerParamters.Add(key, false);
            // Dictionary.Add throws on a repeated key, so a name listed twice, even across
            // different parameter arrays, stops Awake here. Every parameter starts at false, 0 or
            // 0.0 until it is set.
            _paramHashIDMap.Add(key, Animator.StringToHash(key));
        }

        foreach(var key in boolParameters)
        {
            _boolParameters.Add(key, false);
            _paramHashIDMap.Add(key, Animator.StringToHash(key));
        }

        foreach(var key in floatParameters)
        {
            _floatParameters.Add(key, 0.0f);
            _paramHashIDMap.Add(key, Animator.StringToHash(key));
        }

        foreach(var key in intParameters)
        {
            _intParameters.Add(key, 0);
            _paramHashIDMap.Add(key, Animator.StringToHash(key));
        }

        // Generate state name => state mapping for easy state activation
        foreach(var state in states)
        {
            // A duplicate stateName throws here as well.
            _stateNameMap.Add(state.stateName, state);
        }

        // Generate state name => texture set mapping
        foreach(var set in textureSets)
        {
            _textureSetNameMap.Add(set.setName, set);
            _textureSetNames.Add(set.setName);
            // InitializeSet scans this GameObject's renderers, builds the set's texture states and
            // applies the default state's material, so sets are live before Start runs.
            set.InitializeSet(gameObject);
        }
    }

    virtual protected void Start()
    {
        // While this flag is set, SetBool, SetFloat and SetInt return at once. The setter calls in
        // these loops therefore do nothing, and the direct animator calls after them are what push
        // each stored value.
        _reapplyingParamaters = true;

        // The Animator is first fetched here. OnEnable has already run once with a null _animator,
        // so this block performs the first push of the stored values.
        _animator = GetComponent<Animator>();
        if(_animator)
        {
            // Triggers are not replayed; only bools, floats and ints are.
            foreach(var boolParameter in _boolParameters)
            {	
                SetBool(boolParameter.Key, boolParameter.Value);
                _animator.SetBool(_paramHashIDMap[boolParameter.Key], boolParameter.Value);
            }

            foreach(var floatParameter in _floatParameters)
            {
                SetFloat(floatParameter.Key, floatParameter.Value);
                _animator.SetFloat(_paramHashIDMap[floatParameter.Key], floatParameter.Value);
            }

            foreach(var intParameter in _intParameters)
            {
                SetInt(intParameter.Key, intParameter.Value);
                _animator.SetInteger(_paramHashIDMap[intParameter.Key], intParameter.Value);
            }
        }

        _reapplyingParamaters = false;
    }

    void OnApplicationQuit()
    {
        _quit = true;
    }

    virtual protected void OnDestroy() 
    {
        // OnApplicationQuit runs before objects are destroyed at shutdown, so while quitting the
        // key sets are not recycled and texture sets keep their current materials.
        if(_quit)
        {
            return;
        }

        foreach(var receiver in _eventKeyReceivers)
        {
            // Hands each receiver's key set back to the pool.
            receiver.Value.Recycle();
        }

        foreach(var set in textureSets)
        {
            // Restores default materials and releases the instanced materials and controllers each
            // set created.
            set.UninitializeSet();
        }
    }

    virtual public void OnEnable()
    {
        _reapplyingParamaters = true;

        // On the first enable _animator is still null, so this block runs only on later
        // re-enables. It pushes values that the setters stored while the object was inactive and
        // they had skipped the Animator.
        if(_animator)
        {
            // Reapply parameter status on activation
            foreach(var boolParameter in _boolParameters)
            {   
                SetBool(boolParameter.Key, boolParameter.Value);
                _animator.SetBool(_paramHashIDMap[boolParameter.Key], boolParameter.Value);
            }

            foreach(var floatParameter in _floatParameters)
            {
                SetFloat(floatParameter.Key, floatParameter.Value);
                _animator.SetFloat(_paramHashIDMap[floatParameter.Key], floatParameter.Value);
            }

            foreach(var intParameter in _intParameters)
            {
                SetInt(intParameter.Key, intParameter.Value);
                _animator.SetInteger(_paramHashIDMap[intParameter.Key], intParameter.Value);
            }
        }

        _reapplyingParamaters = false;
    }
//	Public Interface
    virtual public void SetTrigger(string parameterName, bool triggerActive = true)
    {
        // Muted while Start or OnEnable replays values.
        if(_reapplyingParamaters)
        {
            return;
        }

        // Names not listed in triggerParameters are dropped silently.
        if(_triggerParamters.ContainsKey(parameterName))
        {
            // When the Animator is missing or the object is inactive, only the stored value
            // changes.
            if(_animator && gameObject.activeInHierarchy)
            {
                // Passing false clears a pending trigger with ResetTrigger instead of firing it.
                if(triggerActive)
                {
                    _animator.SetTrigger(_paramHashIDMap[parameterName]);
                }
                else
                {
                    _animator.ResetTrigger(_paramHashIDMap[parameterName]);
                }
            }

            _triggerParamters[parameterName] = triggerActive;
        }
    }

    virtual public void SetBool(string parameterName, bool value)
    {
        if(_reapplyingParamaters)
        {
            return;
        }

        if(_boolParameters.ContainsKey(parameterName))
        {
            if(_animator && gameObject.activeInHierarchy)
            {
                _animator.SetBool(_paramHashIDMap[parameterName], value);
            }

            // The value is stored even when the Animator was skipped, so OnEnable can push it
            // later. SetFloat and SetInt follow the same pattern.
            _boolParameters[parameterName] = value;
        }
    }

    virtual public void SetFloat(string parameterName, float value)
    {
        if(_reapplyingParamaters)
        {
            return;
        }

        if(_floatParameters.ContainsKey(parameterName))
        {
            if(_animator && gameObject.activeInHierarchy)
            {
                _animator.SetFloat(_paramHashIDMap[parameterName], value);
            }

            _floatParameters[parameterName] = value;
        }
    }

    virtual public void SetInt(string parameterName, int value)
    {
        if(_reapplyingParamaters)
        {
            return;
        }

        if(_intParameters.ContainsKey(parameterName))
        {
            if(_animator && gameObject.activeInHierarchy)
            {
                _animator.SetInteger(_paramHashIDMap[parameterName], value);
            }

            _intParameters[parameterName] = value;
        }
    }

    /// <summary>
    /// Sets the time based on the currently playing animator state.
    /// </summary>
    /// <param name="normalizedTime">Normalized animator state time value.</param>
    virtual public void SetNormalizedTime(float normalizedTime, string state = null)
    {
        // Does nothing without an Animator, and acts on layer 0 only.
        if(_animator)
        {
            if(state != null)
            {
                // An unknown sequencer name leaves the Animator untouched.
                if(_stateNameMap.ContainsKey(state))
                {
                    // Play jumps to the mapped Animator state at the given time, switching to it
                    // if another state is playing.
                    _animator.Play(_stateNameMap[state].animatorStateName, 0, normalizedTime);
                }
                else
                {
                    return;
                }
            }
            else
            {
                // With no state name, the current state's full path hash replays that state from
                // the new time.
                _animator.Play(_animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, normalizedTime);
            }
        }
    }

    /// <summary>
    /// Sets the state time based on duration units.
    /// </summary>
    /// <param name="absoluteTime">Desired time in state, outside bounds will result in looping.</param>
    /// <param name="state">Compare against this state, do not set based on whether or not if this state is currently active.</param>
    virtual public void SetAbsoluteTime(float absoluteTime, string state = null)
    {
        if(_animator)
        {
            float stateDuration = 0.0f;

            if(state != null)
            {
                if(_stateNameMap.ContainsKey(state))
                {
                    // Uses the mapped state's clip length whether or not that state is playing.
                    stateDuration = _stateNameMap[state].stateAnimationClip.length;
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Otherwise uses the length of the state currently playing on layer 0.
                stateDuration = _animator.GetCurrentAnimatorStateInfo(0).length;
            }

            if(stateDuration == 0.0f)
            {
                // Avoid NaN result
                return;
            }
            
            // Wraps the time into one cycle, then normalizes it. For example, 5.5 s in a 2 s clip
            // gives 5.5 % 2 = 1.5, and 1.5 / 2 = 0.75. C# % keeps the dividend's sign, so -0.5 s
            // gives -0.25.
            float normalizedTime = (absoluteTime % stateDuration) / stateDuration;

            // Passing the same state on makes SetNormalizedTime jump to that state.
            SetNormalizedTime(normalizedTime, state);
        }
    }

    /// <summary>
    /// Returns layer 0 normalized time, whose whole part counts completed loops, so 2.25 is a
    /// quarter of the way into the third cycle. Returns 0 when there is no Animator, the name is
    /// unknown, or the named state is neither current nor the target of an active transition.
    /// </summary>
    public float GetAnimationTime(string state = null)
    {
        if(_animator)
        {
            if(state != null)
            {
                if(_stateNameMap.ContainsKey(state))
                {
                    if(_animator.GetCurrentAnimatorStateInfo(0).IsName(_stateNameMap[state].animatorStateName))
                    {
                        return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    }
                    else if(_animator.IsInTransition(0))
                    {
                        // During a transition the named state may be the one being entered, so its
                        // time is read from the next-state info.
                        if(_animator.GetNextAnimatorStateInfo(0).IsName(_stateNameMap[state].animatorStateName))
                        {
                            return _animator.GetNextAnimatorStateInfo(0).normalizedTime;
                        }
                    }
                }
            }
            else
            {
                return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            }
        }

        return 0.0f;
    }

    /// <summary>
    /// Normalized time of the state being entered, or 0 outside a transition.
    /// </summary>
    public float GetNextAnimationTime()
    {
        if(_animator && _animator.IsInTransition(0))
        {
            return _animator.GetNextAnimatorStateInfo(0).normalizedTime;
        }

        return 0.0f;
    }

    /// <summary>
    /// Progress of the transition itself from 0 to 1, not of either state, and 0 outside a
    /// transition.
    /// </summary>
    public float GetTransitionAnimationTime()
    {
        if(_animator && _animator.IsInTransition(0))
        {
            return _animator.GetAnimatorTransitionInfo(0).normalizedTime;
        }

        return 0.0f;
    }

    /// <summary>
    /// Ignored for unknown states and for states without variableSpeed. Otherwise it stores the
    /// speed and writes it to the Animator float named "StateSpeed_" followed by the Animator state
    /// name.
    /// </summary>
    public void SetStateSpeed(string state, float speed)
    {
        if(_animator)
        {
            if(_stateNameMap.ContainsKey(state) && _stateNameMap[state].variableSpeed)
            {
                _stateNameMap[state].speed = speed;
                _animator.SetFloat("StateSpeed_" + _stateNameMap[state].animatorStateName, speed);
            }
        }
    }

    /// <summary>
    /// Scales playback of the whole Animator rather than a single state as SetStateSpeed does.
    /// </summary>
    public void SetSpeed(float speed)
    {
        if(_animator)
        {
            _animator.speed = speed;
        }
    }

    /// <summary>
    /// Checks only layer 0's current state and ignores any transition target, unlike
    /// CheckStateActive.
    /// </summary>
    public bool IsAnimatorStateName(string name)
    {
        return _animator ? _animator.GetCurrentAnimatorStateInfo(0).IsName(name) : false;
    }

    /// <summary>
    /// Gives the real-time length of one cycle as clip length divided by stored speed, so a 2 s
    /// clip at speed 0.5 takes 4 s. Unknown states report 1. The speed stays 1 unless variableSpeed
    /// let SetStateSpeed change it.
    /// </summary>
    public float GetStatePlayLength(string state)
    {
        if(_stateNameMap.ContainsKey(state))
        {
            return _stateNameMap[state].stateAnimationClip.length / _stateNameMap[state].speed;
        }

        return 1.0f;
    }

    /// <summary>
    /// Unknown set names are ignored, and the set itself ignores unknown state names and
    /// re-selection of its current state.
    /// </summary>
    virtual public void SetTextureSetState(string setName, string stateName)
    {
        if(_textureSetNameMap.ContainsKey(setName))
        {
            _textureSetNameMap[setName].SetTextureState(stateName);
        }
    }

    // Generic Shader Property Interface
    /// <summary>
    /// Gets the original color of the named animated property in the active state of the first known texture set.
    /// </summary>
    /// <returns>The original color value, black if no texture set is known.</returns>
    /// <param name="propertyName">Property name.</param>
    public Color GetActiveTextureSetStateColorProperty(string propertyName)
    {
        // Awake put every name in _textureSetNames into the map, so the first set answers and
        // later sets are never consulted. propertyName is looked up among that set's current
        // texture state's reference names.
        for(int i = 0; i < _textureSetNames.Count; ++i)
        {
            if(_textureSetNameMap.ContainsKey(_textureSetNames[i]))
            {
                // Only propagate colour on styles associated with this character styles.
                return (_textureSetNameMap[_textureSetNames[i]].GetTextureStateAnimatedProperty(propertyName) as MaterialColorPropertyAnimator).originalColorVal;
            }
        }
        return Color.black;
    }
    /// <summary>
    /// Applies the same target color to the named property in every set's current texture state.
    /// lerpDuration is passed through to the color animator, which does the blending.
    /// </summary>
    public void SetActiveTextureSetStateColorProperty(string propertyName, Color newColorValue, float lerpDuration = 0.0f)
    {
        for(int i = 0; i < _textureSetNames.Count; ++i)
        {
            SetActiveTextureSetStateColorProperty(_textureSetNames[i], propertyName, newColorValue, lerpDuration);
        }
    }
    /// <summary>
    /// propertyName here is the referenceName registered by the current texture state, which need
    /// not match the shader property name.
    /// </summary>
    public void SetActiveTextureSetStateColorProperty(string setName, string propertyName, Color newColorValue, float lerpDuration = 0.0f)
    {
        if(_textureSetNameMap.ContainsKey(setName))
        {
            // Only propagate colour on styles associated with this character styles.
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialColorPropertyAnimator).SetTargetValue(newColorValue, lerpDuration);
        }
    }
    /// <summary>
    /// Acts only if the set is currently in stateName. Otherwise the request is dropped rather than
    /// held until that state activates.
    /// </summary>
    public void SetTextureSetStateColorProperty(string setName, string stateName, string propertyName, Color newColorValue, float lerpDuration = 0.0f)
    {
        if(_textureSetNameMap.ContainsKey(setName) && _textureSetNameMap[setName].currentState == stateName)
        {
            // Only propagate colour on styles associated with this character styles.
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialColorPropertyAnimator).SetTargetValue(newColorValue, lerpDuration);
        }
    }

    /// <summary>
    /// Float counterpart of the color setters, with the same referenceName lookup and lerp
    /// pass-through.
    /// </summary>
    public void SetActiveTextureSetStateFloatProperty(string propertyName, float newFloatValue, float lerpDuration = 0.0f)
    {
        for(int i = 0; i < _textureSetNames.Count; ++i)
        {
            SetActiveTextureSetStateFloatProperty(_textureSetNames[i], propertyName, newFloatValue, lerpDuration);
        }
    }
    public void SetActiveTextureSetStateFloatProperty(string setName, string propertyName, float newFloatValue, float lerpDuration = 0.0f)
    {
        if(_textureSetNameMap.ContainsKey(setName))
        {
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialFloatPropertyAnimator).SetTargetValue(newFloatValue, lerpDuration);
        }
    }
    public void SetTextureSetStateFloatProperty(string setName, string stateName, string propertyName, float newFloatValue, float lerpDuration = 0.0f)
    {
        if(_textureSetNameMap.ContainsKey(setName) && _textureSetNameMap[setName].currentState == stateName)
        {
            // Only propagate changes on styles associated with this body.
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialFloatPropertyAnimator).SetTargetValue(newFloatValue, lerpDuration);
        }
    }

    /// <summary>
    /// Int and vector values are assigned directly to their animators, with no lerp.
    /// </summary>
    public void SetActiveTextureSetStateIntProperty(string propertyName, int newIntValue)
    {
        for(int i = 0; i < _textureSetNames.Count; ++i)
        {
            SetActiveTextureSetStateIntProperty(_textureSetNames[i], propertyName, newIntValue);
        }
    }
    public void SetActiveTextureSetStateIntProperty(string setName, string propertyName, int newIntValue)
    {
        if(_textureSetNameMap.ContainsKey(setName))
        {
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialIntPropertyAnimator).intVal = newIntValue;
        }
    }
    public void SetTextureSetStateIntProperty(string setName, string stateName, string propertyName, int newIntValue)
    {
        if(_textureSetNameMap.ContainsKey(setName) && _textureSetNameMap[setName].currentState == stateName)
        {
            // Only propagate changes on styles associated with this body.
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialIntPropertyAnimator).intVal = newIntValue;
        }
    }

    public void SetActiveTextureSetStateVectorProperty(string propertyName, Vector4 newVectorValue)
    {
        for(int i = 0; i < _textureSetNames.Count; ++i)
        {
            SetActiveTextureSetStateVectorProperty(_textureSetNames[i], propertyName, newVectorValue);
        }
    }
    public void SetActiveTextureSetStateVectorProperty(string setName, string propertyName, Vector4 newVectorValue)
    {
        if(_textureSetNameMap.ContainsKey(setName))
        {
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialVectorPropertyAnimator).vecVal = newVectorValue;
        }
    }
    public void SetTextureSetStateVectorProperty(string setName, string stateName, string propertyName, Vector4 newVectorValue)
    {
        if(_textureSetNameMap.ContainsKey(setName) && _textureSetNameMap[setName].currentState == stateName)
        {
            (_textureSetNameMap[setName].GetTextureStateAnimatedProperty(propertyName) as MaterialVectorPropertyAnimator).vecVal = newVectorValue;
        }
    }

//  IAnimationEventReceiver Interface
    public virtual void AnimationCompletePassthrough() {}
    /// <summary>
    /// Int and float events are accepted and ignored here, as is completion, and subclasses may
    /// override them.
    /// </summary>
    public virtual void AnimationEventPassthrough(int eventKey) {}
    public virtual void AnimationEventPassthrough(float eventKey) {}
    /// <summary>
    /// Forwards a string event only to receivers whose key set contains it. A receiver gets one
    /// call per matching event no matter how many keys it registered.
    /// </summary>
    public virtual void AnimationEventPassthrough(string eventKey)
    {
        foreach(var keyReceiverPair in _eventKeyReceivers)
        {
            if(keyReceiverPair.Value.Contains(eventKey))
            {
                keyReceiverPair.Key.AnimationEventPassthrough(eventKey);
            }
        }
    }

    /// <summary>
    /// Skips the key filter by adding the receiver straight to the handler's receiver list. This is
    /// a no-op when Awake found no AnimationEventHandler.
    /// </summary>
    virtual public void RegisterForAnimationEvents(IAnimationEventReceiver receiver)
    {
        if(_eventHandler != null)
        {
            _eventHandler.eventReceivers.Add(receiver);
        }
    }

    virtual public void UnregisterForAnimationEvents(IAnimationEventReceiver receiver)
    {
        if(_eventHandler != null)
        {
            _eventHandler.eventReceivers.Remove(receiver);
        }
    }

    /// <summary>
    /// A receiver's first key takes a set from the ReusableContainer pool, and later keys go into
    /// that same set.
    /// </summary>
    virtual public void RegisterForAnimationEventKey(IAnimationStringEventKeyReceiver receiver, string key)
    {
        if(!_eventKeyReceivers.ContainsKey(receiver))
        {
            _eventKeyReceivers.Add(receiver, ReusableContainer<HashSet<string>, string>.NewObject());
        }

        _eventKeyReceivers[receiver].Add(key);
    }

    /// <summary>
    /// Once a receiver's last key is removed, its set is recycled and the receiver dropped, so a
    /// later registration starts a fresh set. Unknown receivers are ignored.
    /// </summary>
    virtual public void UnregisterForAnimationEventKey(IAnimationStringEventKeyReceiver receiver, string key)
    {
        if(_eventKeyReceivers.ContainsKey(receiver))
        {
            _eventKeyReceivers[receiver].Remove(key);

            if(_eventKeyReceivers[receiver].Count == 0)
            {
                _eventKeyReceivers[receiver].Recycle();

                _eventKeyReceivers.Remove(receiver);
            }
        }
    }

    /// <summary>
    /// True when the name matches the layer's current state or the state it is moving into, so a
    /// state counts as active from the moment a transition toward it starts.
    /// </summary>
    virtual public bool CheckStateActive(string stateName, int stateLayer = 0)
    {
        return _animator ? (_animator.GetCurrentAnimatorStateInfo(stateLayer).IsName(stateName) || _animator.GetNextAnimatorStateInfo(stateLayer).IsName(stateName)) : false;
    }

//	Helper Classes
    // Sequencer State class. 
    // 1-to-1 parity to allow simple mapping between game-controlled states names and Mecanim state names.

    [Serializable]
    public class SequencerState
    {
        /// <summary>
        /// stateName is the game-side key into _stateNameMap, while animatorStateName is what Play
        /// and IsName receive.
        /// </summary>
        public string stateName;
        public string animatorStateName;    // State names must correspond to actual animator state names

        /// <summary>
        /// Supplies the length used by SetAbsoluteTime and GetStatePlayLength, regardless of what
        /// the Animator is playing.
        /// </summary>
        public AnimationClip stateAnimationClip;
        public bool variableSpeed;

        private float _speed = 1.0f;
        public float speed
        {
            get
            {
                return _speed;
            }
            // Writes are dropped unless variableSpeed is set, so fixed-speed states keep reporting
            // 1.
            set
            {
                if(variableSpeed)
                {
                    _speed = value;
                }
            }
        }
    }

    [Serializable]
    public class BodyTextureSet
    {
        public string setName;                      // Texture set name
        public Material defaultSetMaterial;         // Material to search for in target object
        public BodyTextureState.TextureStateAnimatedProperty[] animatedSetProperties;
        public BodyTextureState[] textureStates;    // List of texture state decriptions

        private string _currentState;
        public string currentState
        {
            get
            {
                return _currentState;
            }
        }

        /// <summary>
        /// Slot index of the first matching renderer. The property animator and every controller
        /// use it as their material index.
        /// </summary>
        private int _materialIndex;

        private Dictionary<string, BodyTextureState> _textureStateNameMap = new Dictionary<string, BodyTextureState>();

        private List<Renderer> _setRenderers = new List<Renderer>();
        /// <summary>
        /// Parallel to _setRenderers, so entry i is the slot to replace on renderer i. A renderer
        /// using the material in two slots appears twice.
        /// </summary>
        private List<int> _setRendererIndicies = new List<int>();

        private GameObject _bodyRoot;

        private MaterialPropertyAnimator _propertyAnimator;
        public MaterialPropertyAnimator propertyAnimator
        {
            get
            {
                return _propertyAnimator;
            }
        }

        /// <summary>
        /// Controllers cached per shader property name, so every state asking for the same property
        /// gets the same component.
        /// </summary>
        private Dictionary<string, MaterialColorPropertyAnimator> _colorAnimators = new Dictionary<string, MaterialColorPropertyAnimator>();
        private Dictionary<string, MaterialFloatPropertyAnimator> _floatAnimators = new Dictionary<string, MaterialFloatPropertyAnimator>();
        private Dictionary<string, MaterialIntPropertyAnimator> _intAnimators = new Dictionary<string, MaterialIntPropertyAnimator>();
        private Dictionary<string, MaterialVectorPropertyAnimator> _vectorAnimators = new Dictionary<string, MaterialVectorPropertyAnimator>();

        public void InitializeSet(GameObject bodyRoot)
        {
            _bodyRoot = bodyRoot;

            // Collect renderer material slots using the default material to allow replacement on SetTextureState.
            Renderer[] renderes = bodyRoot.GetComponentsInChildren<Renderer>(true);
            // GetComponentsInChildren(true) includes inactive children, so hidden parts are
            // collected too.
            foreach (var renderer in renderes)
            {
                for (int i = 0; i < renderer.sharedMaterials.Length; ++i)
                {
                    // Matches by material identity rather than by name.
                    if (renderer.sharedMaterials[i] == defaultSetMaterial)
                    {
                        _setRenderers.Add(renderer);
                        _setRendererIndicies.Add(i);
                    }
                }
            }

            if (_setRenderers.Count > 0)
            {
                _materialIndex = _setRendererIndicies[0];
            }

            // Each state builds its controllers and any instanced material. The first state with a
            // given stateName is the one mapped by name, and later duplicates are initialized but
            // not reachable through the map.
            if (textureStates.Length > 0)
            {
                foreach (var textureState in textureStates)
                {
                    textureState.InitializeState(this);

                    if (!_textureStateNameMap.ContainsKey(textureState.stateName))
                    {
                        _textureStateNameMap.Add(textureState.stateName, textureState);
                    }
                }
            }

            // Guarantee a default state using the default set material
            if (!_textureStateNameMap.ContainsKey("default"))
            {
                // This auto-made state has no animated properties of its own, but InitializeState
                // still gives it the set-level properties and a copied material if any exist.
                BodyTextureState defaultState = new BodyTextureState();
                defaultState.stateName = "default";
                defaultState.textureMaterial = defaultSetMaterial;
                defaultState.InitializeState(this);
                _textureStateNameMap.Add(defaultState.stateName, defaultState);
            }

            //	Set default texture state
            _currentState = "default";
            // _currentState already holds "default", so SetTextureState sees no switch and skips
            // Deactivate, which would otherwise look up a null current state. setIfCurrent forces
            // the material write and Activate anyway.
            SetTextureState("default", true);
        }

        public void UninitializeSet()
        {
            // Without setIfCurrent this writes only when a non-default state is active. It runs
            // before the renderer list is cleared so that the slots can still be reached.
            SetTextureState("default");

            _setRenderers.Clear();

            // The auto-created default state is not in textureStates, so it is released here.
            BodyTextureState defaultState;
            // Array.IndexOf compares by reference, which separates the auto-made default from an
            // inspector state named "default". The loop below releases an inspector state, so no
            // state is released twice.
            if (_textureStateNameMap.TryGetValue("default", out defaultState) && Array.IndexOf(textureStates, defaultState) < 0)
            {
                defaultState.UninitializeState();
            }

            if (_textureStateNameMap.Count > 0)
            {
                _textureStateNameMap.Clear();
            }

            foreach (var state in textureStates)
            {
                state.UninitializeState();
            }
        }

        public void SetTextureState(string state, bool setIfCurrent = false)
        {
            if (_textureStateNameMap.ContainsKey(state))
            {
                // Re-selecting the current state is a no-op unless setIfCurrent is true.
                if (setIfCurrent || _currentState != state)
                {
                    // Only deactivate the previous state when switching to a different one
                    if (state != _currentState)
                    {
                        // Deactivate clears the old state's material override before the slots
                        // change.
                        _textureStateNameMap[_currentState].Deactivate();
                        _currentState = state;
                    }

                    for (int i = 0; i < _setRenderers.Count; ++i)
                    {
                        Renderer r = _setRenderers[i];
                        // Destroyed renderers compare equal to null in Unity and are skipped.
                        if(r != null)
                        {
                            // Bounce sharedMaterials off of backing store to allow material assignment
                            Material[] mats = r.sharedMaterials;
                            // sharedMaterials returns a copy of the array, so the slot is edited
                            // in the copy and the whole array is assigned back. stateMaterial
                            // supplies the instanced copy when the state has one.
                            mats[_setRendererIndicies[i]] = _textureStateNameMap[state].stateMaterial;

                            r.sharedMaterials = mats;
                        }
                    }

                    // Activation comes after the swap, so the property animator is reset and
                    // pointed at the material the renderers now hold.
                    _textureStateNameMap[_currentState].Activate();
                }
            }
        }

        /// <summary>
        /// Looks up by reference name in the current state only, and returns null when that state
        /// registered no such name.
        /// </summary>
        public IAnimatedShaderProperty GetTextureStateAnimatedProperty(string name)
        {
            return _textureStateNameMap[_currentState].GetAnimatedProperty(name);
        }

        /// <summary>
        /// Binds one MaterialPropertyAnimator per set on first use. An existing one on the body
        /// root with the same material index is reused, otherwise one is added, and it is tied to
        /// the first matching renderer.
        /// </summary>
        public IAnimatedShaderProperty GetPropertyController(ShaderPropertyTypes propertyType, string propertyName)
        {
            if(_propertyAnimator == null)
            {
                MaterialPropertyAnimator[] animators = _bodyRoot.GetComponents<MaterialPropertyAnimator>();
                for(int i = 0; i < animators.Length; ++i)
                {
                    if(animators[i].materialIndex == _materialIndex)
                    {
                        _propertyAnimator = animators[i];
                        break;
                    }
                }

                if(_propertyAnimator == null)
                {
                    _propertyAnimator = _bodyRoot.AddComponent<MaterialPropertyAnimator>();
                }

                // Reads _setRenderers[0], so a set whose states or set-level list declare
                // properties needs at least one renderer slot holding defaultSetMaterial.
                _propertyAnimator.rendererRef = _setRenderers[0];
                _propertyAnimator.materialIndex = _materialIndex;
            }

            switch (propertyType)
            {
                case ShaderPropertyTypes.Color:
                    MaterialColorPropertyAnimator colorAnimator;
                    // A controller is added to the body root on the first request for a property
                    // name and reused for all later states.
                    if(!_colorAnimators.TryGetValue(propertyName, out colorAnimator))
                    {
                        colorAnimator = _bodyRoot.AddComponent<MaterialColorPropertyAnimator>();

                        colorAnimator.propertyName = propertyName;
                        colorAnimator.materialIndex = _materialIndex;

                        _colorAnimators.Add(propertyName, colorAnimator);
                    }
                    return colorAnimator;

                case ShaderPropertyTypes.Int:
                    MaterialIntPropertyAnimator intAnimator;
                    if(!_intAnimators.TryGetValue(propertyName, out intAnimator))
                    {
                        intAnimator = _bodyRoot.AddComponent<MaterialIntPropertyAnimator>();

                        intAnimator.propertyName = propertyName;
                        intAnimator.materialIndex = _materialIndex;

                        _intAnimators.Add(propertyName, intAnimator);
                    }
                    return intAnimator;

                case ShaderPropertyTypes.Float:
                    MaterialFloatPropertyAnimator floatAnimator;
                    if(!_floatAnimators.TryGetValue(propertyName, out floatAnimator))
                    {
                        floatAnimator = _bodyRoot.AddComponent<MaterialFloatPropertyAnimator>();

                        floatAnimator.propertyName = propertyName;
                        floatAnimator.materialIndex = _materialIndex;

                        _floatAnimators.Add(propertyName, floatAnimator);
                    }
                    return floatAnimator;

                case ShaderPropertyTypes.Vector:
                    MaterialVectorPropertyAnimator vectorAnimator;
                    if(!_vectorAnimators.TryGetValue(propertyName, out vectorAnimator))
                    {
                        vectorAnimator = _bodyRoot.AddComponent<MaterialVectorPropertyAnimator>();

                        vectorAnimator.propertyName = propertyName;
                        vectorAnimator.materialIndex = _materialIndex;

                        _vectorAnimators.Add(propertyName, vectorAnimator);
                    }
                    return vectorAnimator;

                default :
                    // Unknown property types give null, and InitializeState stores that as the
                    // controller.
                    return null;
            }
        }
    }

    [Serializable]
    public class BodyTextureState
    {
        public string stateName;                           //	Name of this texture state to be set via script

        public Material textureMaterial;     //	Material to apply while this texture state is active

        [NonSerialized] private BodyTextureSet _parentSet;

        /// <summary>
        /// Present only when the state or its set declares animated properties, and stateMaterial
        /// then returns it instead of textureMaterial.
        /// </summary>
        private Material _instancedMaterial;                //    Deep copied material used for property animation

        private MaterialPropertyAnimator _propertyAnimator;

        public Material stateMaterial
        {
            get
            {
                if(_instancedMaterial != null)
                {
                    return _instancedMaterial;
                }

                return textureMaterial;
            }
        }
            
        /// <summary>
        /// Materials with animated properties must be deep-coppied so that their shader properties
        /// can be animated independently of other body textures.
        /// </summary>
        public TextureStateAnimatedProperty[] animatedProperties = new TextureStateAnimatedProperty[0];
        /// <summary>
        /// Maps reference names to controllers for set-level and state-level properties alike. Add
        /// throws if a reference name repeats across the two lists.
        /// </summary>
        private Dictionary<string, IAnimatedShaderProperty> _animatedPropertiesByName = new Dictionary<string, IAnimatedShaderProperty>();

        public void InitializeState(BodyTextureSet textureSet)
        {
            _parentSet = textureSet;

            foreach(var staticAnimatedProperty in _parentSet.animatedSetProperties)
            {
                // Set-level properties are shared by every state, so each state reassigns the same
                // objects' propertyController. The controller cache makes that the same component
                // each time.
                staticAnimatedProperty.propertyController = _parentSet.GetPropertyController(staticAnimatedProperty.propertyType, staticAnimatedProperty.propertyName);
                _animatedPropertiesByName.Add(staticAnimatedProperty.referenceName, staticAnimatedProperty.propertyController);
            }

            // Generate all property animator controllers and key them to a name for later retrieval (during state animation)
            foreach(var animatedProperty in animatedProperties)
            {
                animatedProperty.propertyController = _parentSet.GetPropertyController(animatedProperty.propertyType, animatedProperty.propertyName);
                _animatedPropertiesByName.Add(animatedProperty.referenceName, animatedProperty.propertyController);
            }

            // Instance materials for easier shader property animation
            if(animatedProperties.Length > 0 || _parentSet.animatedSetProperties.Length > 0)
            {
                // The GetPropertyController calls above create the set's property animator, so it
                // exists by this point.
                _propertyAnimator = _parentSet.propertyAnimator;

                // new Material(source) copies the source, so animating the copy leaves
                // textureMaterial and other bodies using it unchanged.
                _instancedMaterial = new Material(textureMaterial);
                _instancedMaterial.name += string.Format(" (Instanced by {0})", _propertyAnimator.gameObject.name);
                MaterialManager.RegisterInstanceMaterial(_instancedMaterial);

                // Each state points the shared animator at its own copy here, and Activate later
                // points it back at the active state's copy.
                _propertyAnimator.SetMaterialOverride(_instancedMaterial);
            }
        }

        public void Activate()
        {
            if(_instancedMaterial)
            {
                // Resets before setting the override, then calls InitializeProperty on every
                // state-level and set-level controller for the newly active state.
                _propertyAnimator.ResetAnimator();

                _propertyAnimator.SetMaterialOverride(_instancedMaterial);

                // Set property starting states (only needed on state activation)
                foreach(var property in animatedProperties)
                {
                    property.propertyController.InitializeProperty();
                }

                foreach(var property in _parentSet.animatedSetProperties)
                {
                    property.propertyController.InitializeProperty();
                }
            }
        }

        public void Deactivate()
        {
            if(_instancedMaterial)
            {
                // Clears the override so the set's animator no longer targets this state's copy.
                _propertyAnimator.ResetAnimator();

                _propertyAnimator.SetMaterialOverride(null);
            }
        }

        // Clean up after ourselves, only destroy what we created
        public void UninitializeState()
        {
            // Only states that made a copy have anything to release, and a state without one keeps
            // its name map.
            if(_instancedMaterial)
            {
                MaterialManager.UnregisterInstanceMaterial(_instancedMaterial);

                // DestroyImmediate releases the copy at once rather than at the end of the frame.
                Material.DestroyImmediate(_instancedMaterial);

                // Only this state's own controllers are destroyed. Set-level controllers stay on
                // the body root, though the name map holding them is cleared below.
                foreach(var animatedProperty in animatedProperties)
                {
                    GameObject.Destroy(animatedProperty.propertyController as MonoBehaviour);                   
                    animatedProperty.propertyController = null;
                }

                _instancedMaterial = null;
                _propertyAnimator = null;

                if(_animatedPropertiesByName.Count > 0)
                {
                    _animatedPropertiesByName.Clear();
                }
            }
        }
        /// <summary>
        /// Returns null for names this state never registered.
        /// </summary>
        public IAnimatedShaderProperty GetAnimatedProperty(string name)
        {
            if(_animatedPropertiesByName.ContainsKey(name))
            {
                return _animatedPropertiesByName[name];
            }

            return null;
        }

        [Serializable]
        public class TextureStateAnimatedProperty
        {
            public string referenceName;        // Used to get references to particular properties
            public ShaderPropertyTypes propertyType;
            public string propertyName;
            /// <summary>
            /// Assigned at runtime by InitializeState through the parent set's
            /// GetPropertyController.
            /// </summary>
            public IAnimatedShaderProperty propertyController;
        }
    }
}
