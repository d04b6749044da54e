/*
 * Spawns pooled copies of spawnedObject at the port's reference point, flattened to y = 0, once
 * per spawnInterval of fixed-step time while the special runs.
 */
using CustomExtensions;
using UnityEngine;

public class EffectPortObjectSpawner : EffectPortSpecial
{
	public GameObject	spawnedObject;
	public float		spawnInterval;

	protected float		_spawnIntervalCounter;

	public override void PortEnabled(EffectPort port)
	{
		base.PortEnabled(port);

		// OnEnabled starts the counter full so its short run spawns on the first step; the other
		// modes wait a full interval first.
		if (_durationMode == DurationMode.OnEnabled)
		{
			_spawnIntervalCounter = spawnInterval;
		}
		else
		{
			_spawnIntervalCounter = 0.0f;
		}
	}

	protected override void DoSpecial()
	{
		if (_spawnIntervalCounter >= spawnInterval)
		{
			_spawnIntervalCounter = 0.0f;

			Vector3 position = new Vector3(_port.referencePoint.position.x, 0.0f, _port.referencePoint.position.z);
			gameObject.InstantiatePooled(spawnedObject, position, Quaternion.identity);
		}
		else
		{
			_spawnIntervalCounter += Time.fixedDeltaTime;
		}
	}
}
