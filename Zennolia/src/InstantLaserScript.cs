using System;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// A hitscan beam: once fired it casts along its forward for its range and hits what it passes
/// (never its shooter), in order, up to the first thing that blocks it (a damage receiver or the environment, unless the
/// shot pierces). A "reflects" surface bounces it into a child beam. Its animations are fitted to
/// its lifetime.
/// </summary>
public class InstantLaserScript : ProjectileScript
{
	public float _width = 1f;

	public GameObject _reflectBeamPrefab;

	protected InstantLaserScript _childReflectScript;

	private bool _laserFired;

	protected override void OnPoolEnable()
	{
		base.OnPoolEnable();
		_laserFired = false;
		ScaleAnimationSpeed();
	}

	/// <summary>
	/// The beam fires in the first physics step after it has a shooter.
	/// </summary>
	public virtual void FixedUpdate()
	{
		if (_laserFired || !_parent)
		{
			return;
		}
		_laserFired = true;
		ActivateLaser();
	}

	/// <summary>
	/// Casts the beam and returns its length.
	/// </summary>
	protected virtual float ActivateLaser(bool isConstantBeam = false)
	{
		float length = _distance;
		RaycastHit[] hits = Physics.RaycastAll(transform.position, transform.forward, length);
		Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		bool blocked = false;
		foreach (RaycastHit hit in hits)
		{
			Transform hitTransform = hit.collider.transform;
			GameObject hitRoot = hitTransform.GetRootParent().gameObject;
			if (hitTransform.IsChildOf(transform) || hitRoot == _parent || IsSiblingProjectile(hitTransform))
			{
				continue;
			}
			if (CYTagsManager.CheckTag(hitRoot, "reflects"))
			{
				length = hit.distance;
				SpawnChildReflectBeam(false, hit.point, transform.forward - 2f * Vector3.Dot(transform.forward, hit.normal) * hit.normal);
				blocked = true;
				break;
			}
			_lastHitImpactPoint = hit.point;
			_lastHitImpactNormal = hit.normal;
			OnHit(hit.collider, true);
			if (!piercing && (hit.collider.GetInterfaceComponent(typeof(IDamageCollider)) != null || CYTagsManager.CheckTag(hitRoot, "environment")))
			{
				length = hit.distance;
				blocked = true;
				break;
			}
		}
		if (!blocked)
		{
			HandleBeamUnobstructed();
		}
		return length;
	}

	/// <summary>
	/// The visual animations play over the beam's lifetime.
	/// </summary>
	protected virtual void ScaleAnimationSpeed()
	{
		float lifetime = GetLifetime();
		if (lifetime <= 0f)
		{
			return;
		}
		foreach (Animation animation in _visualsAnimation)
		{
			foreach (AnimationState state in animation)
			{
				state.speed = state.length / lifetime;
			}
		}
	}

	/// <summary>
	/// Nothing blocks the beam, so no reflection continues it.
	/// </summary>
	protected virtual void HandleBeamUnobstructed()
	{
		TryKillReflectBeam();
	}

	/// <summary>
	/// A beam of the same kind leaving the reflecting point, credited to the same shooter. An
	/// existing child beam is moved instead unless a fresh one is forced.
	/// </summary>
	protected virtual GameObject SpawnChildReflectBeam(bool forceReflect, Vector3 reflectSpawnPoint, Vector3 reflectVec3)
	{
		Quaternion rotation = Quaternion.LookRotation(reflectVec3);
		if (_childReflectScript && !forceReflect)
		{
			_childReflectScript.transform.SetPositionAndRotation(reflectSpawnPoint, rotation);
			return _childReflectScript.gameObject;
		}
		TryKillReflectBeam();
		GameObject beam = gameObject.InstantiatePooled(_reflectBeamPrefab ? _reflectBeamPrefab : gameObject, reflectSpawnPoint, rotation);
		_childReflectScript = beam.GetComponent<InstantLaserScript>();
		_childReflectScript.SetupOnFired(_parent, _firedVelocity, _parentScript);
		return beam;
	}

	protected virtual void TryKillReflectBeam()
	{
		if (_childReflectScript)
		{
			_childReflectScript.KillProjectile(null);
		}
		_childReflectScript = null;
	}

	public override void KillProjectile(GameObject hitObject)
	{
		TryKillReflectBeam();
		base.KillProjectile(hitObject);
	}
}
