/*
 * Runs the burning status on one entity. ApplyStatusEffect stores or merges each incoming
 * FireStatusEffectData. On the first instance it also tints the body through its
 * BodyAnimationSequencer, spawns pooled particles on sockets and starts sounds. UpdateStatusEffect
 * is called repeatedly: once per tick it adds up a percent-of-maximum-health burn and deals it as
 * one DamageInfo, then recycles expired instances and, on the update that empties the active list,
 * undoes the visuals and sounds. OnCollisionNotification passes the strongest burn to a non-player
 * entity that was hit hard enough. The active list is the state everything shares, and its count
 * decides whether setup or teardown runs.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;

public class FireStatusEffect : IStatusEffectHandler
{
    List<FireStatusEffectData> _activeEffects = new List<FireStatusEffectData>();
    /// <summary>
    /// Holds instances found expired during a tick so they are removed after the loop over
    /// _activeEffects ends, rather than changing that list while it is being walked.
    /// </summary>
    List<FireStatusEffectData> _expiredEffects = new List<FireStatusEffectData>();
    /// <summary>
    /// Added to the body on the first fire and kept afterwards; later fires replay this same
    /// component and teardown only stops it.
    /// </summary>
    AudioSourceClipReference _loopingSound;  

    const float _kBurnTickRate = 1.0f;
    const float _kMinFireSpreadImpactMagnitude = 15.0f;
    /// <summary>
    /// Set to true whenever a new instance is stored, so the next burn damage is sent without
    /// _ignoreSecondaryGaugeCharge and every later tick is sent with it.
    /// </summary>
    bool _isFirstDamageTick;
    const float _kDesaturateValue = 0.4f;

    private StatusEffectProperties _loadedProperties;
    /// <summary>
    /// Starts at -1, so the first update with Time.time above zero passes the one-second check and
    /// burns at once.
    /// </summary>
    private float _timeOfLastBurnTick = -1.0f;

    private BodyAnimationSequencer _animationSequencer;
    /// <summary>
    /// Captured when burning starts and faded back to at teardown.
    /// </summary>
    protected Color _oldStatusColor;
    protected Color _oldStatusOutlineColor;
    /// <summary>
    /// Filled by index alongside _spawnedEffects: effect i was spawned on socket i, and
    /// ReapplyActiveEffects relies on that pairing.
    /// </summary>
    List<Socket> _spawnedEffectSockets = new List<Socket>();
    List<GameObject> _spawnedEffects = new List<GameObject>();

    public StatusEffectProperties _properties
    {
        get { return _loadedProperties; }
        set { _loadedProperties = value; }
    }

    public GameObject _statusEffectOriginator
    {
        get;
        private set;
    }

    public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
    {
        FireStatusEffectData typedNewEffect = newEffect as FireStatusEffectData;
        // Tag bonuses raise the burn rate; the lifetime scalar touches only _lifetime, so a 4 s
        // effect with _lifetimeScalar 1.5 lasts 6 s.
        typedNewEffect.ModifyImpactPerTag(entity);
        typedNewEffect._lifetime *= _properties._lifetimeScalar;
        // Overwritten on every application, merged ones included, so later burn damage credits the
        // most recent originator.
        _statusEffectOriginator = typedNewEffect._statusEffectOriginator;

        // Setup runs only when nothing is burning yet; further applications skip the visuals,
        // particles and sounds.
        if (_activeEffects.Count < 1)
        {
            // Only the first matching socket is used; with no socket _animationSequencer stays
            // null, because teardown resets it to null.
            foreach (Socket socket in entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer))
            {
                _animationSequencer = socket.GetComponent<BodyAnimationSequencer>();
                break;
            }
            if (_animationSequencer)
            {
                // The current colors are saved before they are replaced so teardown can fade back
                // to them.
                _oldStatusColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusColor");
                _oldStatusOutlineColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusOutlineColor");

                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusColor", ColorManager.GetColorForState("FlamingEnemy"), 0.15f);
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusOutlineColor", ColorManager.GetColorForState("FlamingEnemyOutline"), 0.15f);
                _animationSequencer.SetActiveTextureSetStateFloatProperty("StatusDesaturateDegree", _kDesaturateValue, 0.15f);
            }

            if (_properties._spawnedEffect != null)
            {
                // One pooled effect is spawned per matching socket, parented to it with unit local
                // scale so it moves with that socket.
                _spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);

                for (int i = 0; i < _spawnedEffectSockets.Count; i++)
                {
                    _spawnedEffects.Add(((GameObject)entity.gameObject).InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
                    _spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
                    _spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
                }
            }

            GenericStautsEffectSounds statusEffectSFXCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
            if (statusEffectSFXCollection != null)
            {
                statusEffectSFXCollection.PlayStatusEffectSound(StatusEffects.Fire, GenericStautsEffectSounds.SFXTypes.OnInflict, entity.body.position);

                // The component is created only once and reused, so repeated fires never stack
                // audio components on the body.
                if (!_loopingSound)
                {
                    AudioClipReference loopingClip = statusEffectSFXCollection.GetStatusEffectSound(StatusEffects.Fire, GenericStautsEffectSounds.SFXTypes.InflictLoop);
                    if (loopingClip != null)
                    {
                        _loopingSound = entity.body.gameObject.AddComponent<AudioSourceClipReference>();

                        _loopingSound.clip =  loopingClip;
                    }
                }

                if (_loopingSound)
                {
                    _loopingSound.Play();
                }
            }
        }

        // A new instance is kept separately when the list is empty or several are allowed;
        // otherwise it is folded into the first instance.
        if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed)
        {
            _activeEffects.Add(typedNewEffect);
            _isFirstDamageTick = true;

            if (entity is PlayerEntity)
            {
                PlayerHUDController.Instance.AddStatusEffectWarning(StatusEffects.Fire);
            }
        }
        else
        {
            // IncorporateAddedEffectInstance recycles typedNewEffect, so it must not be used after
            // this call.
            _activeEffects[0].IncorporateAddedEffectInstance(typedNewEffect);
        }
    }

    public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
    {
        // Because of this return, the teardown below runs only on the update that empties the
        // list, not on every update after it.
        if (_activeEffects.Count < 1)
        {
            return;
        }

        float burnDamageToApply = 0;
        // Expiry is checked only inside a tick, so an instance can outlast its lifetime by up to
        // one tick. Example: maximumHealth 200 with live instances at 0.02 and 0.05 gives 200 ×
        // 0.07 × 1 = 14 damage.
        if (Time.time - _timeOfLastBurnTick > _kBurnTickRate)
        {
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].CheckExpired())
                {
                    _expiredEffects.Add(_activeEffects[i]);
                    continue;
                }
                burnDamageToApply += inflictedObj.damage.maximumHealth * _activeEffects[i]._percentHealthDamagePerSecond * _kBurnTickRate;
            }

            _timeOfLastBurnTick = Time.time;
        }

        // Between ticks the sum stays 0, so damage is dealt at most once per tick and not at all
        // on a tick where every instance expired.
        if (burnDamageToApply > 0.0f)
        {
            DamageInfo burnDamage = GenerateStubDamageInfo();
            burnDamage._damageValue = burnDamageToApply;
            burnDamage._damageDealingObject = _statusEffectOriginator;
            burnDamage._ignoreSecondaryGaugeCharge = !_isFirstDamageTick;
            _isFirstDamageTick = false;

            inflictedObj.damage.DealDamage(burnDamage);
        }

        // Expired instances are recycled and then removed from the active list by reference.
        for (int i = 0; i < _expiredEffects.Count; i++)
        {
            FireStatusEffectData.Recycle(_expiredEffects[i]);
            _activeEffects.Remove(_expiredEffects[i]);
        }
        _expiredEffects.Clear();

        if (_activeEffects.Count < 1)
        {
            for (int i = 0; i < _spawnedEffects.Count; i++)
            {
                // Each spawned effect is told to end through its ParticleKillTriggered component
                // and detached from its socket before the list is cleared.
                _spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
                _spawnedEffects[i].transform.parent = null;
            }
            _spawnedEffects.Clear();

            if (_animationSequencer)
            {
                // Fades back over 0.35 s; clearing the reference makes the next first application
                // look the sequencer up again.
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusColor", _oldStatusColor, 0.35f);
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusOutlineColor", _oldStatusOutlineColor, 0.35f);
                _animationSequencer.SetActiveTextureSetStateFloatProperty("StatusDesaturateDegree", 0, 0.35f);
                _animationSequencer = null;
            }

            GenericStautsEffectSounds statusEffectSFXCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
            if (statusEffectSFXCollection != null)
            {
                statusEffectSFXCollection.PlayStatusEffectSound(StatusEffects.Fire, GenericStautsEffectSounds.SFXTypes.InflictEnd, inflictedObj.body.position);
            }

            if (_loopingSound)
            {
                _loopingSound.Stop();
            }

            if (inflictedObj is PlayerEntity && _activeEffects.Count == 0)
            {
                PlayerHUDController.Instance.RemoveStatusEffectWarning(StatusEffects.Fire);
            }
        }
    }

    public void RemoveStatusEffect(Entity inflictedObj)
    {
        // Zeroing lifetimes makes each instance expire once time passes its start, so the next
        // burn tick recycles them and runs the usual teardown; nothing is cleared here.
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            _activeEffects[i].ResetLifetime();
        }
    }

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
        if (_activeEffects.Count > 0)
        {
            DamageCollider otherDamageCollider = otherCollider.GetComponent<DamageCollider>();
            // The hit entity is reached through the DamageCollider's socket, body module and
            // entity; any null link leaves hitEntity null and nothing spreads.
            Entity hitEntity = otherDamageCollider   != null                    && 
                               otherDamageCollider.socket != null               && 
                               otherDamageCollider.socket.bodyModule != null    &&
                               otherDamageCollider.socket.bodyModule.entity != null ? otherDamageCollider.socket.bodyModule.entity : null;

            // Spreading needs a burning source, a target not tagged "player" and an impact above
            // 15.
            if (hitEntity != null && !hitEntity.gameObject.CheckTag("player") && impactMagnitude > _kMinFireSpreadImpactMagnitude)
            {
                DamageInfo burnDamage = GenerateStubDamageInfo();
                float highestBurnPercentDamagePerSecond = 0;
                int highestBurnIndex = 0;
                // Picks the highest burn rate; a tie keeps the earlier instance, and if no rate is
                // above zero index 0 is used.
                for (int i = 0; i < _activeEffects.Count; i++)
                {
                    if (_activeEffects[i]._percentHealthDamagePerSecond > highestBurnPercentDamagePerSecond)
                    {
                        highestBurnPercentDamagePerSecond = _activeEffects[i]._percentHealthDamagePerSecond;
                        highestBurnIndex = i;
                    }
                }

                FireStatusEffectData newStatusEffect = FireStatusEffectData.NewObject();
                newStatusEffect._percentHealthDamagePerSecond = _activeEffects[highestBurnIndex]._percentHealthDamagePerSecond;
                // The copy takes the source's full lifetime, not its remaining time, and an
                // inflict chance of 1.
                newStatusEffect._lifetime = _activeEffects[highestBurnIndex]._lifetime;
                newStatusEffect._inflictChance = 1.0f;

                burnDamage._statusEffects.Add(newStatusEffect);
                // The burn reaches the target as a status effect carried by the DamageInfo, so its
                // own damage handling decides whether to apply it.
                hitEntity.damage.DealDamage(burnDamage);
            }
        }
    }

    private DamageInfo GenerateStubDamageInfo()
    {
        DamageInfo stubInfo = DamageInfo.NewObject();
        // A random id is drawn for each DamageInfo this handler builds.
        stubInfo._damageID = Random.Range(0, int.MaxValue);
        // Every burn DamageInfo is marked Fire and Sustained, undirected, with overflow off.
        stubInfo._damageTypes.Add(DamageTypes.Fire);
        stubInfo._damageTypes.Add(DamageTypes.Sustained);
        stubInfo._directedDamage = false;
        stubInfo._overflow = false;

        return stubInfo;
    }

    public int GetActiveCount()
    {
        return _activeEffects.Count;
    }

    public void ReapplyActiveEffects(Entity inflictedObj)
    {
        // Re-parents the spawned effects onto the body's current sockets by index; when there are
        // fewer sockets than effects, the extra effects keep their current parent.
        _spawnedEffectSockets = inflictedObj.body.GetSockets(_properties._effectSocketInputType);

        for (int i = 0; i < _spawnedEffectSockets.Count && i < _spawnedEffects.Count; i++)
        {
            _spawnedEffects[i].transform.parent = _spawnedEffectSockets[i].transform;
            _spawnedEffects[i].transform.localScale = Vector3.one;
        }
    }
}
