/*
 * Shakes the camera at the impact point when a chargeable projectile hits, with intensity scaled
 * through a curve by the last charge percentage received.
 */
using UnityEngine;
using CustomExtensions;

public class ProjectileEffectChargedCameraShake : ProjectileEffect
{
    public SimpleCameraShakeEvent _shakeSettings;
    public AnimationCurve _intensityCurve;

    protected float _chargePercent;

    public override void SetChargePercent(float chargePercent, float scaleModifier)
    {
        _chargePercent = chargePercent;
    }

    public override bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // Camera shake is only used for charged attack
        if (_parentProjectile._chargeable)
        {
            // A starting intensity of 2 and a curve value of 0.5 give 1. A zero or negative result
            // creates no shake, and the hook always lets other effects continue.
            float step = _shakeSettings.startingShakeIntensity * _intensityCurve.Evaluate(_chargePercent);

            if (step > 0)
            {
                CameraShakeEvent camShake = CameraShakeEvent.NewCameraShakeEvent(_shakeSettings, impactPoint);
                camShake.startingShakeIntensity = step;
                DynamicCameraFocuser.AddCameraShakeEvent(camShake);
            }
        }

        return base.OnImpact(otherObjParent, otherDamageReceiver, impactPoint, otherCollider);
        
    }
}
