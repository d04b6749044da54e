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
			Rigidbody body = projectile.GetComponent<Rigidbody>();
			if (body) body.velocity = point.forward * MuzzleVelocity;
		}
	}

	public void RecordDamageDealt(float damage)
	{
		_damageDealt += damage;
	}
}
