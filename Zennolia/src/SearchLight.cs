using UnityEngine;

/// <summary>
/// The light an alerted sensor sweeps with; its size follows the sensor cone.
/// </summary>
public class SearchLight : MonoBehaviour
{
	private Light _light;

	private void Awake()
	{
		_light = GetComponentInChildren<Light>();
	}

	/// <summary>
	/// The light reaches scale units; its width spans the arc (an angle below 0 keeps it square).
	/// </summary>
	public void SetSearchLightScale(float scale, float arcAngle)
	{
		float width = arcAngle >= 0f ? 2f * Mathf.Tan(Mathf.Min(arcAngle, 170f) * 0.5f * Mathf.Deg2Rad) : 1f;
		transform.localScale = new Vector3(scale * width, 1f, scale);
	}

	public void EnableSearchLight()
	{
		if (_light) _light.enabled = true;
	}

	public void DisableSearchLight()
	{
		if (_light) _light.enabled = false;
	}
}
