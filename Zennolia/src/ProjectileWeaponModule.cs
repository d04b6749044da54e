using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// A gun: while active it fires its projectile from each muzzle point of the current launch point
/// group at its rate of fire; groups take turns shot by shot. Each shot widens the spread up to
/// MaxSpreadAngle, and it closes again while the gun is idle.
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
	public float MaxSpreadAngle = 0f;
	public float spreadPerShot = 0f;
	public float spreadRecoveryPerSecond = 0f;
	[SerializeField]
	protected int _maxAmmo = -1;
	public int shotsFired;

	protected List<List<Transform>> _launchPointGroups = new List<List<Transform>>();
	protected float _currentSpread;
	protected int _ammoCount;
	private int _currentGroup;
	private float _fireTimer;
	private float _damageDealt;

	public float damageDealt
	{
		get { return _damageDealt; }
	}

	/// <summary>
	/// Bodies this gun's projectiles pass through.
	/// </summary>
	public List<BodyModule> friendlyBodies = new List<BodyModule>();

	public void AddFriendlyBody(BodyModule body)
	{
		if (!friendlyBodies.Contains(body)) friendlyBodies.Add(body);
	}

	/// <summary>
	/// Shots left; a gun with no maximum (-1) never runs out.
	/// </summary>
	public virtual int ammoCount
	{
		get { return _ammoCount; }
		set { _ammoCount = value; }
	}

	public virtual int maxAmmo
	{
		get { return _maxAmmo; }
	}

	public override void Initialize()
	{
		base.Initialize();
		ResetModule();
	}

	/// <summary>
	/// Gathers the launch points (one group per muzzle point) and refills the ammo.
	/// </summary>
	protected virtual void ResetModule()
	{
		_launchPointGroups.Clear();
		foreach (Transform point in muzzlePoints.Length > 0 ? muzzlePoints : new[] { transform })
		{
			_launchPointGroups.Add(new List<Transform> { point });
		}
		_currentGroup = 0;
		_currentSpread = 0f;
		_ammoCount = _maxAmmo;
	}

	public List<Transform> GetCurrentMuzzlePoints()
	{
		return _launchPointGroups[_currentGroup % _launchPointGroups.Count];
	}

	public override void ActivateAbility()
	{
		base.ActivateAbility();
		_fireTimer = 0f;
	}

	private void Update()
	{
		if (!_abilityActive || !isInitialized)
		{
			_currentSpread = Mathf.Max(0f, _currentSpread - spreadRecoveryPerSecond * Time.deltaTime);
			return;
		}
		_fireTimer -= Time.deltaTime;
		if (_fireTimer <= 0f)
		{
			FireProjectile(true, shotsFired == 0);
			_fireTimer += fireInterval / _freezeAttackSpeedScalar;
		}
	}

	public void FireProjectile()
	{
		FireProjectile(true, true);
	}

	/// <summary>
	/// One projectile from each muzzle point of the current group, turned by a random angle within
	/// the current spread.
	/// </summary>
	public void FireProjectile(bool initialShot, bool firstShotInBurst)
	{
		if (!projectilePrefab || _launchPointGroups.Count == 0 || _maxAmmo >= 0 && _ammoCount <= 0) return;
		shotsFired++;
		if (_maxAmmo >= 0) _ammoCount--;
		foreach (Transform point in GetCurrentMuzzlePoints())
		{
			Quaternion rotation = point.rotation * Quaternion.Euler(0f, Random.Range(-_currentSpread, _currentSpread) * 0.5f, 0f);
			GameObject projectile = gameObject.InstantiatePooled(projectilePrefab, point.position, rotation);
			if (!projectile) continue;
			Rigidbody body = projectile.GetComponent<Rigidbody>();
			if (body) body.velocity = projectile.transform.forward * MuzzleVelocity;
			ProjectileScript script = projectile.GetComponent<ProjectileScript>();
			if (script) script.SetupOnFired(entity.gameObject, MuzzleVelocity, this);
			Collider projectileCollider = projectile.GetComponent<Collider>();
			if (projectileCollider)
			{
				foreach (BodyModule friendly in friendlyBodies)
				{
					foreach (Collider bodyCollider in friendly.GetComponentsInChildren<Collider>()) Physics.IgnoreCollision(projectileCollider, bodyCollider);
				}
			}
			MuzzleScript muzzle = point.GetComponent<MuzzleScript>();
			if (muzzle) muzzle.ShotFiredFromMuzzle(initialShot, firstShotInBurst);
		}
		_currentGroup = (_currentGroup + 1) % _launchPointGroups.Count;
		_currentSpread = Mathf.Min(MaxSpreadAngle, _currentSpread + spreadPerShot);
	}

	public void StopMuzzleChargeSound()
	{
		foreach (List<Transform> group in _launchPointGroups)
		{
			foreach (Transform point in group)
			{
				MuzzleScript muzzle = point.GetComponent<MuzzleScript>();
				if (muzzle) muzzle.EndChargeSound();
			}
		}
	}

	public void RecordDamageDealt(float damage)
	{
		_damageDealt += damage;
	}
}
