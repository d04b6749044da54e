using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// Drives a weapon's muzzle effects. Each effect type maps to at most one inspector entry, and the
/// entry is looked up by its enum value.
/// </summary>
public class MuzzleScript : MonoBehaviour, IWeaponMuzzleEffect
{
    [System.Serializable()]
    public class MuzzleEffect
    {
        public MuzzleEffectType EffectType;

        public tk2DAnimationHooks MuzzleSpriteTK2D;
        public Animation MuzzleAnim;
        public AnimationClip MuzzleAnimClip;

        public List<ParticleSystem> AddedMuzzleParticles = new List<ParticleSystem>();

        public ParticleSystem MuzzleParticles;
        public bool clampOnRaycast;
        public LayerMask clampMask;
        public float maskClampDist;
        public ParticleSystem[] scaledEmissionParticles;

        public Vector3 WorldSpaceEffectPositionOffset;
        public GameObject WorldSpaceEffect;

        public AudioSourceClipReference AudioToPlay;
        public bool _useConstantSoundPitch;
        public bool _isChargeSound;

        /// <summary>
        /// Filled on first request and cached from then on. It stays null while MuzzleParticles is
        /// unset.
        /// </summary>
        private ParticleSystem[] _muzzleParticlesChildParticles;
        [HideInInspector]
        public int _clampRoutineID;
        public ParticleSystem[] GetMuzzleParticlesChildParticles() {
            if (MuzzleParticles != null && _muzzleParticlesChildParticles == null) {
                _muzzleParticlesChildParticles = MuzzleParticles.GetComponentsInChildren<ParticleSystem>();
            }
            return _muzzleParticlesChildParticles;
        }
    }
    
    public enum MuzzleEffectType {
        OnFire,
        OnChargeStart,
        OnChargeLoop,
        OnChargeEndSmall,
        OnChargeEndLarge,

        OnBurstCooldownStart,
        OnBurstCooldownEnd,
    }

    public enum EffectSyncing {
        StartOnEachShot,
        StartOnEachBurst,
        StartOnTrigger
    }

    public EffectSyncing SpriteSyncing = EffectSyncing.StartOnEachShot;

    public List<MuzzleEffect> MuzzleEffects;

    /// <summary>
    /// Keyed by (int)MuzzleEffectType and filled once in Awake. Later edits to MuzzleEffects are
    /// not picked up.
    /// </summary>
    private Dictionary<int, MuzzleEffect> _muzzleEffectCollection = new Dictionary<int, MuzzleEffect>();

    private float _chargePitch = 1f;

    private void Awake() {
        RegisterMuzzleEffects();
    }

    private void Start() {
        //Note: Must run in Start to work
        SetupMuzzleEffect(MuzzleEffectType.OnFire);
        // OnChargeLoop and the burst cooldown types are not prepared here, so their sprites keep
        // their scene visibility.
        SetupMuzzleEffect(MuzzleEffectType.OnChargeStart);
        SetupMuzzleEffect(MuzzleEffectType.OnChargeEndLarge);
        SetupMuzzleEffect(MuzzleEffectType.OnChargeEndSmall);
    }

    /// <summary>
    /// Creates a hashed collection of the muzzle effects whose keys reference the enum type casted to an int
    /// </summary>
    private void RegisterMuzzleEffects() {
        for (int i = 0; i < MuzzleEffects.Count; i++) {
            int effectTypeInt = (int)MuzzleEffects[i].EffectType;

            // If two entries share a type, the first one in the list wins and later ones are
            // ignored.
            if (!_muzzleEffectCollection.ContainsKey(effectTypeInt)) {
                _muzzleEffectCollection.Add(effectTypeInt, MuzzleEffects[i]);
            }
        }
    }

    /// <summary>
    /// Hides the sprite until it is first played and makes it hide again each time its animation
    /// finishes.
    /// </summary>
    private void SetupMuzzleEffect(MuzzleEffectType effectType) {
        if (_muzzleEffectCollection.ContainsKey((int)effectType) && _muzzleEffectCollection[(int)effectType].MuzzleSpriteTK2D != null) {
            _muzzleEffectCollection[(int)effectType].MuzzleSpriteTK2D.SetVisible(false);
            _muzzleEffectCollection[(int)effectType].MuzzleSpriteTK2D.hideSpriteWhenFinished = true;
        }
    }

    /// <summary>
    /// Plays an the muzzle effects as defined by the specified effect type setup in the inspector
    /// </summary>
    /// <param name="effectType">The effect to play</param>
    /// <param name="duration">The duration that can be specified to sync up the effect/</param>
    private void PlayMuzzleEffect(MuzzleEffectType effectType, float? duration = null) {
        if (!_muzzleEffectCollection.ContainsKey((int)effectType)) {
            return;
        }

        MuzzleEffect muzzleEffect = _muzzleEffectCollection[(int)effectType];

        if (muzzleEffect.MuzzleSpriteTK2D != null) {
            muzzleEffect.MuzzleSpriteTK2D.SetRandomAnimation();
        }

        if (muzzleEffect.MuzzleAnim != null) {
            if (muzzleEffect.MuzzleAnimClip != null) {
                if (duration.HasValue) {
                    // Stretches the clip to fill the requested duration. For example, a 0.5 s clip
                    // with a duration of 0.25 s plays at speed 2.
                    muzzleEffect.MuzzleAnim[muzzleEffect.MuzzleAnimClip.GetCachedName()].speed = muzzleEffect.MuzzleAnimClip.length / duration.Value;
                }
                // Rewinds the clip so that a replay restarts from the beginning even while it is
                // still running.
                muzzleEffect.MuzzleAnim[muzzleEffect.MuzzleAnimClip.GetCachedName()].normalizedTime = 0;
                muzzleEffect.MuzzleAnim.Play(muzzleEffect.MuzzleAnimClip.GetCachedName());
            }
            else {
                muzzleEffect.MuzzleAnim.Play();
            }
        }

        if (muzzleEffect.MuzzleParticles != null) {
            if (duration.HasValue) {
                ParticleSystem[] childParticleSystems = muzzleEffect.GetMuzzleParticlesChildParticles();
                for (int i = 0; i < childParticleSystems.Length; i++) {
                    // Each child system's own duration is scaled the same way. For example, 2 s
                    // over a 1 s duration gives a playback speed of 2.
                    childParticleSystems[i].playbackSpeed = childParticleSystems[i].duration / duration.Value;
                }
            }
            // Clear(true) also removes live particles in the children, so each play starts from an
            // empty system.
            muzzleEffect.MuzzleParticles.Clear(true);
            muzzleEffect.MuzzleParticles.Play();
        }
        if (muzzleEffect.clampOnRaycast) {
            // Only one clamp routine runs per effect. The previous one is stopped before a new one
            // starts.
            CoroutineManager.Instance.StopCoroutine(muzzleEffect._clampRoutineID, this);
            muzzleEffect._clampRoutineID = CoroutineManager.Instance.StartCoroutine(ClampMuzzleEffect(muzzleEffect), this);
        }
        if (muzzleEffect.WorldSpaceEffect != null) {
            // The pooled prefab keeps its own authored rotation, applied on top of the muzzle's
            // rotation.
            gameObject.InstantiatePooled(muzzleEffect.WorldSpaceEffect, transform.position + muzzleEffect.WorldSpaceEffectPositionOffset, transform.rotation * Quaternion.Euler(muzzleEffect.WorldSpaceEffect.transform.rotation.eulerAngles));
        }

        // Charge sounds are skipped here. PlayChargeSound and EndChargeSound drive them.
        if (muzzleEffect.AudioToPlay != null && !muzzleEffect._isChargeSound) {
            if (duration.HasValue && muzzleEffect.AudioToPlay.clipCollection.currClip != null) {
                // The pitch fits the clip to the duration. For example, a 1 s clip over 2 s gives
                // pitch 0.5.
                muzzleEffect.AudioToPlay.pitch = muzzleEffect._useConstantSoundPitch ? 1 : (muzzleEffect.AudioToPlay.clipCollection.currClip.length / duration.Value);
                if (muzzleEffect.EffectType == MuzzleEffectType.OnChargeStart) {
                    // The pitch is stored so that the following OnChargeLoop sound matches the
                    // charge-up pitch.
                    _chargePitch = muzzleEffect.AudioToPlay.pitch;
                }
            }
            else if(muzzleEffect.EffectType == MuzzleEffectType.OnChargeLoop) {
                muzzleEffect.AudioToPlay.pitch = _chargePitch;
            }
            muzzleEffect.AudioToPlay.Play();
        }

        PlayAddedMuzzleParticles(effectType);
    }

    /// <summary>
    /// Runs every frame until stopped. It stretches the particle object along z so the effect ends
    /// at the first hit on clampMask, or at maskClampDist when nothing is hit.
    /// </summary>
    System.Collections.IEnumerator ClampMuzzleEffect(MuzzleEffect effect) {
        while (true) {
            Ray clampRay = new Ray(transform.position, transform.forward);
            float clampDist = effect.maskClampDist;
            RaycastHit hitInfo;
            if (Physics.Raycast(clampRay, out hitInfo, clampDist, effect.clampMask)) {
                clampDist = (hitInfo.point - transform.position).magnitude;
            }
            Vector3 scale = transform.localScale;
            // Converts the world distance into local scale. For example, a distance of 6 with a
            // world z scale of 2 gives a local z of 3.
            scale.z = clampDist / transform.lossyScale.z;
            // Keeps the z scale above zero when the hit point sits at the muzzle itself.
            if (scale.z < Mathf.Epsilon) {
                scale.z = Mathf.Epsilon;
            }
            effect.MuzzleParticles.transform.localScale = scale;
            for (int i = 0; i < effect.scaledEmissionParticles.Length; i++) {
                // The emission rate follows the distance, so a longer effect emits more. For
                // example, 8 units gives 8 per second.
                effect.scaledEmissionParticles[i].emissionRate = clampDist;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Stops the muzzle effects as defined by the specified effect type setup in the inspector
    /// </summary>
    /// <param name="effectType">The effect to stop</param>
    private void StopMuzzleEffect(MuzzleEffectType effectType) {
        if (!_muzzleEffectCollection.ContainsKey((int)effectType)) {
            return;
        }

        MuzzleEffect muzzleEffect = _muzzleEffectCollection[(int)effectType];

        if (muzzleEffect.MuzzleSpriteTK2D != null) {
            muzzleEffect.MuzzleSpriteTK2D.Stop();
            muzzleEffect.MuzzleSpriteTK2D.SetVisible(false);
        }

        if (muzzleEffect.MuzzleAnim != null) {
            // Jumps the default clip to its end instead of calling Stop. This uses
            // MuzzleAnim.clip, not MuzzleAnimClip.
            muzzleEffect.MuzzleAnim[muzzleEffect.MuzzleAnim.clip.name].normalizedTime = 1f;
        }

        if (muzzleEffect.MuzzleParticles != null) {
            muzzleEffect.MuzzleParticles.Stop();
        }

        if (muzzleEffect.clampOnRaycast) {
            CoroutineManager.Instance.StopCoroutine(muzzleEffect._clampRoutineID, this);
            // -1 marks that no clamp routine is running.
            muzzleEffect._clampRoutineID = -1;
        }

        // Charge sounds are left playing here. EndChargeSound stops them.
        if (muzzleEffect.AudioToPlay != null && !muzzleEffect._isChargeSound) {
            muzzleEffect.AudioToPlay.Stop();
        }

        for (int i = 0; i < muzzleEffect.AddedMuzzleParticles.Count; i++) {
            muzzleEffect.AddedMuzzleParticles[i].Stop();
        }
    }

    void Update() {
        // Keep the muzzle upright while preserving its forward direction.
        Vector3 worldFwd = transform.forward;
        transform.up = Vector3.up;
        // Forward must be assigned last, because setting up also rotates forward. Doing both
        // removes any roll around the aim direction.
        transform.forward = worldFwd;
    }

    private void PlayAddedMuzzleParticles(MuzzleEffectType effectType) {
        if (!_muzzleEffectCollection.ContainsKey((int)effectType)) {
            return;
        }

        MuzzleEffect muzzleEffect = _muzzleEffectCollection[(int)effectType];

        for (int i = 0; i < muzzleEffect.AddedMuzzleParticles.Count; i++) {
            muzzleEffect.AddedMuzzleParticles[i].Play();
        }
    }

    public void OnDestroy() {
        // Skipped while quitting, because the coroutine manager may already be gone.
        if(!ApplicationStatusManager.ApplicationHasQuit && CoroutineManager.Exists) {
            CoroutineManager.Instance.StopAllCoroutines(this);
        }
    }

    /// <summary> Starts the effects for the charging effect </summary>
    public void StartCharging(float? chargeDurationBeforeLoop = null) {
        // Reactivates the children that EndCharge may have hidden.
        SetAnimationsVisible(true);
        PlayMuzzleEffect(MuzzleEffectType.OnChargeStart, chargeDurationBeforeLoop);
    }

    public void StartChargeLoop() {
        //Stop in case the charge loop was started before the charge prep effect finished
        StopMuzzleEffect(MuzzleEffectType.OnChargeStart);

        PlayMuzzleEffect(MuzzleEffectType.OnChargeLoop);
    }

    /// <summary> Ends the charge effects and plays the effect indicating that the weapon is fully charged </summary>            
    public void EndCharge(bool useLargeEndChargeEffect = true, bool hideChargeEffect = false) {
        // Every charge-related effect is stopped first, so only the chosen end effect is left
        // playing.
        StopMuzzleEffect(MuzzleEffectType.OnFire);
        StopMuzzleEffect(MuzzleEffectType.OnChargeStart);
        StopMuzzleEffect(MuzzleEffectType.OnChargeLoop);
        StopMuzzleEffect(MuzzleEffectType.OnChargeEndLarge);
        StopMuzzleEffect(MuzzleEffectType.OnChargeEndSmall);
        if (hideChargeEffect) {
            SetAnimationsVisible(false);
        }
        else {
            PlayMuzzleEffect(useLargeEndChargeEffect ? MuzzleEffectType.OnChargeEndLarge : MuzzleEffectType.OnChargeEndSmall);
        }
    }

    public void PlayChargeSound(float chargeDuration) {
        // This applies to every effect that has audio, not only those marked as charge sounds.
        foreach (KeyValuePair<int, MuzzleEffect> effect in _muzzleEffectCollection) {
            MuzzleEffect currentMuzzleEffect = _muzzleEffectCollection[effect.Key];
            if (currentMuzzleEffect != null && currentMuzzleEffect.AudioToPlay != null) {
                // A charge duration of 0 or less falls back to pitch 1. Otherwise the clip is
                // fitted to the duration, e.g. a 3 s clip over 1.5 s gives pitch 2.
                currentMuzzleEffect.AudioToPlay.pitch = chargeDuration > 0 ? (currentMuzzleEffect.AudioToPlay.clipCollection.currClip.length / chargeDuration) : 1f;
                currentMuzzleEffect.AudioToPlay.Play();
            }
        }
    }

    public void EndChargeSound() {
        foreach (KeyValuePair<int, MuzzleEffect> effect in _muzzleEffectCollection) {
            MuzzleEffect currentMuzzleEffect = _muzzleEffectCollection[effect.Key];
            if (currentMuzzleEffect != null && currentMuzzleEffect.AudioToPlay != null) {
                currentMuzzleEffect.AudioToPlay.Stop();
            }
        }
    }

    /// <summary> When a shot is fired the associating muzzle effect will be played along with the according sound effects. </summary>            
    public void ShotFiredFromMuzzle(bool initialShot, bool firstShotInBurst) {
        //Note: We always play the effect if sync mode = Start of burst because it might be synced to a burst cooldown effect being played and a single shot burst weapon
        if (SpriteSyncing == EffectSyncing.StartOnEachShot || (SpriteSyncing == EffectSyncing.StartOnEachBurst && firstShotInBurst) || (SpriteSyncing == EffectSyncing.StartOnTrigger && initialShot)) {
            PlayMuzzleEffect(MuzzleEffectType.OnFire);
        }
    }

    /// <summary> Returns the muzzle effect for the specified effect type if it exists. </summary>
    public MuzzleEffect GetMuzzleEffect(MuzzleEffectType effectType) {
        if (_muzzleEffectCollection.ContainsKey((int)effectType)) {
            return _muzzleEffectCollection[(int)effectType];
        }
        return null;
    }

    /// <summary> Halts any ongoing firing muzzle effects </summary>
    public void HaltMuzzleFireEffects() {
        StopMuzzleEffect(MuzzleEffectType.OnFire);
    }

    /// <summary> Starts the burst cooldown effects that are played when the queued burst timer is started from the player firing after the max burst shot have been fired </summary>
    public void StartBoostCooldown(float? cooldownDuration) {
        // A supplied duration stretches the cooldown effect to match the burst timer.
        PlayMuzzleEffect(MuzzleEffectType.OnBurstCooldownStart, cooldownDuration);
    }

    /// <summary> Ends the burst cooldown effects that are played when the after the max burst shot have been fired and do not start the next burst timer </summary>
    public void EndBoostCooldown() {
        PlayMuzzleEffect(MuzzleEffectType.OnBurstCooldownEnd);
    }

    /// <summary> Toggles whether or not the animation objects are active. </summary>
    private void SetAnimationsVisible(bool isVisible) {
        // Toggles every direct child of the muzzle, whatever it contains.
        for (int i = 0; i < transform.childCount; i++) {
            GameObject childObj = transform.GetChild(i).gameObject;
            if (childObj != null)
                childObj.SetActive(isVisible);
        }
    }
}
