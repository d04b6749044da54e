/*
 * Marks a pooled shield effect with an effectType. Each Kill method destroys the effect only when
 * its type matches, so one call made on every effect removes only effects of that kind.
 * DestroyShieldEffect does nothing on an inactive object, and otherwise stops the first child
 * particle system it finds before returning the object to the pool.
 */
using UnityEngine;
using CustomExtensions;

public class GenericShieldEffect : MonoBehaviour, IShieldEffect
{
    public ShieldEffects effectType;
    #region IShieldEffect implementation
    public void DestroyShieldEffect()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        ParticleSystem popParticles = GetComponentInChildren<ParticleSystem>();
        if (popParticles)
            popParticles.Stop();
        gameObject.DestroyPooled(gameObject);
    }
    #endregion

    public void KillDirectionalShieldHitEffects()
    {
        if (effectType == ShieldEffects.DirectionalHit)
        {
            DestroyShieldEffect();
        }
    }

    public void KillShieldsDownEffects()
    {
        if (effectType == ShieldEffects.Down)
        {
            DestroyShieldEffect();
        }
    }

    public void KillShieldPopEffects()
    {
        if (effectType == ShieldEffects.Pop)
        {
            DestroyShieldEffect();
        }
    }

    public void KillShieldRechargeEffects()
    {
        if (effectType == ShieldEffects.Recharge)
        {
            DestroyShieldEffect();
        }
    }
}
