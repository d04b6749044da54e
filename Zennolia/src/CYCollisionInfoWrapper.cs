using UnityEngine;

/// <summary>
/// Inspector values of the CYCollisionInfo on the same object; SetProperties writes them to it.
/// </summary>
public class CYCollisionInfoWrapper : MonoBehaviour
{
	public CYCollisionInfo.AreaEnum _areaType;
	public float Radius;
	public float ExtentX;
	public float ExtentZ;
	public float OffsetX;
	public float OffsetZ;

	public void SetProperties()
	{
		CYCollisionInfo info = GetComponent<CYCollisionInfo>();
		if (!info) return;
		info._areaType = _areaType;
		if (_areaType == CYCollisionInfo.AreaEnum.extents) info.SetExtent(ExtentX, ExtentZ, OffsetX, OffsetZ);
		else info.SetRadius(Radius, OffsetX, OffsetZ);
	}
}
