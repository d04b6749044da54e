/// <summary>
/// Receives a SimpleCollisionObject entering or leaving a trigger.
/// </summary>
public interface ISimpleTriggerCollisionHandler
{
	void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject);
	void OnSimpleTriggerExit(SimpleCollisionObject simpleObject);
}
