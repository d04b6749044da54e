using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// The pickups an object leaves behind: each has its own chance to drop, scattered around the
/// object on the ground plane.
/// </summary>
public class PickupDropScript : MonoBehaviour
{
	public List<GameObject> _pickups = new List<GameObject>();

	public float _dropChance = 1f;

	public float _scatterRadius = 1f;

	public void DropPickups()
	{
		foreach (GameObject pickup in _pickups)
		{
			if (Random.value >= _dropChance) continue;
			Vector2 offset = Random.insideUnitCircle * _scatterRadius;
			Vector3 position = transform.position + new Vector3(offset.x, 0f, offset.y);
			position.y = 0f;
			gameObject.InstantiatePooled(pickup, position, Quaternion.identity);
		}
	}
}
