/*
 * Reusable record of a projectile turned aside, naming the collider and object that did it and
 * how: reflected, prism, parried or bounced.
 */
using UnityEngine;

public class ProjectileDeflectedEvent : ReusableObjectBase<ProjectileDeflectedEvent>
{
	public enum DeflectionType
	{
		Reflected,
		Prism,
		Parried,
		Bounce
	}

	public DeflectionType deflectionType;
	public ProjectileScript projectile;
	public Collider deflectingCollider;
	public GameObject deflectingObject;

	/// <summary>
	/// Overwrites every field, so nothing from an earlier use survives, and returns this for
	/// chaining.
	/// </summary>
	public ProjectileDeflectedEvent Init(DeflectionType deflectionType, ProjectileScript projectile, Collider deflectingCollider, GameObject deflectingObject)
	{
		this.deflectionType = deflectionType;
		this.projectile = projectile;
		this.deflectingCollider = deflectingCollider;
		this.deflectingObject = deflectingObject;
		return this;
	}
}
