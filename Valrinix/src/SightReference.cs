using UnityEngine;

/// <summary>
/// One object the sensors know of: how it was sensed, how well (heat rises toward 1 while it is
/// seen and sets the visibility state), where and how fast it was last seen, and how many sensor
/// triggers hold it (refCount; it starts at the one that found it).
/// </summary>
public class SightReference
{
	public ReferenceTypeEnum refType;
	public GameObject gameObject;
	public VisibilityStates visibilityState = VisibilityStates.UNAWARE;
	public Vector3 lastSeenLocation;
	public Vector3 lastKnownVelocity;
	public float curHeat;
	public float heatGainRate = 1f;
	public bool LOS;
	public int refCount = 1;

	public SightReference(ReferenceTypeEnum type, GameObject obj)
	{
		refType = type;
		gameObject = obj;
		lastSeenLocation = obj.transform.position;
	}

	public SightReference(ReferenceTypeEnum type, GameObject obj, float heatGain) : this(type, obj)
	{
		heatGainRate = heatGain;
	}
}
