/*
 * Drives a character's body, mouth and face Animation components from a set of configured
 * background states, each of which runs as a coroutine through intro, idle and outro phases.
 * Callers switch, layer, end or talk through states with SetAnimationBackgroundState,
 * TransitionAnimationBackgroundState, LayerAnimationBackgroundState, EndBackgroundAnimationState
 * and TalkForTime. These share _currentState, a last-in-first-out _stateStack of fallback states,
 * the _outroState being played out, and the set of running states. Running states compete per
 * channel by body, mouth and eye priority, and Update plays whatever clip the winning state's
 * current phase names, seeking it to that state's stateTime. Once a death state is current, set,
 * transition and layer requests return early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Coroutines are started through the CoroutineManager singleton with this component as owner,
/// which lets OnDestroy stop all of them together.
/// </summary>
public class CharacterAnimationController : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// One configurable background state: its clip sequences, an optional effect Animation, and the
    /// per-run flags that PlayCharacterAnimationState and the public state methods use to
    /// coordinate its phases.
    /// </summary>
    [System.Serializable]
    public class CharacterAnimationState
    {
        /// <summary>
        /// Priorities are serialized but hidden in the inspector. A new state takes a channel only
        /// when its value is strictly greater than the holder's, so ties keep the earlier state.
        /// </summary>
        [HideInInspector][SerializeField]
        public int bodyPriority;
        [HideInInspector][SerializeField]
        public int mouthPriority;
        [HideInInspector][SerializeField]
        public int eyePriority;

        public string stateName;
        /// <summary>
        /// Key into the controller's lookup. Each configured state needs a distinct value because
        /// Start adds them with Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        public CharacterAnimationStates state;
        public Animation effectAnimation;
        /// <summary>
        /// When set, the effect's loop may finish its current cycle: its wrap mode is switched to
        /// Once at the phase chosen by effectEndState, and restored from effectWrapMode on the next
        /// run.
        /// </summary>
        public bool allowEffectLoopToFinish;
        public AnimationClip effectIntro;
        public AnimationClip effectLoop;
        public AnimationClip effectOutro;
        /// <summary>
        /// Picks when a looping effect is let go. Intro means after the intro wait, Idle means at
        /// outro start when there is no effectOutro, and Outro means when the state's coroutine
        /// ends.
        /// </summary>
        public CharacterClipType effectEndState = CharacterClipType.Outro;
        public bool disableCrossFade;
        /// <summary>
        /// Wrap mode of the effect's default clip, captured once by InitializeCharacterState so
        /// SetCurrentSequence can undo the switch to Once.
        /// </summary>
        [HideInInspector]
        public WrapMode effectWrapMode;

        /// <summary>
        /// Candidate sequences are picked in turn by SetCurrentSequence. The low-health array is
        /// read at the same index when the health flag is set.
        /// </summary>
        public CharacterAnimationClipSequence[] possibleClips;
        public CharacterAnimationClipSequence[] possibleClips_lowHealth;

        private CharacterAnimationClipSequence.ClipSequenceStates _currentState;

        /// <summary>
        /// Index shared by both sequence lists.
        /// </summary>
        private int _currentSequenceIndex = 0;

        /// <summary>
        /// Working copies filled from the arrays on first use. The normal list is reshuffled each
        /// time the index wraps.
        /// </summary>
        private List<CharacterAnimationClipSequence> _sequenceList = new List<CharacterAnimationClipSequence>();
        private List<CharacterAnimationClipSequence> _sequenceList_lowHealth = new List<CharacterAnimationClipSequence>();

        /// <summary>
        /// True while the coroutine should stay in intro or idle. Clearing it ends the idle wait
        /// and starts the outro.
        /// </summary>
        [HideInInspector]
        public bool stateIdling = false;
        /// <summary>
        /// True from the coroutine's registration until its cleanup, so a second start becomes a
        /// restart request instead of a second coroutine.
        /// </summary>
        [HideInInspector]
        public bool stateActive = false;
        /// <summary>
        /// Seconds into the current phase. It is reset to 0 at each phase start and read by Update
        /// to seek a restarted clip.
        /// </summary>
        [HideInInspector]
        public float stateTime = 0;
        /// <summary>
        /// Set when the state is requested again while still running. The running coroutine then
        /// cuts its outro short and starts a fresh run.
        /// </summary>
        [HideInInspector]
        public bool reIntro = false;

        public CharacterAnimationClipSequence.ClipSequenceStates currentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }

        /// <summary>
        /// Returns the sequence at the shared index from the low-health or normal list. The lists
        /// are filled only by SetCurrentSequence, so that must run first.
        /// </summary>
        public CharacterAnimationClipSequence GetActiveSequence(bool lowHealth)
        {
            if (lowHealth == true)
            {
                return _sequenceList_lowHealth[_currentSequenceIndex];
            }
            else
            {
               return _sequenceList[_currentSequenceIndex];
            }
        }

        /// <summary>
        /// Caches the effect's wrap mode before anything changes it. Start calls it once per
        /// configured state.
        /// </summary>
        public void InitializeCharacterState()
        {
            if (effectAnimation && allowEffectLoopToFinish)
            {
                effectWrapMode = effectAnimation.clip.wrapMode;
            }
        }

        /// <summary>
        /// Prepares a new run: it clears stateTime, restores the effect wrap mode, fills the lists
        /// on the first call, then advances the index. The index moves before use, so with three
        /// clips the first run uses entry 1, then 2, then wraps to 0 with a reshuffle. With one
        /// clip, every call wraps to 0.
        /// </summary>
        public void SetCurrentSequence()
        {


            stateTime = 0;
            if (effectAnimation && allowEffectLoopToFinish)
            {
                effectAnimation.wrapMode = effectWrapMode;
            }
            // The count differs from the array length only before the first fill, so the arrays
            // are copied once.
            if (_sequenceList.Count != possibleClips.Length)
            {
                foreach (CharacterAnimationClipSequence sequence in possibleClips)
                {
                    _sequenceList.Add(sequence);
                }
                foreach (CharacterAnimationClipSequence sequence in possibleClips_lowHealth)
                {
                    _sequenceList_lowHealth.Add(sequence);
                }
            }

            _currentSequenceIndex++;

            if (_currentSequenceIndex >= _sequenceList.Count)
            {
                _currentSequenceIndex = 0;
                ShuffleClass.Shuffle(_sequenceList);
            }
        }
    }

    /// <summary>
    /// Clip set for one variant of a state: body, mouth and face clips for each of the intro, loop
    /// and outro phases. A null clip means nothing is shown on that channel for that phase.
    /// </summary>
    [System.Serializable]
    public class CharacterAnimationClipSequence
    {
        /// <summary>
        /// Phase of a running state. The Get...IdleClip methods read it to pick which clip of the
        /// active sequence to show.
        /// </summary>
        public enum ClipSequenceStates
        {
            Intro,
            Idle,
            Outro
        }

        public AnimationClip introClip;
        public AnimationClip idleClip;
        public AnimationClip outroClip;
        public AnimationClip mouthIntroClip;
        public AnimationClip mouthLoopClip;
        public AnimationClip mouthOutroClip;
        public AnimationClip faceIntroClip;
        public AnimationClip faceLoopClip;
        public AnimationClip faceOutroClip;

        private float _introDuration;
        private float _idleDuration;
        private float _outroDuration;
    }

    /// <summary>
    /// Phase selector used by effectEndState.
    /// </summary>
    public enum CharacterClipType
    {
        Intro,
        Idle,
        Outro
    }
    #endregion Enums


    public enum CharacterChatterStates
    {
        Talking,
        Idle
    }

    public float additionalCloseDelay;

    public enum StatusLightStates
    {
        LowHealth,
        LowHealthSlow,
        ShieldsDown
    }

    public enum CharacterAnimationTypes
    {
        Body,
        Mouth,
        Eyes
    }

    public DebugToggles debugToggles = new DebugToggles();

    public Animation bodyAnim;
    public Animation mouthAnim;
    public Animation faceAnim;
    /// <summary>
    /// Enumerators from PlayWithoutTimescale for clips started while paused. Update steps them once
    /// per frame when ignoreTimescale is set.
    /// </summary>
    protected IEnumerator _bodyAnimEnumerator;
    protected IEnumerator _mouthAnimEnumerator;
    protected IEnumerator _faceAnimEnumerator;


    /// <summary>
    /// Fallback states to resume. The last node is the top, and it is popped when the current state
    /// ends or is ended.
    /// </summary>
    private LinkedList<CharacterAnimationState> _stateStack = new LinkedList<CharacterAnimationState>();
    /// <summary>
    /// States whose coroutine is running. Priority reassignment scans this set.
    /// </summary>
    private HashSet<CharacterAnimationState> _activeStates = new HashSet<CharacterAnimationState>();
    /// <summary>
    /// Configured states keyed by the int value of their CharacterAnimationStates.
    /// </summary>
    private Dictionary<int, CharacterAnimationState> _backgroundStatesLookup = new Dictionary<int, CharacterAnimationState>();
    private CharacterChatterStates _currentMouthState = CharacterChatterStates.Idle;

    // used to choose what idle options the character selects from, so they don't play the same exact thing every time
    public bool useLowHealthStates = false;

    /// <summary>
    /// When set and the game is paused, clips are started with PlayWithoutTimescale and stepped
    /// from Update instead of playing in scaled time.
    /// </summary>
    public bool ignoreTimescale;

    public IVoiceModule _voiceModule;

    private bool _stateIsBlocking;
    /// <summary>
    /// _currentState is the state callers most recently made current. _outroState is the previous
    /// current state while it plays its outro. The three priority fields name the state whose clips
    /// each channel shows.
    /// </summary>
    protected CharacterAnimationState _currentState;
    private CharacterAnimationState _outroState;
    protected CharacterAnimationState _priorityBodyState;
    private CharacterAnimationState _priorityMouthState;
    private CharacterAnimationState _priorityEyeState;
    /// <summary>
    /// Generation counter for MouthFlap. Each TalkForTime increments it, and older flaps exit when
    /// they see a larger value.
    /// </summary>
    private int _currentMouthFlapID;
    /// <summary>
    /// Stays -1 until the first TalkForTime stores a CoroutineManager id.
    /// </summary>
    private int _mouthRoutineID = -1;
    /// <summary>
    /// Selects low-health sequences in every GetActiveSequence call made by this class.
    /// </summary>
    protected bool _isHealthLow;

    public CharacterAnimationState[] _backgroundStates;

    protected virtual void Awake()
    {

    }
    // Use this for initialization
    protected virtual void Start ()
    {
        _currentMouthState = CharacterChatterStates.Idle;

        // Registers and initialises every configured state, then enters Idle as the starting
        // state.
        foreach (CharacterAnimationState state in _backgroundStates)
        {
            _backgroundStatesLookup.Add((int)state.state, state);
            state.InitializeCharacterState();
        }
        SetAnimationBackgroundState(CharacterAnimationStates.Idle);      
    }

    public virtual void OnDestroy()
    {
        // Stops every coroutine this component started through the manager, but only while the
        // manager still exists.
        if (Singleton<CoroutineManager>.Exists)
        {
            Singleton<CoroutineManager>.Instance.StopAllCoroutines(this);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // Nothing is driven until some state is current.
        if (_currentState != null)
        {
            // Timescale-free clips advance only through these manual steps, once per frame.
            if (ignoreTimescale)
            {
                UpdateAnimationCoroutine(_bodyAnimEnumerator);
                UpdateAnimationCoroutine(_faceAnimEnumerator);
                UpdateAnimationCoroutine(_mouthAnimEnumerator);
            }

            if (bodyAnim)
            {
                AnimationClip bodyClip = GetCurrentBodyClip();

                if (bodyClip != null)
                {
                    // A clip whose AnimationState is not enabled has stopped or was never started,
                    // for example after a priority change. It is restarted and seeked to the
                    // owning state's stateTime so it resumes in step with that state's timer.
                    if (bodyAnim[bodyClip.GetCachedName()].enabled == false)
                    {
                        // Blend rather than Play, so the body clip fades in to full weight over
                        // 0.2 s without stopping others.
                        bodyAnim.Blend(bodyClip.GetCachedName(), 1, 0.2f);
                        bodyAnim[bodyClip.GetCachedName()].time = _priorityBodyState != null ? _priorityBodyState.stateTime : bodyAnim[bodyClip.GetCachedName()].time;
                    }
                }
            }

            if (mouthAnim)
            {
                AnimationClip mouthClip = GetCurrentMouthClip();

                if (mouthClip != null)
                {
                    if (mouthAnim[mouthClip.GetCachedName()].enabled == false)
                    {
                        PlayMouthAnim(mouthClip.GetCachedName());
                        mouthAnim[mouthClip.GetCachedName()].time = _priorityMouthState != null ? _priorityMouthState.stateTime : bodyAnim[mouthClip.GetCachedName()].time;
                    }
                }

            }

            if (faceAnim)
            {
                AnimationClip faceClip = GetCurrentFaceClip();

                if (faceClip != null)
                {
                    if (faceAnim[faceClip.GetCachedName()].enabled == false)
                    {
                        PlayFaceAnim(faceClip.GetCachedName());
                        faceAnim[faceClip.GetCachedName()].time = _priorityEyeState != null ? _priorityEyeState.stateTime : bodyAnim[faceClip.GetCachedName()].time;
                    }
                }

            }

        }
    }


    /// <summary>
    /// Advances one step of a timescale-free playback enumerator. Null means none is running.
    /// </summary>
    protected void UpdateAnimationCoroutine(IEnumerator animEnumerator)
    {
        if (animEnumerator != null)
        {
            animEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// Starts a body clip. While paused with ignoreTimescale, the clip is driven by an enumerator
    /// that is stepped once here and afterwards from Update.
    /// </summary>
    protected void PlayBodyAnim(string clipName)
    {
        if(ignoreTimescale == true && Singleton<PauseManager>.Instance.isPaused)
        {
            _bodyAnimEnumerator = bodyAnim.PlayWithoutTimescale(clipName);
            _bodyAnimEnumerator.MoveNext();
        }
        else
        {
            bodyAnim.Play(clipName);
        }
    }


    /// <summary>
    /// Face-channel counterpart of PlayBodyAnim.
    /// </summary>
    protected void PlayFaceAnim(string clipName)
    {
        if (ignoreTimescale == true && Singleton<PauseManager>.Instance.isPaused)
        {
            _faceAnimEnumerator = faceAnim.PlayWithoutTimescale(clipName);
            _faceAnimEnumerator.MoveNext();
        }
        else
        {
            faceAnim.Play(clipName);
        }
    }

    /// <summary>
    /// Mouth-channel counterpart of PlayBodyAnim.
    /// </summary>
    protected void PlayMouthAnim(string clipName)
    {
        if (ignoreTimescale == true && Singleton<PauseManager>.Instance.isPaused)
        {
            _mouthAnimEnumerator = mouthAnim.PlayWithoutTimescale(clipName);
            _mouthAnimEnumerator.MoveNext();
        }
        else
        {
            mouthAnim.Play(clipName);
        }
    }

    /// <summary>
    /// Talks in talkState for timeToTalk seconds after startDelay, then waits endDelay before
    /// EndTalkingState. Earlier talk is cut off three ways: the mouth is set idle, its coroutine is
    /// stopped by id, and the flap id is incremented before the new coroutine captures it. For
    /// example, the first call runs with id 1; a second call passes 2, so a surviving first flap
    /// sees 2 &gt; 1 and exits.
    /// </summary>
    public void TalkForTime(float startDelay, float timeToTalk, float endDelay, CharacterAnimationStates talkState = CharacterAnimationStates.Talking)
    {
        StopTalking();

        Singleton<CoroutineManager>.Instance.StopCoroutine(_mouthRoutineID, this);

        _mouthRoutineID = Singleton<CoroutineManager>.Instance.StartCoroutine(MouthFlap(startDelay, timeToTalk, endDelay, _currentMouthFlapID += 1, talkState), this, false);

    }

    /// <summary>
    /// Resetting the mouth state ends a running MouthFlap's talk loop on its next frame.
    /// </summary>
    public virtual void StopTalking()
    {
        _currentMouthState = CharacterChatterStates.Idle;
    }

    /// <summary>
    /// The body, mouth and face clip lookups each defer to the matching priority state's phase.
    /// </summary>
    public AnimationClip GetCurrentBodyClip()
    {
        AnimationClip returnClip;
        returnClip = GetCurrentBodyIdleClip();

        return returnClip;
    }

    private AnimationClip GetCurrentMouthClip()
    {
        return GetCurrentMouthIdleClip();
    }

    private AnimationClip GetCurrentFaceClip()
    {
        return GetCurrentFaceIdleClip();
    }

    /// <summary>
    /// Maps the mouth-priority state's phase to the intro, loop or outro mouth clip of its active
    /// sequence. It returns null when no state holds the channel or the clip is unset, and Update
    /// then leaves the mouth alone.
    /// </summary>
    private AnimationClip GetCurrentMouthIdleClip()
    {
        AnimationClip currentMouthClip = null;
        if (_priorityMouthState != null)
        {
            switch (_priorityMouthState.currentState)
            {
                case CharacterAnimationClipSequence.ClipSequenceStates.Intro:
                    currentMouthClip = _priorityMouthState.GetActiveSequence(_isHealthLow).mouthIntroClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Idle:
                    currentMouthClip = _priorityMouthState.GetActiveSequence(_isHealthLow).mouthLoopClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Outro:
                    currentMouthClip = _priorityMouthState.GetActiveSequence(_isHealthLow).mouthOutroClip;
                    break;
            }


        }

        if (currentMouthClip == null)
        {
            return null;
        }
        else
        {
            return currentMouthClip;
        }
    }

    /// <summary>
    /// Face counterpart of the mouth lookup, driven by the eye-priority state.
    /// </summary>
    private AnimationClip GetCurrentFaceIdleClip()
    {
        AnimationClip currentFaceClip = null;
        if (_priorityEyeState != null)
        {
            switch (_priorityEyeState.currentState)
            {
                case CharacterAnimationClipSequence.ClipSequenceStates.Intro:
                    currentFaceClip = _priorityEyeState.GetActiveSequence(_isHealthLow).faceIntroClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Idle:
                    currentFaceClip = _priorityEyeState.GetActiveSequence(_isHealthLow).faceLoopClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Outro:
                    currentFaceClip = _priorityEyeState.GetActiveSequence(_isHealthLow).faceOutroClip;
                    break;
            }


        }

        if (currentFaceClip == null)
        {
            return null;
        }
        else
        {
            return currentFaceClip;
        }
    }

    /// <summary>
    /// Body counterpart, reading introClip, idleClip or outroClip of the body-priority state.
    /// </summary>
    private AnimationClip GetCurrentBodyIdleClip()
    {
        AnimationClip currentBodyClip = null;
        if (_priorityBodyState != null)
        {
            switch (_priorityBodyState.currentState)
            {
                case CharacterAnimationClipSequence.ClipSequenceStates.Intro:
                    currentBodyClip = _priorityBodyState.GetActiveSequence(_isHealthLow).introClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Idle:
                    currentBodyClip = _priorityBodyState.GetActiveSequence(_isHealthLow).idleClip;
                    break;

                case CharacterAnimationClipSequence.ClipSequenceStates.Outro:
                    currentBodyClip = _priorityBodyState.GetActiveSequence(_isHealthLow).outroClip;
                    break;
            }
        }

        if (currentBodyClip == null)
        {
            return null;
        }
        else
        {
            return currentBodyClip;
        }
    }

    /// <summary>
    /// Talk cycle timed in scaled time with WaitForSeconds and Time.time. After each wait or frame
    /// it compares ids, so a newer TalkForTime makes it exit without touching state.
    /// </summary>
    private IEnumerator MouthFlap(float startDelay, float timeToTalk, float endDelay, int mouthFlapID, CharacterAnimationStates talkState)
    {
        yield return new WaitForSeconds(startDelay);

        if (_currentMouthFlapID > mouthFlapID)
        {
            yield break;
        }

        float startTalkTime = Time.time;

        // Makes the talk state current, or stacks it under a higher-priority one, before the mouth
        // is flagged as talking.
        TransitionAnimationBackgroundState(talkState);

        _currentMouthState = CharacterChatterStates.Talking;

        // Ends early when StopTalking resets the mouth state.
        while (_currentMouthState == CharacterChatterStates.Talking && Time.time - startTalkTime < timeToTalk)
        {
            yield return null;
            if (_currentMouthFlapID > mouthFlapID)
            {
                yield break;
            }
        }

        StopTalking();

        // The talk state is ended before endDelay, so its outro plays during the delay.
        EndBackgroundAnimationState(talkState);

        yield return new WaitForSeconds(endDelay);

        if (_currentMouthFlapID > mouthFlapID)
        {
            yield break;
        }

        // The hook runs only if no newer flap has started.
        EndTalkingState();
    }

    protected virtual void EndTalkingState()
    {

    }

    /// <summary>
    /// Runs one state through registration, intro, idle, outro and cleanup, one frame per yield.
    /// layered makes it drive the body Animation even when another state holds body priority.
    /// Channel priorities are claimed on entry and handed back on exit, and the state stack is
    /// popped if this state was still current.
    /// </summary>
    private IEnumerator PlayCharacterAnimationState(CharacterAnimationState state, bool layered = false)
    {
        // If the state is already running, the running coroutine is asked to leave idle and
        // restart after its outro, rather than two coroutines running on one state.
        if (state.stateActive)
        {
            state.reIntro = true;
            state.stateIdling = false;
            yield break;
        }
        _activeStates.Add(state);
        // Each channel goes to the state with strictly higher priority. For example, a holder at 2
        // and a new state at 2 leaves the holder in place.
        if (_priorityBodyState == null || _priorityBodyState.bodyPriority < state.bodyPriority)
        {
            _priorityBodyState = state;
        }
        if (_priorityEyeState == null || _priorityEyeState.eyePriority < state.eyePriority)
        {
            _priorityEyeState = state;
        }
        if (_priorityMouthState == null || _priorityMouthState.mouthPriority < state.mouthPriority)
        {
            _priorityMouthState = state;
        }
        // Captured once, so the intro, idle and stop steps use the entry-time decision. The outro
        // start re-checks the live body priority.
        bool statePlayingOnBody = layered || _priorityBodyState == state;
        Animation activeBodyAnim = bodyAnim;
        state.stateActive = true;

        state.stateIdling = true;
        state.reIntro = false;
        // Picks the next sequence and clears stateTime before the first GetActiveSequence call.
        state.SetCurrentSequence();
        if (state.state == CharacterAnimationStates.Death || state.state == CharacterAnimationStates.Death_Mech)
        {
            TriggerDeathState(state.state);
        }
        // The effect Animation starts with the state, regardless of body priority.
        SetStateIntro(state);

        // ---
        // RUN INTRO CLIP IF POSSIBLE
        // ---
        if (state.GetActiveSequence(_isHealthLow).introClip != null)
        {
            state.currentState = CharacterAnimationClipSequence.ClipSequenceStates.Intro;

            if (statePlayingOnBody == true)
            {

                // With something already playing, a hand-over is chosen. If crossfade is disabled,
                // the clip simply plays. If this state is replacing an outro that has a body clip,
                // it fades over the outro's remaining time, e.g. a 1.0 s outro at 0.4 s gives a
                // 0.6 s fade. Otherwise it fades over half the intro, e.g. 1 s for a 2 s intro.
                if (activeBodyAnim.isPlaying)
                {
                    if (state.disableCrossFade == true)
                    {
                        PlayBodyAnim(state.GetActiveSequence(_isHealthLow).introClip.GetCachedName());
                    }
                    else if (state == _currentState && _outroState != null && _outroState.GetActiveSequence(_isHealthLow).outroClip != null)
                    {
                        activeBodyAnim.CrossFade(state.GetActiveSequence(_isHealthLow).introClip.GetCachedName(), _outroState.GetActiveSequence(_isHealthLow).outroClip.length - activeBodyAnim[_outroState.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].time);
                    }
                    else
                    {
                        activeBodyAnim.CrossFade(state.GetActiveSequence(_isHealthLow).introClip.GetCachedName(), state.GetActiveSequence(_isHealthLow).introClip.length * 0.5f);
                    }
                }
                else
                {
                    PlayBodyAnim(state.GetActiveSequence(_isHealthLow).introClip.GetCachedName());
                }
            }
           
            // The intro wait counts scaled deltaTime and ends early if stateIdling is cleared.
            while (state.stateIdling && state.stateTime < state.GetActiveSequence(_isHealthLow).introClip.length)
            {
                state.stateTime += Time.deltaTime;
                yield return null;
            }
        }

        // With effectEndState Intro, the effect loop is let go once the intro is over.
        if (state.effectEndState == CharacterAnimationController.CharacterClipType.Intro && state.effectAnimation && state.allowEffectLoopToFinish)
        {
            state.effectAnimation.wrapMode = WrapMode.Once;
        }

        // ---
        // RUN IDLE CLIP, IF AVAILABLE AND IF UNINTERRUPTED BY INTRO
        // ---
        if (state.stateIdling)
        {
            // Without an idle clip, the state skips the idle wait and goes straight to its outro.
            if (state.GetActiveSequence(_isHealthLow).idleClip != null)
            {

                state.currentState = CharacterAnimationClipSequence.ClipSequenceStates.Idle;
                state.stateTime = 0;
                if (statePlayingOnBody == true)
                {

                    if (activeBodyAnim.isPlaying)
                    {
                        // Uses the same outro-matching fade as the intro, or otherwise a short
                        // 0.15 s crossfade.
                        if (state == _currentState && _outroState != null && _outroState.GetActiveSequence(_isHealthLow).outroClip != null)
                        {
                            activeBodyAnim.CrossFade(state.GetActiveSequence(_isHealthLow).idleClip.GetCachedName(), _outroState.GetActiveSequence(_isHealthLow).outroClip.length - activeBodyAnim[_outroState.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].time);
                        }
                        else
                        {
                            activeBodyAnim.CrossFade(state.GetActiveSequence(_isHealthLow).idleClip.GetCachedName(), 0.15f);
                        }
                    }
                    else
                    {
                        PlayBodyAnim(state.GetActiveSequence(_isHealthLow).idleClip.GetCachedName());
                    }
                }
                
            }
            else
            {
                state.stateIdling = false;
            }
        }

        // ---
        // WAIT UNTIL INTERRUPTION
        // ---
        while (state.stateIdling)
        {
            // During the idle wait, stateTime wraps at the idle clip length so Update can seek a
            // restarted loop correctly; e.g. with a 1.5 s clip, 1.6 becomes 0.1. This loop is
            // reached only with an idle clip, since stateIdling is cleared otherwise.
            state.stateTime += Time.deltaTime;
            if(state.stateTime > state.GetActiveSequence(_isHealthLow).idleClip.length)
            {
                state.stateTime = state.stateTime - state.GetActiveSequence(_isHealthLow).idleClip.length;
            }
            yield return null;
        }

        if(statePlayingOnBody == true && state.GetActiveSequence(_isHealthLow).idleClip != null)
        {
            // Animation.Stop with no name stops every body clip, so nothing from the idle keeps
            // playing under the outro.
            activeBodyAnim.Stop();
        }

        // The effect outro starts as the idle ends.
        SetStateOutro(state);

        // The eye channel moves to the highest remaining active state other than this one and the
        // outgoing outro state, skipping idle states. If none qualifies, this state keeps the
        // channel through its outro.
        if (_priorityEyeState == state)
        {
            _priorityEyeState = null;
            foreach (CharacterAnimationState bodyState in _activeStates)
            {
                if (bodyState != _outroState && bodyState != state)
                {
                    if (_priorityEyeState == null || bodyState.eyePriority > _priorityEyeState.eyePriority)
                    {
                        if (bodyState.state != CharacterAnimationStates.Idle && bodyState.state != CharacterAnimationStates.Idle_Mech) // idle state will take priority, so don't take it on the exit state!
                        {
                            _priorityEyeState = bodyState;
                        }
                    }
                }
            }

            if (_priorityEyeState == null)
            {
                _priorityEyeState = state;
            }

        }

        // The mouth channel is handed over the same way.
        if (_priorityMouthState == state)
        {
            _priorityMouthState = null;
            foreach (CharacterAnimationState bodyState in _activeStates)
            {
                if (bodyState != _outroState && bodyState != state)
                {
                    if (_priorityMouthState == null || bodyState.mouthPriority > _priorityMouthState.mouthPriority)
                    {
                        if (bodyState.state != CharacterAnimationStates.Idle && bodyState.state != CharacterAnimationStates.Idle_Mech)
                        {
                            _priorityMouthState = bodyState;
                        }
                    }
                }
            }

            if (_priorityMouthState == null)
            {
                _priorityMouthState = state;
            }

        }

        // ---
        // PLAY OUTRO AFTER INTERRUPTION
        // ---
        if (state.GetActiveSequence(_isHealthLow).outroClip != null)
        {
            // Outro phase. It is shown on the body when layered, or when this state still holds
            // body priority at this point.
            state.currentState = CharacterAnimationClipSequence.ClipSequenceStates.Outro;
            state.stateTime = 0;
            if (layered == true || _priorityBodyState == state)
            {

                // The state replaced as current plays its outro outright. Any other state blends
                // its outro in instantly at full weight on top of what is playing.
                if (state == _outroState)
                {
                    PlayBodyAnim(state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName());
                }
                else
                {
                    activeBodyAnim.Blend(state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName(), 1, 0);
                }
            }

            bool nextStarted = false;
            // Runs for the outro length in scaled time. Death outros skip every check below and
            // always play in full.
            while (state.stateTime < state.GetActiveSequence(_isHealthLow).outroClip.length)
            {
                if (state.state != CharacterAnimationStates.Death && state.state != CharacterAnimationStates.Death_Mech)
                {
                    // A restart request cuts the outro short; the restart itself happens during
                    // cleanup.
                    if (state.reIntro == true)
                    {
                        break;
                    }
                    if (state != _outroState)
                    {
                        if (statePlayingOnBody == true)
                        {
                            // States that are not the outgoing current state fade their outro
                            // weight toward 0 by a factor that grows with progress. At 50 percent
                            // through, each frame moves the weight halfway to 0, and the weight is
                            // set to 0 outright after the loop.
                            activeBodyAnim[state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].weight = Mathf.Lerp(activeBodyAnim[state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].weight, 0, Mathf.Lerp(0, 1, state.stateTime / state.GetActiveSequence(_isHealthLow).outroClip.length));
                        }
                    }
                    else if (_priorityBodyState == state && state.stateTime >= state.GetActiveSequence(_isHealthLow).outroClip.length * 0.75f && nextStarted == false)
                    {
                        // For the outgoing current state, body priority passes to the new current
                        // state 75 percent into the outro, so Update starts blending the next clip
                        // while the outro finishes; e.g. a 2 s outro hands over at 1.5 s.
                        nextStarted = true;
                        _priorityBodyState = _currentState;
                    }
                    else if (nextStarted && activeBodyAnim[state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].enabled == false)
                    {
                        // If the hand-over stopped the outro clip, it is blended back at full
                        // weight so it plays to its end.
                        activeBodyAnim.Blend(state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName(), 1, 0);
                    }
                }

                state.stateTime += Time.deltaTime;
                yield return null;
            }
            if (state != _outroState && statePlayingOnBody == true)
            {
                activeBodyAnim[state.GetActiveSequence(_isHealthLow).outroClip.GetCachedName()].weight = 0;
            }
        }

        // Death states end here without clearing stateActive or leaving the active set or stack.
        // This coroutine releases no channels, and EndDeathState then holds the final frames.
        if (state.state == CharacterAnimationStates.Death || state.state == CharacterAnimationStates.Death_Mech)
        {
            EndTalkingState();

            EndDeathState();

            yield break;
        }

        if(state == _outroState && _priorityBodyState == state)
        {
            _priorityBodyState = _currentState; // run clip as a fallback for body clip priority
        }
        // Cleanup: the state is no longer running and is no longer a fallback.
        state.stateActive = false;
        _activeStates.Remove(state);
        _stateStack.Remove(state);

        // With effectEndState Outro, the effect loop is let go now that the state is over.
        if (state.effectEndState == CharacterAnimationController.CharacterClipType.Outro && state.effectAnimation && state.allowEffectLoopToFinish)
        {
            state.effectAnimation.wrapMode = WrapMode.Once;
        }

        if (state.reIntro == true)
        {

            // On a restart request, a fresh non-layered run is started. The channel reassignment
            // and stack pop below are skipped, so this state keeps whatever channels and current
            // role it had.
            Singleton<CoroutineManager>.Instance.StartCoroutine(PlayCharacterAnimationState(state), this, false);

        }
        else
        {
            // Each channel goes to the remaining active state with the highest priority, or to
            // null when none is active. On ties, the first state enumerated from the HashSet wins,
            // and that order is not defined.
            if (_priorityBodyState == state)
            {
                _priorityBodyState = null;
                foreach (CharacterAnimationState bodyState in _activeStates)
                {
                    if (_priorityBodyState == null || bodyState.bodyPriority > _priorityBodyState.bodyPriority)
                    {
                        _priorityBodyState = bodyState;
                    }
                }
            }


            if (_priorityEyeState == state)
            {
                _priorityEyeState = null;
                foreach (CharacterAnimationState bodyState in _activeStates)
                {
                    if (_priorityEyeState == null || bodyState.eyePriority > _priorityEyeState.eyePriority)
                    {
                        _priorityEyeState = bodyState;
                    }
                }
            }

            if (_priorityMouthState == state)
            {
                _priorityMouthState = null;
                foreach (CharacterAnimationState bodyState in _activeStates)
                {
                    if (_priorityMouthState == null || bodyState.mouthPriority > _priorityMouthState.mouthPriority)
                    {
                        _priorityMouthState = bodyState;
                    }
                }
            }



            // If this state was still current, the top of the stack becomes current; that state's
            // coroutine is not started here. If this was the outgoing state, the outro slot is
            // freed.
            if (_currentState == state)
            {
                _currentState = null;
                if (_stateStack.Count > 0)
                {
                    CharacterAnimationState stackFallback = _stateStack.Last.Value;
                    _stateStack.RemoveLast();
                    _currentState = stackFallback;
                }
            }
            else if (_outroState == state)
            {
                _outroState = null;
            }
        }
    }

    /// <summary>
    /// Starts the effect in one of three ways: the intro with its loop queued to follow once the
    /// intro completes, the intro alone, or the effect's default clip when there is no intro clip.
    /// </summary>
    protected virtual void SetStateIntro(CharacterAnimationState state)
    {
        if (state.effectAnimation)
        {
            if (state.effectIntro)
            {
                if (state.effectLoop)
                {
                    state.effectAnimation.PlayQueued(state.effectIntro.GetCachedName(), QueueMode.PlayNow);
                    state.effectAnimation.PlayQueued(state.effectLoop.GetCachedName(), QueueMode.CompleteOthers);
                }
                else
                {
                    state.effectAnimation.Play(state.effectIntro.GetCachedName());
                }
            }
            else
            {
                state.effectAnimation.Play(state.effectAnimation.clip.GetCachedName());
            }
        }
    }

    protected virtual void SetStateLoop(CharacterAnimationState state)
    {

    }

    /// <summary>
    /// Plays the effect outro if one is set. Otherwise, with effectEndState Idle, it switches the
    /// effect to Once so its loop finishes the current cycle and stops.
    /// </summary>
    protected virtual void SetStateOutro(CharacterAnimationState state)
    {
        if (state.effectAnimation)
        {
            if (state.effectOutro)
            {

                state.effectAnimation.Play(state.effectOutro.GetCachedName());
            }
            else if (state.effectEndState == CharacterAnimationController.CharacterClipType.Idle && state.allowEffectLoopToFinish)
            {
                state.effectAnimation.wrapMode = WrapMode.Once;
            }
        }
    }

    protected virtual void StateWrapup(CharacterAnimationState state)
    {
       
    }

    /// <summary>
    /// Makes a configured state current and sends the previous one to its outro.
    /// startingFallbackState skips the priority check and does not stack the outgoing state.
    /// Unknown states, and any request while a death state is current, are ignored.
    /// </summary>
    protected void SetAnimationBackgroundState(CharacterAnimationStates backgroundState, bool startingFallbackState = false)
    {
        if(_currentState != null)
        {
            if(_currentState.state == CharacterAnimationStates.Death || _currentState.state == CharacterAnimationStates.Death_Mech)
            {
                return;
            }
        }

        if (_backgroundStatesLookup.ContainsKey((int)backgroundState))
        {
            CharacterAnimationState previousOutro = _outroState;

            if (_currentState != null && _currentState.state != backgroundState)
            {
                // A lower-priority request does not replace the current state; it just runs
                // alongside it. For example, a current state at 5 and a request at 1 starts the
                // requested coroutine and returns.
                if (startingFallbackState == false && _currentState.bodyPriority > _backgroundStatesLookup[(int) backgroundState].bodyPriority)
                {
                    Singleton<CoroutineManager>.Instance.StartCoroutine(PlayCharacterAnimationState(_backgroundStatesLookup[(int) backgroundState]), this, false);
                    return;
                }
                else
                {
                    // The current state leaves idle. Its coroutine plays the outro and, as
                    // _outroState, passes body priority to the new current state partway through.
                    _currentState.stateIdling = false;
                    _outroState = _currentState;
                }
            }

            _currentState = _backgroundStatesLookup[(int)backgroundState];
            // The outgoing state is stacked so it can be resumed when the new one ends.
            if (startingFallbackState == false && _outroState != null && _outroState != _currentState)
            {
                _stateStack.AddLast(_outroState);
            }

            // A coroutine starts when no outro is pending. It also starts when the requested state
            // is the one that was already playing out and a different state now holds the outro
            // slot. If that earlier run is still active, the re-entry guard turns this start into
            // a restart after its outro.
            if (_outroState == null || (previousOutro == _currentState && previousOutro != _outroState))
            {
                Singleton<CoroutineManager>.Instance.StartCoroutine(PlayCharacterAnimationState(_currentState), this, false);

            }
        }
    }


    /// <summary>
    /// Brings a state in without sending the current one to an outro. A state whose priority is at
    /// least the current one's becomes current, and the old current is stacked; a lower one is
    /// stacked beneath to take over later. The requested state's coroutine is started whenever it
    /// is configured, and the re-entry guard turns a repeat into a restart.
    /// </summary>
    public void TransitionAnimationBackgroundState(CharacterAnimationStates backgroundState)
    {

        if (_currentState != null)
        {
            if (_currentState.state == CharacterAnimationStates.Death || _currentState.state == CharacterAnimationStates.Death_Mech)
            {
                return;
            }
        }

        if (_backgroundStatesLookup.ContainsKey((int) backgroundState))
        {
            if (_currentState != _backgroundStatesLookup[(int) backgroundState])
            {
                if (_currentState == null || _currentState.bodyPriority <= _backgroundStatesLookup[(int) backgroundState].bodyPriority)
                {
                    _stateStack.AddLast(_currentState);
                    _currentState = _backgroundStatesLookup[(int) backgroundState];
                }
                else
                {
                    _stateStack.AddLast(_backgroundStatesLookup[(int) backgroundState]);
                }
            }


            Singleton<CoroutineManager>.Instance.StartCoroutine(PlayCharacterAnimationState(_backgroundStatesLookup[(int) backgroundState]), this, false);
        }

    }

    protected virtual void TriggerDeathState(CharacterAnimationStates deathState)
    {

    }

    /// <summary>
    /// ClampForever keeps each Animation on the final frame of its clips once they end.
    /// </summary>
    protected virtual void EndDeathState()
    {
        if (bodyAnim)
        {
            bodyAnim.wrapMode = WrapMode.ClampForever;
        }

        if (mouthAnim)
        {
            mouthAnim.wrapMode = WrapMode.ClampForever;
        }

        if (faceAnim)
        {
            faceAnim.wrapMode = WrapMode.ClampForever;
        }

    }


    /// <summary>
    /// Ends a state. If it is current and a fallback exists, it becomes the outgoing _outroState
    /// and, unless it is a death state, the top of the stack becomes current. Otherwise a running
    /// state only leaves idle, including the current one when the stack is empty. A state that is
    /// not running is removed from the stack so it will not be resumed.
    /// </summary>
    public void EndBackgroundAnimationState(CharacterAnimationStates backgroundState)
    {

        if (_backgroundStatesLookup.ContainsKey((int) backgroundState))
        {
            if (_activeStates.Contains(_backgroundStatesLookup[(int) backgroundState]))
            {
                if (_currentState != null && _currentState.state == backgroundState && _stateStack.Count > 0)
                {
                    _currentState.stateIdling = false;

                    _outroState = _currentState;

                    if (backgroundState != CharacterAnimationStates.Death && backgroundState != CharacterAnimationStates.Death_Mech)
                    {
                        CharacterAnimationState stackFallback = _stateStack.Last.Value;
                        _stateStack.RemoveLast();
                        _currentState = stackFallback;

                    }
                }
                else
                {
                    _backgroundStatesLookup[(int) backgroundState].stateIdling = false;
                }
            }
            else
            {
                _stateStack.Remove(_backgroundStatesLookup[(int) backgroundState]);
            }
        }
    }

    /// <summary>
    /// Runs a state on top of the current one without changing the current state or the stack.
    /// layered lets its clips drive the body Animation regardless of body priority.
    /// </summary>
    public void LayerAnimationBackgroundState(CharacterAnimationStates blendState)
    {

        if (_currentState != null)
        {
            if (_currentState.state == CharacterAnimationStates.Death || _currentState.state == CharacterAnimationStates.Death_Mech)
            {
                return;
            }
        }

        if (_backgroundStatesLookup.ContainsKey((int)blendState))
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(PlayCharacterAnimationState(_backgroundStatesLookup[(int)blendState], true), this, false);
        }
    }
}
