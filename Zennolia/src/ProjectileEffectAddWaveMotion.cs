/*
 * Bends a projectile's path into a wave on each physics step. It replaces the sideways local
 * velocity with a value sampled from an animation curve and keeps forward and vertical speed. With
 * flipping on, consecutive shots from the same shooter wave in opposite directions.
 */
using UnityEngine;

public class ProjectileEffectAddWaveMotion : ProjectileEffect
{

    public AnimationCurve waveMotionCurve;
    public bool flipDirectionOnSuccessiveShots;

    private int _sign;

    public override void OnSetParent(ProjectileScript parent)
    {
        base.OnSetParent(parent);

        _sign = (_parentProjectile._parentScript.shotsFired % 2 > 0) ? 1 : -1;
    }
	
	void FixedUpdate()
	{
		UpdateShot();
	}

    void UpdateShot()
    {
        Vector3 relDiff = transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity);

        float maxTime = waveMotionCurve.keys[waveMotionCurve.keys.Length - 1].time;
        float timeOffset = (Time.time / 3.5f) % maxTime;
        Vector3 adjustedVelocity = new Vector3((flipDirectionOnSuccessiveShots ? _sign : 1) * waveMotionCurve.Evaluate((_parentProjectile.GetTimeSinceStart() + timeOffset) % maxTime), relDiff.y, relDiff.z);
        GetComponent<Rigidbody>().velocity = transform.TransformDirection(adjustedVelocity);
    }
}
