/// <summary>
/// A trigger volume told when an entity first touches it and when its last collider leaves.
/// </summary>
public interface IEntityTriggerCollisionHandler
{
	void OnEntityTriggerEnter(Entity triggerEntity);
	void OnEntityTriggerExit(Entity triggerEntity);
}
