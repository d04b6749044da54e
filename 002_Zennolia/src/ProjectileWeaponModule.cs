using UnityEngine;
using CustomExtensions;

/// <summary>
/// A gun: while active it fires its projectile from each muzzle point at its rate of fire.
/// </summary>
public class ProjectileWeaponModule : AbilityModule
{
	public enum ProjectileOverheatCurveTypes
	{
		Default
	}

	public GameObject projectilePrefab;
	public Transform[] muzzlePoints = new Transform[0];
	public float MuzzleVelocity = 50f;
	public float fireInterval = 0.25f;
	public int shotsFired;

	private float _fireTimer;
	private float _damageDealt;

	public float damageDealt
	{
		get { return _damageDealt; }
	}

	/// <summary>
	/// Bodies this gun's projectiles pass through.
	/// </summary>
	public System.Collections.Generic.List<BodyModule> friendlyBodies = new System.Collections.Generic.List<BodyModule>();

	public void AddFriendlyBody(BodyModule body)
	{
		if (!friendlyBodies.Contains(body)) friendlyBodies.Add(body);
	}

	public override void ActivateAbility()
	{
		base.ActivateAbility();
		_fireTimer = 0f;
	}

	private void Update()
	{
		if (!_abilityActive || !isInitialized) return;
		_fireTimer -= Time.deltaTime;
		if (_fireTimer <= 0f)
		{
			FireProjectile();
			_fireTimer += fireInterval;
		}
	}

	public void FireProjectile()
	{
		if (!projectilePrefab) return;
		shotsFired++;
		Transform[] points = muzzlePoints.Length > 0 ? muzzlePoints : new[] { transform };
		foreach (Transform point in points)
		{
			GameObject projectile = gameObject.InstantiatePooled(projectilePrefab, point.position, point.rotation);
			if (!projectile) continue;
			ProjectileScript script = projectile.GetComponent<ProjectileScript>();
			if (script) script.SetupOnFired(entity.gameObject, MuzzleVelocity, this);
			Rigidbody rigidbody = projectile.GetComponent<Rigidbody>();
			if (rigidbody) rigidbody.velocity = point.forward * MuzzleVelocity;
			Collider projectileCollider = projectile.GetComponent<Collider>();
			if (!projectileCollider) continue;
			foreach (BodyModule body in friendlyBodies)
			{
				foreach (Collider bodyCollider in body.GetComponentsInChildren<Collider>()) Physics.IgnoreCollision(projectileCollider, bodyCollider);
			}
		}
	}

	public void RecordDamageDealt(float damage)
	{
		_damageDealt += damage;
	}
}
