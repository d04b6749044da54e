/*
 * Implements a spore head that follows its attach point horizontally, grows in with an eased
 * scale, and pops on its first positive damage. On popping it tells the parent stalk which point
 * is freed and removes itself through DestroyPooled; hits after that are refused.
 */
using CustomExtensions;
using UnityEngine;

/// <summary>
/// A spore head on a SporeStalk: it grows to full size at its attach point and bursts on any
/// damage, telling the stalk to regrow it.
/// </summary>
public class SporeBobble : MonoBehaviour, IDamageCollider
{
	public float _growTime = 2f;

	[System.NonSerialized]
	public Transform _sporeHeadPoint;

	[System.NonSerialized]
	public SporeStalk _parentStalk;

	[System.NonSerialized]
	public bool _fullyGrown;

	private Vector3 _fullScale;

	private float _growth;

	private bool _active = true;

	private bool _popped;

	private void Awake()
	{
		_fullScale = transform.localScale;
	}

	public void InitializeSporeHead()
	{
		_popped = false;
		// Set _fullyGrown before calling: true starts the head at full size, false at zero scale.
		_growth = _fullyGrown ? 1f : 0f;
		transform.localScale = _fullScale * _growth;
	}

	public void ToggleActive(bool active)
	{
		_active = active;
	}

	private void Update()
	{
		if (_sporeHeadPoint)
		{
			transform.position = new Vector3(_sporeHeadPoint.position.x, transform.position.y, _sporeHeadPoint.position.z);
		}
		if (_active && !_fullyGrown)
		{
			_growth = Mathf.Min(1f, _growth + Time.deltaTime / _growTime);
			_fullyGrown = _growth >= 1f;
			// Smoothstep easing over a linear growth: growth 0.5 gives half scale, and growth 0.25
			// gives 0.0625 × 2.5 = 0.15625 of full size.
			transform.localScale = _fullScale * (_growth * _growth * (3f - 2f * _growth));
		}
	}

	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid = true)
	{
		if (_popped || damage._damageValue <= 0f)
		{
			if (recycleIfInvalid)
			{
				damage.Recycle();
			}
			return false;
		}
		_popped = true;
		if (_parentStalk)
		{
			_parentStalk.SporeHeadDestroyed(_sporeHeadPoint);
		}
		gameObject.DestroyPooled(gameObject);
		return true;
	}

	public bool CanReceiveDamage(Vector3 direction)
	{
		return !_popped;
	}

	public GameObject rootParent => gameObject;

	public bool canBeDamaged => !_popped;
}
