/*
 * Spawns and removes the visual effects of a shield: directional hits, the pop when it breaks, the
 * down state, and recharge start and completion. Each Create method loads its asset through
 * AssetBundleManager. It places an instance at this object's position raised by
 * effectHeightOffset, parents it to this transform and scales it from the ShieldRadiusScript on
 * the same object. Creating one effect first kills the effects it replaces. Most Kill methods send
 * messages to the child transforms so each spawned effect removes itself. The shield-down instance
 * is the only effect kept in a field, and it is registered with DroidEffectsHandler while a
 * BodyModule is on the parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;
using Pathfinding;
/*
 *  Purpose    :   Manages various effects for the deflector shield, like the direction shield hit, and shield death. 
 */
public class ShieldEffectsScript : MonoBehaviour, IShieldEffects
{

    #region NGUI Prefabs Variables

    public GameObjectReference directionalHitEffect;   // Effect to play when the sheild gets hit
    /// <summary>
    /// Entry 0 is used at the lowest damage and the last entry at the highest; the index math is in
    /// CreateDirectionalShieldHit.
    /// </summary>
    public AnimationClip[] directionalHitEffectClips; //If the animation prefab requires unique clips to specify, list them here in order of shield damage

    public GameObjectReference shieldPopEffect;            // Effect to play when the shield is destoryed
    public GameObjectReference shieldDownEffect;           // Effect to play when the shields are down
    public GameObjectReference shieldRechargeStartEffect;  // Effect to play when the shields begin recharging
    public GameObjectReference shieldRechargeCompleteEffect;

    /// <summary>
    /// Set by CreateShieldsDownEffect and cleared by KillShieldsDownEffects, so a null value means
    /// no down effect is being tracked.
    /// </summary>
    protected GameObject _shieldDownInstance;
    #endregion

    /// <summary>
    /// Applies only to X and Z; the down effect keeps a Y scale of 1.
    /// </summary>
    public float shieldsDownScalar = 0.75f;     //Scale for the shield radius when in down state
    public float effectHeightOffset = 0.5f;       // An offset on the Y axis for the effects placement

    // Maximum number of simulteous directional hits to be shown
    public int maxDirectionalEffects = 10;
    // Save the current shown directional hits so that we can recycle them when over the max
    private Queue<GameObject> _currentDirectionalEffects = new Queue<GameObject>();

    #region Public Interface
    /// <summary>
    /// parameters[0] must box a Vector3 and parameters[1] a Color, or the unboxing casts throw
    /// InvalidCastException. The shield fraction comes from the ShieldScript on the root parent,
    /// and without one nothing is spawned.
    /// </summary>
    public virtual void CreateDirectionalShieldHit(object[] parameters)
    {
        var pointOfImpact = (Vector3)parameters[0];
        var impactColor   = (Color)parameters[1];
        var shieldScript  = base.transform.GetRootParent().GetComponent<ShieldScript>();
        if (shieldScript)
            CreateDirectionalShieldHit(pointOfImpact, impactColor, shieldScript._shieldsPercentage);
    }

    /// <summary>
    /// shieldPercent is flipped to 1 - shieldPercent, so the clip index rises as the shield
    /// weakens.
    /// </summary>
    public virtual void CreateDirectionalShieldHit(Vector3 pointOfImpact, Color impactColor, float shieldPercent)
    {
        if (!directionalHitEffect.hasContentId)
            return;

        AssetBundleManager.GetAsset(directionalHitEffect);

        shieldPercent = 1f - shieldPercent;

        // Kill currently playing effect and spawn new, effects can be redundant all together since you have to hit the shield to start one
        KillDirectionalShieldHitEffects();
        // A hit also ends any recharge visuals, because the shield is no longer recharging.
        KillShieldRechargeEffects();

        // The instance starts unrotated in world space; it is parented and oriented further down.
        GameObject directionalHitInstance = gameObject.InstantiatePooled(directionalHitEffect, base.transform.position + (new Vector3(0.0f, effectHeightOffset, 0.0f)), Quaternion.identity);
        ShieldHitEffect shieldHit       = directionalHitInstance.GetComponent<ShieldHitEffect>();
        if(directionalHitEffectClips.Length > 0)
        {
            // Calculate shield percents per text shield hit children to play for color to be more distinct between each shield hit sprite
            float shieldPercentVariance = 1.0f / directionalHitEffectClips.Length;
            // Example with 4 clips and shieldPercent 0.3: damage is 0.7, the step is 0.25,
            // 0.7/0.25 = 2.8, ceil gives 3, minus 1 gives index 2. A full shield gives damage 0,
            // which gives -1 and is clamped to 0.
            int shieldHitChildIndex     = Mathf.Clamp(Mathf.CeilToInt(shieldPercent / shieldPercentVariance) - 1,  0, directionalHitEffectClips.Length - 1);

            if (shieldHit != null)
            {              
                // Clamped again against the component's own array, so a shorter shieldEffects list
                // still shows its last entry.
                shieldHit.SelectEffect(Mathf.Clamp(shieldHitChildIndex, 0, shieldHit.shieldEffects.Length - 1));
            }
            else
            {
                Animation animation = directionalHitInstance.GetComponentInChildren<Animation>();
                // This fallback plays the selected clip by name on the first Animation found under
                // the instance.
                animation.Play(directionalHitEffectClips[Mathf.Clamp(shieldHitChildIndex, 0, directionalHitEffectClips.Length - 1)].GetCachedName());
            }
        }
        
        // Parenting makes the instance a child, so the Kill broadcasts on this transform reach it.
        directionalHitInstance.transform.parent = base.transform;

        // When this component is present, it receives the colour and impact point, and the
        // orientation, scaling and tinting below are skipped.
        DirectionalShieldHitScript directionalHitEffectScript = directionalHitInstance.GetComponent<DirectionalShieldHitScript>();
        if (directionalHitEffectScript)
        {
            directionalHitEffectScript.impactColor     = impactColor;
            directionalHitEffectScript.impactDirection = pointOfImpact;
        }
        else
        {
            // Align effect orientation with the point of impact
            directionalHitInstance.transform.forward =
                    new Vector3(Mathf.Cos(((Mathf.Atan2(pointOfImpact.z, pointOfImpact.x) * Mathf.Rad2Deg) + 180.0f) * Mathf.Deg2Rad), 0.0f,
                    Mathf.Sin(((Mathf.Atan2(pointOfImpact.z, pointOfImpact.x) * Mathf.Rad2Deg) + 180.0f) * Mathf.Deg2Rad));

            // Scale the effect to the shield radius
            float radius = transform.GetComponent<ShieldRadiusScript>()._radius * 0.5f;
            // The forward set above is the XZ direction of pointOfImpact turned 180 degrees. An
            // impact at (1,0,0) has atan2 0, plus 180 gives forward (-1,0,0), and the impact's Y
            // is ignored. Scale is half the shield radius on every axis, so radius 4 gives 2.
            directionalHitInstance.transform.localScale = new Vector3(radius, radius, radius);

            if (shieldHit == null)
            {
                // A pooled list is borrowed, filled with every particle system under the instance,
                // and returned by Recycle once it has been used.
                var pooledParticleSystems = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
                directionalHitInstance.GetComponentsInAllChildren(pooledParticleSystems.container);

                for (int i = 0; i < pooledParticleSystems.Count; i++)
                {
                    var main = pooledParticleSystems.container[i].main;
                    // MainModule is a struct accessor, but setting startColor writes straight
                    // through to the particle system.
                    main.startColor = impactColor;
                }
                pooledParticleSystems.Recycle();

                // Apply color to all tk2dsprite children
                ReusableContainer<List<tk2dSpriteAnimator>, tk2dSpriteAnimator> animators = ReusablePrioritizedObjectBase<ReusableContainer<List<tk2dSpriteAnimator>, tk2dSpriteAnimator>>.NewObject();
                directionalHitInstance.GetComponentsInAllChildren(animators.container);
                for (int i = 0; i < animators.Count; i++)
                {
                    tk2dSpriteAnimator anim = animators.container[i];
                    // The tint goes on the tk2dSprite that sits on the same object as each
                    // animator.
                    anim.gameObject.GetComponent<tk2dSprite>().color = impactColor;
                }
                animators.Recycle();
            }
        }

        // Verify that there is not too many directional hit effects
        _currentDirectionalEffects.Enqueue(directionalHitInstance);

        // Every spawn is queued, and past the cap the oldest entry is dequeued and sent a message.
        // With the default of 10, the eleventh hit removes the first.
        if(_currentDirectionalEffects.Count > maxDirectionalEffects)
        {
            // Get and remove effect from queue
            GameObject removeTemp = _currentDirectionalEffects.Dequeue();
            // Unity's null check skips entries whose objects were already destroyed.
            if (removeTemp)
                removeTemp.SendMessage("KillShieldsDownEffects", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Hits and recharge visuals stop even when no pop asset is set, because the kills run before
    /// the content check.
    /// </summary>
    public virtual void CreateShieldsPop(Color popColor)
    {
        KillDirectionalShieldHitEffects();
        KillShieldRechargeEffects();

        if (!shieldPopEffect.hasContentId)
            return;

        AssetBundleManager.GetAsset(shieldPopEffect);

        // The pop is scaled uniformly to half the shield radius.
        float radius = transform.GetComponent<ShieldRadiusScript>()._radius * 0.5f;

        GameObject shieldPopInstance = gameObject.InstantiatePooled(shieldPopEffect, base.transform.position + (new Vector3(0.0f, effectHeightOffset, 0.0f)), Quaternion.identity);
        shieldPopInstance.transform.parent = base.transform;
        shieldPopInstance.transform.localScale = new Vector3(radius, radius, radius);
    }

    public virtual void CreateShieldsDownEffect()
    {
        if (!shieldDownEffect.hasContentId)
            return;

        AssetBundleManager.GetAsset(shieldDownEffect);
        
        ShieldRadiusScript radiusScript = transform.GetComponent<ShieldRadiusScript>();
        // Example: radius 4 with the default 0.75 gives 3 on X and Z.
        float radius = radiusScript._radius * shieldsDownScalar;

        _shieldDownInstance = gameObject.InstantiatePooled(shieldDownEffect, base.transform.position + (new Vector3(0.0f, effectHeightOffset, 0.0f)), Quaternion.identity);
        // The scale is set while the instance is parented to the parent transform, then it is
        // moved under this transform. Reparenting keeps world scale, so the Z stretch that
        // ShieldRadiusScript.Awake puts on this transform does not distort it.
        _shieldDownInstance.transform.parent = transform.parent;
        _shieldDownInstance.transform.localScale = new Vector3(radius, 1f, radius);
        _shieldDownInstance.transform.parent = transform;

        // The registration made here is undone by KillShieldsDownEffects, which uses the same
        // entity, type and transform.
        var bodyModule = transform.parent.GetComponent<BodyModule>();

        if (bodyModule)
        {
            var entity = bodyModule.entity;
            DroidEffectsHandler.TriggerEffect(entity, DroidAbilityType.ShieldRecharge, _shieldDownInstance.transform);
        }
    }

    /// <summary>
    /// Reads current, maximum and rate from the ShieldScript on the root parent; without one
    /// nothing happens.
    /// </summary>
    public virtual void CreateShieldsRechargeStartEffect()
    {
        var shieldScript = transform.GetRootParent().GetComponent<ShieldScript>();

        if (shieldScript)
            CreateShieldsRechargeStartEffect(shieldScript._curShield, shieldScript._maxShield, shieldScript._rechargeRate);
    }

    public virtual void CreateShieldsRechargeStartEffect(float currShields, float maxShields, float rechargeRate)
    {
        // Entering recharge removes the down effect before the asset check.
        KillShieldsDownEffects();

        if (!shieldRechargeStartEffect.hasContentId)
            return;

        AssetBundleManager.GetAsset(shieldRechargeStartEffect);

        // Example: max 100, current 40, rate 20 gives 3 seconds. A full shield gives 0. A rate of
        // 0 with missing shield gives float infinity, not an exception.
        float timeToRecharge = (maxShields - currShields) / rechargeRate;
        float radius = transform.GetComponent<ShieldRadiusScript>()._radius * 0.5f;

        // This effect uses plain Instantiate, not the pooled spawn used for hits, pops and the
        // down effect.
        GameObject shieldRechargeStartInstance = (GameObject)Instantiate(shieldRechargeStartEffect, base.transform.position + (new Vector3(0.0f, effectHeightOffset, 0.0f)), Quaternion.identity);
        shieldRechargeStartInstance.transform.parent = base.transform;
        shieldRechargeStartInstance.transform.localScale = new Vector3(radius, radius, radius);

        // Particle start sizes are multiplied by the same half radius as the transform scale.
        RecursiveParticleScaleSet(shieldRechargeStartInstance, radius);

        ReusableContainer<List<UnityEngine.Animation>, UnityEngine.Animation> pooledAnimations = ReusablePrioritizedObjectBase<ReusableContainer<List<Animation>, Animation>>.NewObject();
        shieldRechargeStartInstance.GetComponentsInAllChildren(pooledAnimations.container);

        for (int i = 0; i < pooledAnimations.Count; i++)
        {
            var animation = pooledAnimations.container[i];
            foreach (AnimationState state in animation)
            {
                // Each clip's speed makes it end when recharge completes: a 1.5 second clip over 3
                // seconds plays at 0.5. Exactly zero time keeps normal speed, and infinite time
                // gives speed 0.
                float stateAdjustment = (timeToRecharge.CompareTo(0.0f) == 0) ?
                                            1.0f :
                                            state.length / timeToRecharge;

                state.speed = stateAdjustment;
            }
        }
        pooledAnimations.Recycle();
    }

    /// <summary>
    /// Completion clears both the down and recharge-start effects before spawning.
    /// </summary>
    public virtual void CreateShieldsRechargeCompleteEffect()
    {
        KillShieldsDownEffects();
        KillShieldRechargeEffects();
        if (!shieldRechargeCompleteEffect.hasContentId)
            return;

        AssetBundleManager.GetAsset(shieldRechargeCompleteEffect);

        float radius = transform.GetComponent<ShieldRadiusScript>()._radius * 0.5f;

        GameObject shieldRechargeInstance = (GameObject)Instantiate(shieldRechargeCompleteEffect, base.transform.position + (new Vector3(0.0f, effectHeightOffset, 0.0f)), Quaternion.identity);
        shieldRechargeInstance.transform.parent = base.transform;
        shieldRechargeInstance.transform.localScale = new Vector3(radius, radius, radius);

        RecursiveParticleScaleSet(shieldRechargeInstance, radius);
    }

    /// <summary>
    /// Sets the start size multiplier and start colour on the object's particle systems and those
    /// of its children, using a borrowed pooled list.
    /// </summary>
    void RecursiveParticlePropertySet(GameObject particleObj, float radius, Color color)
    {
        var pooledParticleSystems = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
        particleObj.GetComponentsInAllChildren(pooledParticleSystems.container);
        for (int i = 0; i < pooledParticleSystems.Count; i++)
        {
            var main = pooledParticleSystems.container[i].main;
            main.startSizeMultiplier = radius;
            main.startColor = color;
        }
        pooledParticleSystems.Recycle();
    }

    /// <summary>
    /// Same as RecursiveParticlePropertySet but sets size only.
    /// </summary>
    void RecursiveParticleScaleSet(GameObject particleObj, float radius)
    {
        var pooledParticleSystems = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
        particleObj.GetComponentsInAllChildren(pooledParticleSystems.container);
        for (int i = 0; i < pooledParticleSystems.Count; i++)
        {
            var main = pooledParticleSystems.container[i].main;
            main.startSizeMultiplier = radius;
        }
        pooledParticleSystems.Recycle();
    }

    /// <summary>
    /// Only direct children are visited. Children with a GenericShieldEffect destroy themselves
    /// through it, and the others get all four kill messages, which each child may ignore.
    /// </summary>
    public virtual void KillShieldEffects()
    {
        foreach (Transform child in transform)
        {
            var shieldEffect = child.GetComponent<GenericShieldEffect>();
            if(shieldEffect)
            {
                shieldEffect.DestroyShieldEffect();
            }
            else
            {
                child.SendMessage("KillDirectionalShieldHitEffects", SendMessageOptions.DontRequireReceiver);
                child.SendMessage("KillShieldsDownEffects", SendMessageOptions.DontRequireReceiver);
                child.SendMessage("KillShieldPopEffects", SendMessageOptions.DontRequireReceiver);
                child.SendMessage("KillShieldRechargeEffects", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public virtual void KillShieldPopEffects()
    {
        foreach (Transform child in transform)
        {
            child.SendMessage("KillShieldPopEffects", SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void KillDirectionalShieldHitEffects()
    {
        foreach (Transform child in transform)
        {
            child.SendMessage("KillDirectionalShieldHitEffects", SendMessageOptions.DontRequireReceiver);

        }
    }

    /// <summary>
    /// Clearing the field after the message makes repeat calls do nothing.
    /// </summary>
    public virtual void KillShieldsDownEffects()
    {
        if (_shieldDownInstance != null)
        {
            var bodyModule = transform.parent.GetComponent<BodyModule>();

            if (bodyModule)
            {
                var entity = bodyModule.entity;
                // Releases the DroidEffectsHandler entry added in CreateShieldsDownEffect, again
                // only when the parent has a BodyModule.
                DroidEffectsHandler.ReleaseEffect(entity, DroidAbilityType.ShieldRecharge, _shieldDownInstance.transform);
            }

            _shieldDownInstance.SendMessage("KillShieldsDownEffects", SendMessageOptions.DontRequireReceiver);
            _shieldDownInstance = null;
        }
    }

    /// <summary>
    /// Reaches only direct children, whose own handlers decide whether they are recharge effects.
    /// </summary>
    public virtual void KillShieldRechargeEffects()
    {
        foreach (Transform child in transform)
        {
            child.SendMessage("KillShieldRechargeEffects", SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
