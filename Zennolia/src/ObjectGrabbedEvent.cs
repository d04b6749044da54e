using UnityEngine;

/// <summary>
/// Sent when one object takes hold of another or lets it go.
/// </summary>
public class ObjectGrabbedEvent : ReusableObjectBase<ObjectGrabbedEvent>
{
	public enum GrabbedGameplayEventType
	{
		Attached,
		Released
	}

	public GrabbedGameplayEventType eventType;
	public GameObject grabbingObject;
	public GameObject grabbedObject;

	public ObjectGrabbedEvent Init(GrabbedGameplayEventType eventType, GameObject grabbingObject, GameObject grabbedObject)
	{
		this.eventType = eventType;
		this.grabbingObject = grabbingObject;
		this.grabbedObject = grabbedObject;
		return this;
	}
}
