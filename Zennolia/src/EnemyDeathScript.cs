using UnityEngine;
using CustomExtensions;

/// <summary>
/// An enemy's death: the pieces broken off its body fly apart from its centre, each with a small
/// explosion, and are cleared away after the debris life; then the unit itself dies.
/// </summary>
public class EnemyDeathScript : UnitDeathBase
{
	public GameObject _subExplosionEffect;

	public float _debrisSpeed = 10f;

	protected float _maxDebrisLife = 5f;

	protected bool _deathAnimationActive;

	protected DamageModule _damageModule;

	protected GameObject _brokenPieces;

	protected virtual void Awake()
	{
		_damageModule = GetComponent<DamageModule>();
		_brokenPieces = new GameObject("BrokenPieces");
	}

	public override void HandleUnitDeath()
	{
		if (_dead) return;
		_deathAnimationActive = false;
		Vector3 center = _damageModule && _damageModule.entity ? _damageModule.entity.transform.position : transform.position;
		foreach (Transform piece in _brokenPieces.transform)
		{
			if (_subExplosionEffect) gameObject.InstantiatePooled(_subExplosionEffect, piece.position, Quaternion.identity);
			Rigidbody body = piece.gameObject.EnsureComponent<Rigidbody>();
			body.isKinematic = false;
			body.velocity = (piece.position - center).normalized * _debrisSpeed;
		}
		Destroy(_brokenPieces, _maxDebrisLife);
		base.HandleUnitDeath();
	}
}
