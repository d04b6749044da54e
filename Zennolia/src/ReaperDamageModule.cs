/*
 * Spawns a pooled shimmer where directed damage lands while SetInvisible has flagged the reaper,
 * then passes the damage to the base module.
 */
using CustomExtensions;
using UnityEngine;

/// <summary>
/// Summary:    Module that handles the processing of damage received by the reaper (enemy).
/// </summary>
public class ReaperDamageModule : DamageModule
{
    private bool _isInvisible;

    public GameObjectReference shimmerEffect;
    
    protected override void Awake()
    {
        base.Awake();
        
        if(shimmerEffect.hasContentId){
            // Requested up front whenever a content id is set.
            AssetBundleManager.GetAsset(shimmerEffect);
        }
    }

    public void SetInvisible(bool invisible)
    {
        this._isInvisible = invisible;
    }

    protected override void ProcessDamage(DamageInfo damage)
    {
        if(this._isInvisible && damage._directedDamage && shimmerEffect)
        {
            // Faces back along the incoming direction; base processing runs whether or not the
            // shimmer spawns.
            this.gameObject.InstantiatePooled(this.shimmerEffect, 
                                              damage._pointOfDamage, 
                                              Quaternion.LookRotation(-damage._incomingDamageDirection));
        }

        base.ProcessDamage(damage);
    }
}
