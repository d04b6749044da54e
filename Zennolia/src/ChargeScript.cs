using UnityEngine;

/// <summary>
/// The build-up a charging weapon puts on its ChargeEffect socket. Charge plays the clip stretched
/// to the charge time, and the particles, until the time is up; CancelCharge stops them at once.
/// </summary>
public class ChargeScript : MonoBehaviour, IWeaponChargeEffect
{
    public Animation chargeAnim;
    public AnimationClip chargeAnimClip;
    public ParticleSystem chargeParticles;

    public void Charge(float chargeDuration)
    {
        CancelInvoke("EndCharge");
        if (chargeAnim != null && chargeAnimClip != null)
        {
            // A 1 s clip over a 0.5 s charge plays at speed 2.
            chargeAnim[chargeAnimClip.GetCachedName()].speed = chargeAnimClip.length / chargeDuration;
            chargeAnim[chargeAnimClip.GetCachedName()].normalizedTime = 0;
            chargeAnim.Play(chargeAnimClip.GetCachedName());
        }
        if (chargeParticles != null)
        {
            chargeParticles.Clear(true);
            chargeParticles.Play();
        }
        Invoke("EndCharge", chargeDuration);
    }

    public void CancelCharge()
    {
        CancelInvoke("EndCharge");
        EndCharge();
    }

    private void EndCharge()
    {
        if (chargeAnim != null)
        {
            chargeAnim.Stop();
        }
        if (chargeParticles != null)
        {
            chargeParticles.Stop();
        }
    }
}
