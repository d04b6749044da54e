/*
 * Runs the frozen status on one entity. The first FrozenStatusEffectData applied tints the body,
 * adds the Frozen entity state, spawns socket particles and can start sounds. Each instance stored
 * on its own is also registered as a freeze modifier on the entity's mobility and on every
 * ability. UpdateStatusEffect checks expiry on every call, unregisters and recycles expired
 * instances, and when the last one goes it removes the state, restores the visuals, stops sounds
 * and records the time. ApplyStatusEffect drops new freezes for one second after that, and the
 * update uses _entity, set on application, for modifiers and state.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;

public class FrozenStatusEffect : IStatusEffectHandler
{
    public StatusEffectProperties _properties
    {
        get;
        set;
    }

    List<FrozenStatusEffectData> _activeEffects = new List<FrozenStatusEffectData>();
    List<FrozenStatusEffectData> _expiredEffects = new List<FrozenStatusEffectData>();

    const float _kMinShatterImpactMagnitude = 30.0f;
    const float _kMinHealthShatterThreshold = 10.0f;
    const float _kMinIntervalBetweenEffect = 1.0f;
    AudioSourceClipReference _loopingSound;
    /// <summary>
    /// Time the last freeze period ended; ApplyStatusEffect checks it to hold off a new freeze.
    /// </summary>
    float _timeOfLastExpired;
    const float _kDesaturateValue = 0.65f;

    Entity _entity;
    BodyAnimationSequencer _animationSequencer;
    protected Color _oldStatusColor;
    protected Color _oldStatusOutlineColor;
    List<Socket> _spawnedEffectSockets = new List<Socket>();
    List<GameObject> _spawnedEffects = new List<GameObject>();

    public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
    {
        // With nothing active, a freeze arriving under 1 s after the last one ended is ignored,
        // e.g. ended at 10.0, arriving at 10.6 is dropped and at 11.2 accepted; a freeze arriving
        // while already frozen is never blocked.
        if (_activeEffects.Count < 1 && Time.time - _timeOfLastExpired < _kMinIntervalBetweenEffect)
        {
            return;
        }
        _entity = entity;
        
        FrozenStatusEffectData typedNewEffect = newEffect as FrozenStatusEffectData;
        typedNewEffect.ModifyImpactPerTag(entity);
        // Tag bonuses extend lifetime before scaling, so 2 + 1 = 3 with scalar 2 lasts 6 s.
        typedNewEffect._lifetime *= _properties._lifetimeScalar;

        if (_activeEffects.Count < 1)
        {
            foreach (Socket socket in entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer))
            {
                _animationSequencer = socket.GetComponent<BodyAnimationSequencer>();
                break;
            }
            if (_animationSequencer)
            {
                _oldStatusColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusColor");
                _oldStatusOutlineColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusOutlineColor");

                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusColor", ColorManager.GetColorForState("FrozenEnemy"), 0.15f);
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusOutlineColor", ColorManager.GetColorForState("FrozenEnemyOutline"), 0.15f);
                _animationSequencer.SetActiveTextureSetStateFloatProperty("StatusDesaturateDegree", _kDesaturateValue, 0.15f);
            }

            // Added once per freeze period and removed when the last instance expires.
            entity.AddEntityState(ModuleStates.Frozen);

            if (_properties._spawnedEffect != null)
            {
                _spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);

                for (int i = 0; i < _spawnedEffectSockets.Count; i++)
                {
                    _spawnedEffects.Add(((GameObject)entity.gameObject).InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
                    _spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
                    _spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
                }

                GenericStautsEffectSounds statusEffectSFXCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
                if (statusEffectSFXCollection != null)
                {
                    statusEffectSFXCollection.PlayStatusEffectSound(StatusEffects.Frozen, GenericStautsEffectSounds.SFXTypes.OnInflict, entity.body.position);

                    // The looping component is created once and reused on later freezes.
                    if (!_loopingSound)
                    {
                        AudioClipReference loopingClip = statusEffectSFXCollection.GetStatusEffectSound(StatusEffects.Frozen, GenericStautsEffectSounds.SFXTypes.InflictLoop);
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
        }

        // Only instances stored separately become modifiers; a merged instance only extends the
        // lifetime of the first one.
        if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed)
        {
            _activeEffects.Add(typedNewEffect);

            if (entity is PlayerEntity)
            {
                PlayerHUDController.Instance.AddStatusEffectWarning(StatusEffects.Frozen);
            }
            //Apply Movement style changes
            _entity.mobility.AddFreezeElementModifier(typedNewEffect);
            //Apply Ability style changes
            for(int i = 0; i < _entity.abilities.Length; i++)
            {
                _entity.abilities[i].AddFreezeElementModifier(typedNewEffect);
            }
        }
        else
        {
            // IncorporateAddedEffectInstance recycles typedNewEffect, so it is not registered
            // anywhere.
            _activeEffects[0].IncorporateAddedEffectInstance(typedNewEffect);
        }
    }

    public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
    {
        if (_activeEffects.Count < 1)
        {
            return;
        }

        // Unlike fire, expiry is checked on every update, not on a fixed tick.
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            if (_activeEffects[i].CheckExpired())
            {
                _expiredEffects.Add(_activeEffects[i]);
                continue;
            }
        }

        for (int i = 0; i < _expiredEffects.Count; i++)
        {
            // The same instance reference given to the Add calls is removed from mobility, from
            // each ability and from a grapple's _otherModule before Recycle returns it to the
            // pool.
            _entity.mobility.RemoveFreezeElementModifier(_expiredEffects[i]);
            for(int j = 0; j < _entity.abilities.Length; j++)
            {
                _entity.abilities[j].RemoveFreezeElementModifier(_expiredEffects[i]);
                if(_entity.abilities[j] is GrappleModule)
                {
                    if((_entity.abilities[j] as GrappleModule)._otherModule != null)
                    {
                        ((_entity.abilities[j] as GrappleModule)._otherModule as IAbilityModule).RemoveFreezeElementModifier(_expiredEffects[i]);
                    }
                }
            }
            FrozenStatusEffectData.Recycle(_expiredEffects[i]);
            _activeEffects.Remove(_expiredEffects[i]);
        }
        _expiredEffects.Clear();

        if (_activeEffects.Count < 1)
        {
            // Starts the one-second window during which ApplyStatusEffect ignores new freezes.
            _timeOfLastExpired = Time.time;
            _entity.RemoveEntityState(ModuleStates.Frozen);

            for (int i = 0; i < _spawnedEffects.Count; i++)
            {
                _spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
                _spawnedEffects[i].transform.parent = null;
            }
            _spawnedEffects.Clear();

            if (_animationSequencer)
            {
                // Fades back over 0.75 s, longer than the 0.15 s fade in.
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusColor", _oldStatusColor, 0.75f);
                _animationSequencer.SetActiveTextureSetStateColorProperty("StatusOutlineColor", _oldStatusOutlineColor, 0.75f);
                _animationSequencer.SetActiveTextureSetStateFloatProperty("StatusDesaturateDegree", 0, 0.75f);
                _animationSequencer = null;
            }

            GenericStautsEffectSounds statusEffectSFXCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
            if (statusEffectSFXCollection != null)
            {
                statusEffectSFXCollection.PlayStatusEffectSound(StatusEffects.Frozen, GenericStautsEffectSounds.SFXTypes.InflictEnd, inflictedObj.body.position);
            }

            if (_loopingSound)
            {
                _loopingSound.Stop();
            }

            if (inflictedObj is PlayerEntity && _activeEffects.Count == 0)
            {
                PlayerHUDController.Instance.RemoveStatusEffectWarning(StatusEffects.Frozen);
            }
        }
    }

    public void RemoveStatusEffect(Entity inflictedObj)
    {
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            // Zeroed lifetimes expire on the next update once time moves past their start, and the
            // normal teardown then runs.
            _activeEffects[i].ResetLifetime();
        }
    }

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
    }

    private DamageInfo GenerateStubDamageInfo()
    {
        DamageInfo stubInfo = DamageInfo.NewObject();
        stubInfo._damageID = Random.Range(0, int.MaxValue);
        stubInfo._damageTypes.Add(DamageTypes.Ice);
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
        _spawnedEffectSockets = inflictedObj.body.GetSockets(_properties._effectSocketInputType);

        // Effect j goes to socket j mod socket count; with 3 sockets and 5 effects, effects 0 and
        // 3 go to socket 0, 1 and 4 to socket 1, and 2 to socket 2. With no sockets the loop does
        // not run.
        for (int i = 0; i < _spawnedEffectSockets.Count; i++)
        {
            for (int j = 0; j < _spawnedEffects.Count; j++)
            {
                if (j % _spawnedEffectSockets.Count != i)
                {
                    continue;
                }
                _spawnedEffects[j].transform.parent = _spawnedEffectSockets[i].transform;
                _spawnedEffects[j].transform.localScale = Vector3.one;
            }
        }
    }
}
