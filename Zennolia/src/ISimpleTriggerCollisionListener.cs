/// <summary>
/// Receives the same simple-object enter and exit calls as the handler interface.
/// </summary>
public interface ISimpleTriggerCollisionListener
{
	void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject);
	void OnSimpleTriggerExit(SimpleCollisionObject simpleObject);
}
