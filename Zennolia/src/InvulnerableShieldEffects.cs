/*
 * Shield effects for an invulnerable shield. Start spawns one pooled InvulnerableShieldEffect
 * child, places it at the shield's position raised by effectHeightOffset, and scales it to the
 * ShieldRadiusScript radius. Both CreateDirectionalShieldHit overloads ignore their parameters and
 * only replay that child's hit animation, and they do nothing while this object is inactive in the
 * hierarchy. A pop first destroys the child and clears _shieldEffect, then runs the base pop, so
 * later hits and kill calls find no child and do nothing.
 */
using UnityEngine;
using CustomExtensions;

public class InvulnerableShieldEffects : ShieldEffectsScript, IShieldEffects
{
    public GameObjectReference invulnerableShieldEffect;

    private InvulnerableShieldEffect _shieldEffect;

    /// <summary>
    /// Declared with new, so this Start hides the base class's Start.
    /// </summary>
    public new void Start()
    {
        float radius = transform.GetComponent<ShieldRadiusScript>()._radius;
        // Fetches the asset before InstantiatePooled uses the same reference.
        AssetBundleManager.GetAsset(invulnerableShieldEffect);
        GameObject shieldEffect = ((GameObject)gameObject.InstantiatePooled(invulnerableShieldEffect, transform.position + new Vector3(0, effectHeightOffset, 0), transform.rotation));
        shieldEffect.transform.parent = transform;
        shieldEffect.transform.localScale = new Vector3(radius, radius, radius);
        _shieldEffect = shieldEffect.GetComponent<InvulnerableShieldEffect>();
    }

    public override void CreateDirectionalShieldHit(object[] parameters)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (_shieldEffect)
        {
            _shieldEffect.PlayHitAnim();
        }

    }

    public override void CreateDirectionalShieldHit(Vector3 pointOfImpact, Color impactColor, float shieldPercent)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_shieldEffect)
        {
            _shieldEffect.PlayHitAnim();
        }
    }

    public override void CreateShieldsPop(Color popColor)
    {
        KillInvulnerableEffect();
        base.CreateShieldsPop(popColor);
    }

    private void KillInvulnerableEffect()
    {
        if (_shieldEffect)
        {
            _shieldEffect.DestroyShieldEffect();
            _shieldEffect = null;
        }
    }

    public override void KillDirectionalShieldHitEffects()
    {
        if (_shieldEffect)
        {
            _shieldEffect.KillDirectionalShieldHitEffects();
        }
    }
}
