/*
 * Counts down while an entity stays in the zone, scrubbing the countdown anims by elapsed fraction
 * and slowing the entity with a short gunk effect each frame. Entering calls
 * ActivateTriggerInternal, which stores the entity, subscribes ResetBeaconCountdown to its damage
 * event and starts BeaconCountdown. Leaving or taking damage during the countdown runs
 * ResetBeaconCountdown, which plays the disrupted effects and stops every coroutine. When the time
 * runs out, _hasCompleted is set, the completed effects play, the triggered event is raised, and
 * FinishBeaconCountdown destroys this object after the longest completed clip. _countingDown
 * decides whether an exit is a disruption or a plain exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot variant: entering starts the countdown directly. After completion it ignores the zone,
/// waits for the completed anims, then destroys only itself.
/// </summary>
public class CountdownTrigger : ContextTrigger {

    /// <summary>
    /// Seconds the entity must stay inside; the elapsed fraction of this drives the countdown anims
    /// each frame.
    /// </summary>
    public float _timeToCountdown = 5f;
    /// <summary>
    /// Used as the gunk effect degree on every frame of the countdown; only values above zero apply
    /// it.
    /// </summary>
    public float _countdownDragModifier = 1f;

    public AnimationController.AnimationCollection.AnimationObject[] _idleAnims;

    public AnimationController.AnimationCollection.AnimationObject[] _onEnterAnims;
    public AudioClipReference[] _onEnterSounds;
    public AnimationController.AnimationCollection.AnimationObject[] _onEnterIdleAnims;

    public AnimationController.AnimationCollection.AnimationObject[] _onExitAnims;
    public AudioClipReference[] _onExitSounds;

    public AnimationController.AnimationCollection.AnimationObject[] _countdownAnims;
    public AudioClipReference _countdownSound;

    public AnimationController.AnimationCollection.AnimationObject[] _disruptedAnims;
    public AudioClipReference _disruptedSound;

    public AnimationController.AnimationCollection.AnimationObject[] _completedAnims;
    public AudioClipReference _completedSound;
    
    /// <summary>
    /// Id returned for the current mounted sound; -1 until the first mounted sound plays.
    /// </summary>
    protected int _activeClipId = -1;

    private Entity _triggerEntity;
    /// <summary>
    /// True only while the BeaconCountdown loop runs; exits read it to choose disrupted or plain
    /// exit effects.
    /// </summary>
    private bool _countingDown = false;
    private bool _hasCompleted;

    void OnDestroy()
    {
        if (_triggerEntity != null)
        {
            // Removes the damage handler if this is destroyed while an entity is still subscribed.
            _triggerEntity.damage.OnTakeDamage -= ResetBeaconCountdown;
        }
    }

    public override void OnEntityTriggerEnter(Entity triggerEntity)
    {
        if (_hasCompleted)
        {
            return;
        }

        // Calling the activation here means entering the zone starts the countdown at once.
        ActivateTriggerInternal(triggerEntity);

        PlayEffects(_onEnterAnims, _onEnterSounds);

        // Queued with CompleteOthers, so the idle anims follow once the enter anims finish.
        QueueEffects(_onEnterIdleAnims);
    }

    public override void OnEntityTriggerExit(Entity triggerEntity)
    {
        if (_hasCompleted)
        {
            return;
        }

        // Leaving mid-countdown counts as a disruption; otherwise the exit effects play and the
        // idle anims queue after them.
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

    protected override void ActivateTriggerInternal(Entity triggerEntity)
    {
        _triggerEntity = triggerEntity;
        triggerEntity.damage.OnTakeDamage += ResetBeaconCountdown;

        // There is no guard here, so every entry starts another countdown coroutine.
        StartCoroutine(BeaconCountdown());
    }

    private void ResetBeaconCountdown()
    {
        // Unsubscribed on every reset; re-entering subscribes again in ActivateTriggerInternal.
        if (_triggerEntity != null)
        {
            _triggerEntity.damage.OnTakeDamage -= ResetBeaconCountdown;
            _triggerEntity = null;
        }

        // The disrupted sound is played at once as the mounted clip, replacing the countdown
        // sound, so StopAllCoroutines below does not cut it off.
        PlayEffects(_disruptedAnims, null, _disruptedSound);
        QueueEffects(_idleAnims);

        // This stops the countdown and any delayed mounted sound.
        StopAllCoroutines();

        _countingDown = false;
    }

    private IEnumerator BeaconCountdown()
    {
        _countingDown = true;

        //Start countdown
        foreach (AnimationController.AnimationCollection.AnimationObject a in _countdownAnims)
        {
            // Speed zero stops the clip from advancing by itself; the loop scrubs it through
            // normalizedTime and Sample.
            a._animObj[AnimationUtilities.GetCachedName(a._animClip)].normalizedSpeed = 0f;
            a._animObj.Play(AnimationUtilities.GetCachedName(a._animClip));
        }

        // The countdown sound becomes the single mounted clip, halting any earlier one.
        PlayMountedSound(_countdownSound);

        float startTime = Time.time;

        while (Time.time < startTime + _timeToCountdown)
        {
            // With _timeToCountdown 5 and 2 s elapsed this is 0.4. A zero countdown time skips
            // straight to completion.
            float percent = (Time.time - startTime) / _timeToCountdown;

            foreach (AnimationController.AnimationCollection.AnimationObject a in _countdownAnims)
            {
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].normalizedTime = percent;
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].enabled = true;
                a._animObj[AnimationUtilities.GetCachedName(a._animClip)].weight = 1f;
                a._animObj.Sample();
            }

            // A zero or negative modifier applies no drag at all.
            if(_countdownDragModifier > 0f)
            {
                GunkStatusEffectData newStatusEffect = GunkStatusEffectData.NewObject();
                // The 0.1 s effect is reapplied every frame, so the drag wears off shortly after
                // the loop stops.
                newStatusEffect._lifetime = 0.1f;
                newStatusEffect._effectDegree = _countdownDragModifier;
                newStatusEffect._gunkFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                newStatusEffect._gunkType = GunkTypes.Glob;
                _triggerEntity.damage.InflictStatusEffect(newStatusEffect);
            }

            // Resumes next frame, so the anims and drag update once per frame.
            yield return null;
        }

        _countingDown = false;
        // Unsubscribed before the completion wait, so damage taken then cannot reset the trigger.
        _triggerEntity.damage.OnTakeDamage -= ResetBeaconCountdown;
        // Set before the completion wait so that enter and exit events during it do nothing.
        _hasCompleted = true;

        // With _hasCompleted set no exit reaches ResetBeaconCountdown, so nothing calls
        // StopAllCoroutines and this wait runs through to the destroy.
        StartCoroutine(FinishBeaconCountdown());
    }
    
    private IEnumerator FinishBeaconCountdown()
    {
        PlayEffects(_completedAnims, null, _completedSound);
        RaiseTriggeredEvent();

        //We need to wait for the longest clip to finish playing to destroy the object
        float duration = 0;
        // Waits for the longest completed clip; clips of 0.5 s and 1.2 s give 1.2 s. An empty
        // array destroys after zero seconds.
        for (int i = 0; i < _completedAnims.Length; i++)
        {
            if (_completedAnims[i]._animClip.length > duration)
            {
                duration = _completedAnims[i]._animClip.length;
            }
        }

        yield return new WaitForSeconds(duration);
        
        // Only this trigger is destroyed; the entity is left in place.
        Destroy(gameObject);
    }

    private void PlayEffects(AnimationController.AnimationCollection.AnimationObject[] animsToPlay, AudioClipReference[] soundsToPlay = null, AudioClipCollection mountedSound = null)
    {
        // Every anim array passed here must be non-null, even when empty.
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
        float longestClip = 0f;
        foreach (AnimationController.AnimationCollection.AnimationObject anim in animsToPlay)
        {
            // CompleteOthers starts each clip after the animations already playing on that object
            // finish.
            anim._animObj.PlayQueued(AnimationUtilities.GetCachedName(anim._animClip), QueueMode.CompleteOthers);
            // Sounds are delayed by the longest queued clip; clips of 0.5 s and 1.2 s give a 1.2 s
            // delay.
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
            // Run as a coroutine, so a reset's StopAllCoroutines cancels a sound still waiting.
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

        // Only one mounted clip plays at a time; the previous one is halted before the new one
        // starts.
        if (_activeClipId != -1)
        {
            AudioSourceManager.HaltClip(_activeClipId, 0f);
        }

        _activeClipId = AudioSourceManager.PlayClipAtPoint(mountedSound, transform.position);
    }
}
