/*
 * Reusable record of a projectile's end: the projectile, the object it hit and its id.
 */
using UnityEngine;

public class ProjectileDestroyedEvent : ReusableObjectBase<ProjectileDestroyedEvent>
{
	public ProjectileScript projectile;
	public GameObject hitObject;
	public int projectileID;

	/// <summary>
	/// Overwrites all three fields and returns this for chaining.
	/// </summary>
	public ProjectileDestroyedEvent Init(ProjectileScript projectile, GameObject hitObject, int projectileID)
	{
		this.projectile = projectile;
		this.hitObject = hitObject;
		this.projectileID = projectileID;
		return this;
	}
}
