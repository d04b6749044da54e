/// <summary>
/// Reusable record of a projectile meeting a damage collider, and whether the collider was disabled
/// or damage sent. Init sets every field and returns this, so it can be chained.
/// </summary>
public class ProjectileColliderInteractionEvent : ReusableObjectBase<ProjectileColliderInteractionEvent>
{
	public enum InteractionType
	{
		ColliderDisabled,
		DamageSent
	}

	public ProjectileScript projectile;
	public IDamageCollider damageCollider;
	public int projectileID;
	public InteractionType interactionType;

	public ProjectileColliderInteractionEvent Init(ProjectileScript projectile, IDamageCollider damageCollider, int projectileID, InteractionType interactionType)
	{
		this.projectile = projectile;
		this.damageCollider = damageCollider;
		this.projectileID = projectileID;
		this.interactionType = interactionType;
		return this;
	}
}
