/// <summary>
/// Pooled event for an entity's destruction; Init sets the entity and killing damage, then returns
/// itself.
/// </summary>
public class EntityDestroyedEvent : ReusableObjectBase<EntityDestroyedEvent>
{
	public Entity entity;
	public DamageInfo killingDamage;

	public EntityDestroyedEvent Init(Entity entity, DamageInfo killingDamage)
	{
		this.entity = entity;
		this.killingDamage = killingDamage;
		return this;
	}
}
