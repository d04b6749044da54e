using UnityEngine;

/// <summary>
/// Inspector values of the CYThreatInfo on the same object; SetProperties writes them to it.
/// </summary>
public class CYThreatInfoWrapper : MonoBehaviour
{
	public CYCollisionInfo.AreaEnum _areaType;
	public float Buffer;
	public float Radius;
	public CYThreatInfo.TriggerEnum CanTrigger;
	public float TriggerDuration;
	public float EffectRadius;
	public float ThreatLevel;

	public void SetProperties()
	{
		CYThreatInfo info = GetComponent<CYThreatInfo>();
		if (!info) return;
		info.SetRadius(Radius, 0f, 0f);
		info._areaType = _areaType;
		info.Buffer = Buffer;
		info.CanTrigger = CanTrigger;
		info.TriggerDuration = TriggerDuration;
		info.EffectRadius = EffectRadius;
		info.ThreatLevel = ThreatLevel;
	}
}
