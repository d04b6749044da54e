/// <summary>
/// A component told by the TriggerCollisionRootHandler beside it about entities entering and leaving.
/// </summary>
public interface IEntityTriggerCollisionListener
{
	void OnEntityTriggerEnter(Entity triggerEntity);
	void OnEntityTriggerExit(Entity triggerEntity);
}
