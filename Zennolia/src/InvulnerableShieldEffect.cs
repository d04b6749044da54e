/*
 * Switches a legacy Animation between idle and hit clips: PlayHitAnim plays the hit clip with
 * HitComplete as its completion callback, HitComplete goes back to idle, and
 * KillDirectionalShieldHitEffects cuts straight to idle.
 */
using UnityEngine;
using CustomExtensions;

public class InvulnerableShieldEffect : MonoBehaviour
{
    public void PlayHitAnim()
    {
        shieldAnimation.PlayWithCallback(hitClip, HitComplete);
    }

    public void HitComplete(AnimationClip completedClip)
    {
        shieldAnimation.Play(idleClip.GetCachedName());
    }

    public void DestroyShieldEffect()
    {
        gameObject.DestroyPooled(gameObject);
    }

    public void KillDirectionalShieldHitEffects()
    {
        shieldAnimation.Play(idleClip.GetCachedName());
    }

    public AnimationClip idleClip;
    public AnimationClip hitClip;
    public Animation shieldAnimation;
}
