/// <summary>
/// A condition beside a ContextTrigger; the trigger activates for an entity only when all pass.
/// </summary>
public interface IContextTriggerCondition
{
	bool TriggerIsSatisfiedForEntity(Entity triggerEntity);
}
