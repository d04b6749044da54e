/*
 * A DamageInfo subclass that adds a ScaledCurve for knockback strength, built with the arguments 0
 * and 100.
 */
using UnityEngine;

[System.Serializable]
public class SelfKnockbackDamageInfo : DamageInfo
{
    public ScaledCurve _knockbackStrengthCurve = new ScaledCurve(0f, 100f);

    public void CalculateKnockbackForce(Transform explosionPosition)
    {
    }
}
