using UnityEngine;

/// <summary>
/// A sensor's range trigger on a SensorField socket; its radius follows the unit's sensor tier.
/// </summary>
public class SensorField : MonoBehaviour
{
	public TriggerCollisionRootHandler rootHandler;
	public float[] tierRadii = new float[0];

	private void Awake()
	{
		if (!rootHandler) rootHandler = GetComponent<TriggerCollisionRootHandler>();
	}

	public void SetSensorTier(int tier)
	{
		SphereCollider sphere = GetComponent<SphereCollider>();
		if (sphere && tier >= 0 && tier < tierRadii.Length) sphere.radius = tierRadii[tier];
	}
}
