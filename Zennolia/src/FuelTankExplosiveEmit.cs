/*
 * Variant of the fuel tank whose explosion also scatters pooled objects outward. It repeats the
 * base explosion, then launches the objects, then returns the tank to the pool.
 */
using CustomExtensions;
using UnityEngine;

public class FuelTankExplosiveEmit : FuelTankExplosive
{
	public GameObject _emissionPrefab;
	public float _emissionObjectScale = 1f;
	public int _emitCount = 10;
	public float _emitSpeed = 1f;

	protected override void EXPLODE()
	{
		if (_countdownClipID != -1)
		{
			AudioSourceManager.HaltClip(_countdownClipID);
		}
		UnityEngine.Object.Instantiate(explosionEffect, base.transform.position, base.transform.rotation);
		AudioSourceManager.PlayClipAtPoint(explosionSound, base.transform.position);
		explosionProperties._damageSource = base.gameObject;
		explosionProperties._damageDealer = _triggeringObject;
		explosionProperties.GenerateExplosion(base.transform.position);
		// Emission must come before DestroyPooled, while the tank's position is still current.
		EmitObjects();
		base.gameObject.DestroyPooled(base.gameObject);
	}

	private void EmitObjects()
	{
		for (int i = 0; i < _emitCount; i++)
		{
			Vector3 position = base.transform.position;
			Quaternion rotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);
			// The direction is a random yaw in the horizontal plane. The speed is _emitSpeed times
			// 0.5 to 2, so 1 gives 0.5 to 2.
			Vector3 velocity = rotation * Vector3.forward * _emitSpeed * Random.Range(0.5f, 2f);
			GameObject emitted = this.gameObject.InstantiatePooled(_emissionPrefab, position, rotation);
			emitted.transform.localScale = Vector3.one * _emissionObjectScale;
			LaunchedObjectScript launched = emitted.GetComponent<LaunchedObjectScript>();
			if (launched != null)
			{
				launched.Launch(velocity, 1f, null, base.gameObject);
			}
		}
	}
}
