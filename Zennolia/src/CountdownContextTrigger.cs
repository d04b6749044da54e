/*
 * Runs a warp-out beacon that an entity must stand in for a set time. Entering registers the
 * trigger with the entity's brain and plays enter effects. Activation starts the BeaconCountdown
 * coroutine, which each frame scrubs the countdown animations, drives optional controller rumble,
 * slows the entity with a short status effect and updates the HUD bar. Leaving, taking damage or
 * being released calls ResetBeaconCountdown, which restarts the countdown only while the trigger
 * is still occupied. When the timer runs out, FinishBeaconCountdown marks the beacon warped out,
 * raises the triggered event and destroys both the entity and this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CountdownContextTrigger : ContextTrigger 
{
    public float _warpoutDelayTime = 1f;

    /// <summary>
    /// Seconds the entity must stay to finish. Progress is elapsed / _timeToCountdown, so with 5 s
    /// and 2 s elapsed the bars and animations sit at 0.4.
    /// </summary>
    public float _timeToCountdown = 5f;
    /// <summary>
    /// Effect degree of the Glob status effect applied on every countdown frame.
    /// </summary>
    public float _countdownDragModifier = 1f;

    /// <summary>
    /// Queued after an exit, or after a disruption while nobody is inside.
    /// </summary>
    public AnimationController.AnimationCollection.AnimationObject[] _idleAnims;

    public AnimationController.AnimationCollection.AnimationObject[] _onEnterAnims;
    public AudioClipReference[] _onEnterSounds;
    /// <summary>
    /// Queued after the enter animations, and again after a disruption while the entity is still
    /// inside.
    /// </summary>
    public AnimationController.AnimationCollection.AnimationObject[] _onEnterIdleAnims;

    public AnimationController.AnimationCollection.AnimationObject[] _onExitAnims;
    public AudioClipReference[] _onExitSounds;

    /// <summary>
    /// These are never played at speed; the countdown sets their normalized time from progress and
    /// samples them.
    /// </summary>
    public AnimationController.AnimationCollection.AnimationObject[] _countdownAnims;
    public AudioClipReference _countdownSound;

    public AnimationController.AnimationCollection.AnimationObject[] _disruptedAnims;
    public AudioClipReference _disruptedSound;

    public AnimationController.AnimationCollection.AnimationObject[] _completedAnims;
    public AudioClipReference _completedSound;

    /// <summary>
    /// When set, rumble strength follows _rumbleCurve evaluated at progress 0..1.
    /// </summary>
    public bool _countdownRumble;
    public float _maxRumble;
    public AnimationCurve _rumbleCurve;
    private ControllerRumbleEvent _controllerRumble;


    /// <summary>
    /// Handle of the current mounted clip, or -1 for none. PlayMountedSound halts it before
    /// starting another, so only one mounted sound plays at a time.
    /// </summary>
    protected int _activeClipId = -1;

    /// <summary>
    /// Set on activation and kept so the damage handler can be removed and the entity destroyed on
    /// completion; cleared when a reset finds the trigger empty.
    /// </summary>
    private Entity _triggerEntity;
    private bool _countingDown = false;
    private bool _inTrigger;

    /// <summary>
    /// Once true, exits are ignored, so the teardown in FinishBeaconCountdown triggers no reset or
    /// deregistration.
    /// </summary>
    private bool _isWarpedOut;

    public GameObject _warpBeaconBarSpawnPoint;

    /// <summary>
    /// Guards against starting a second countdown; ResetBeaconCountdown clears it.
    /// </summary>
    private Coroutine countdownCoroutine;


    public override void OnEntityTriggerEnter(Entity triggerEntity)
    {
        // Pairs with the deregistration on exit and in OnDestroy.
        triggerEntity.brain.RegisterContextTrigger(this);
        PlayEffects(_onEnterAnims, _onEnterSounds);
        _inTrigger = true;

        QueueEffects(_onEnterIdleAnims);
    }

    public override void OnEntityTriggerExit(Entity triggerEntity)
    {
        // After completion nothing is reset or replayed.
        if (_isWarpedOut)
        {
            return;
        }

        _inTrigger = false;
        triggerEntity.brain.DeRegisterContextTrigger(this);
        ReleaseContextTrigger(triggerEntity);

        // An exit during a countdown plays the disrupted effects through the reset instead of the
        // normal exit effects.
        if (_countingDown)
        {
            ResetBeaconCountdown();
        }
        else
        {
            PlayEffects(_onExitAnims, _onExitSounds);
            QueueEffects(_idleAnims);
        }
    }

    void OnDestroy()
    {
        // _triggerEntity is only non-null between activation and a reset that empties the trigger,
        // so this covers destruction mid-countdown.
        if (_triggerEntity != null)
        {
            _triggerEntity.brain.DeRegisterContextTrigger(this);
        }
    }

    protected override void ActivateTriggerInternal(Entity triggerEntity)
    {
        _triggerEntity = triggerEntity;
        // Removing before adding keeps a single handler even if the trigger is activated
        // repeatedly.
        triggerEntity.damage.OnTakeDamage -= ResetBeaconCountdown;
        triggerEntity.damage.OnTakeDamage += ResetBeaconCountdown;

        if (countdownCoroutine == null)
        {
            countdownCoroutine = StartCoroutine(BeaconCountdown());
        }
    }

    protected override void ReleaseTriggerInternal(Entity triggerEntity)
    {
        if (_countingDown)
        {
            ResetBeaconCountdown();
        }
    }

    /// <summary>
    /// Aborts the countdown: plays disrupted effects, queues the idle set that matches occupancy,
    /// stops coroutines and rumble, then restarts the countdown or releases the entity.
    /// </summary>
    private void ResetBeaconCountdown()
    {
        PlayEffects(_disruptedAnims, null, _disruptedSound);
        if (_inTrigger)
        {
            QueueEffects(_onEnterIdleAnims);
        }
        else
        {
            QueueEffects(_idleAnims);
        }

        // This also cancels any pending PlayMountedSoundAfterDelay started by QueueEffects.
        StopAllCoroutines();
        countdownCoroutine = null;

        if(_controllerRumble != null)
        {
            _controllerRumble.Recycle();
            _controllerRumble = null;
        }
        _countingDown = false;

        //We stopped the countdown, but we're still inside the trigger
        if (_inTrigger && _activeEntities.Count > 0)
        {
            if (countdownCoroutine == null)
            {
                countdownCoroutine = StartCoroutine(BeaconCountdown());
            }
        }
        else if(_triggerEntity != null)
        {
            // With nobody left, stop listening for damage so later hits on this entity no longer
            // reach this trigger.
            _triggerEntity.damage.OnTakeDamage -= ResetBeaconCountdown;
            _triggerEntity = null;

            //We're finished, hide the warp beacon bar
            EntityOverlayHUDController.Instance.HideWarpBeaconBar();
        }
    }

    private IEnumerator BeaconCountdown()
    {
        // Set first so exits and releases during the countdown go through the reset path.
        _countingDown = true;

        //Start countdown
        if (_countdownRumble)
        {
            _controllerRumble = ControllerRumbleEvent.NewObject();
            _controllerRumble.rumbleDuration = 0f;
            _controllerRumble.recurring = true;
            _controllerRumble.switchFrequencyLow = 100f;
            _controllerRumble.switchFrequencyHigh = 120f;
            InputManager.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(_controllerRumble);
        }

        foreach (AnimationController.AnimationCollection.AnimationObject a in _countdownAnims)
        {
            // Speed 0 freezes each clip so the normalized time set in the loop alone decides the
            // pose.
            a._animObj[AnimationUtilities.GetCachedName(a._animClip)].normalizedSpeed = 0f;
            a._animObj.Play(AnimationUtilities.GetCachedName(a._animClip));
        }

        PlayMountedSound(_countdownSound);

        float startTime = Time.time;

        // One iteration per frame until _timeToCountdown seconds have passed since startTime.
        while (Time.time < startTime + _timeToCountdown)
        {
            float percent = (Time.time - startTime) / _timeToCountdown;

            foreach (AnimationController.AnimationCollection.AnimationObject a in _countdownAnims)
            {
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].normalizedTime = percent;
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].enabled = true;
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].weight = 1f;
                a._animObj.Sample();
            }

            if(_controllerRumble != null)
            {
                _controllerRumble.startingLargeMotorIntensity = _rumbleCurve.Evaluate(percent);
                _controllerRumble.switchAmplitudeLow = _rumbleCurve.Evaluate(percent);
                _controllerRumble.switchAmplitudeHigh = _rumbleCurve.Evaluate(percent);
            }

            // A new effect with a 0.1 s lifetime is applied every frame, so the drag holds during
            // the countdown and wears off shortly after it stops.
            GunkStatusEffectData newStatusEffect = GunkStatusEffectData.NewObject();
            newStatusEffect._lifetime = 0.1f;
            newStatusEffect._effectDegree = _countdownDragModifier;
            newStatusEffect._gunkFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            newStatusEffect._gunkType = GunkTypes.Glob;
            _triggerEntity.damage.InflictStatusEffect(newStatusEffect);

            EntityOverlayHUDController.Instance.UpdateWarpBeaconBar(gameObject, percent);

            // Checked after this frame's updates; an exit that did not already reset still stops
            // the countdown here.
            if (!_inTrigger)
            {
                ResetBeaconCountdown();
                yield break;
            }

            yield return null;
        }

        if(_controllerRumble != null)
        {
            _controllerRumble.Recycle();
            _controllerRumble = null;
        }

        // Cleared before finishing so nothing treats the completed countdown as still running.
        _countingDown = false;
        FinishBeaconCountdown();
    }

    private void FinishBeaconCountdown()
    {
        // Completion: plays completed effects, flags the mission as warped out, raises the event,
        // removes the HUD bar and destroys the entity and the beacon.
        PlayEffects(_completedAnims, null, _completedSound);

        // Set before the entity is destroyed so OnEntityTriggerExit returns early.
        _isWarpedOut = true;
        MissionManager.Instance._isMissionCompleteWarpedOut = true;
        RaiseTriggeredEvent();

        //We're done, deregister the warp beacon bar
        EntityOverlayHUDController.Instance.DeregisterWarpBeaconBar();

        Destroy(_triggerEntity.gameObject);
        Destroy(gameObject);
    }

    private void PlayEffects(AnimationController.AnimationCollection.AnimationObject[] animsToPlay, AudioClipReference[] soundsToPlay = null, AudioClipCollection mountedSound = null)
    {
        // Starts each animation at once, replacing what its object was playing; one-shot sounds
        // play at this position and an optional mounted sound replaces the current one.
        foreach (AnimationController.AnimationCollection.AnimationObject anim in animsToPlay)
        {
            anim._animObj.Play(AnimationUtilities.GetCachedName(anim._animClip));
        }

        if (soundsToPlay != null)
        {
            foreach (AudioClipReference sound in soundsToPlay)
            {
                AudioSourceManager.PlayClipAtPoint(sound, transform.position);
            }
        }

        if (mountedSound != null)
        {
            PlayMountedSound(mountedSound);
        }
    }

    private void QueueEffects(AnimationController.AnimationCollection.AnimationObject[] animsToPlay, AudioClipReference[] soundsToPlay = null, AudioClipCollection mountedSound = null)
    {
        // Becomes the longest queued clip length, used to delay the sounds; with clips of 1.2 s
        // and 0.8 s the sounds wait 1.2 s.
        float longestClip = 0f;
        foreach (AnimationController.AnimationCollection.AnimationObject anim in animsToPlay)
        {
            // CompleteOthers waits for the animations already playing on that object to end before
            // this clip starts.
            anim._animObj.PlayQueued(AnimationUtilities.GetCachedName(anim._animClip), QueueMode.CompleteOthers);
            longestClip = anim._animClip.length > longestClip ? anim._animClip.length : longestClip;
        }

        if (soundsToPlay != null)
        {
            foreach (AudioClipReference sound in soundsToPlay)
            {
                AudioSourceManager.PlayClipAtPoint(sound, transform.position, longestClip);
            }
        }

        if (mountedSound != null)
        {
            StartCoroutine(PlayMountedSoundAfterDelay(mountedSound, longestClip));
        }
    }

    private IEnumerator PlayMountedSoundAfterDelay(AudioClipCollection mountedSound, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        PlayMountedSound(mountedSound);
    }

    private void PlayMountedSound(AudioClipCollection mountedSound)
    {
        // An empty collection plays nothing and leaves the current mounted clip running.
        if (mountedSound._sounds.Length == 0)
        {
            return;
        }

        if (_activeClipId != -1)
        {
            AudioSourceManager.HaltClip(_activeClipId, 0f);
        }

        _activeClipId = AudioSourceManager.PlayClipAtPoint(mountedSound, transform.position);
    }
}
