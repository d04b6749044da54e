using UnityEngine;
using CustomExtensions;

/// <summary>
/// An ability that raises a directional shield in front of the entity while active.
/// </summary>
public class DirectionalShieldModule : AbilityModule
{
	public GameObject shieldPrefab;

	private GameObject _shield;

	public override void ActivateAbility()
	{
		base.ActivateAbility();
		if (shieldPrefab && !_shield)
		{
			_shield = gameObject.InstantiatePooled(shieldPrefab, transform.position, transform.rotation);
			_shield.transform.parent = transform;
			DirectionalShieldProperties properties = _shield.GetComponentInChildren<DirectionalShieldProperties>();
			if (properties) properties.SetParent(entity ? entity.gameObject : null);
		}
	}

	public override void DeactivateAbility()
	{
		base.DeactivateAbility();
		if (_shield)
		{
			gameObject.DestroyPooled(_shield);
			_shield = null;
		}
	}

	/// <summary>
	/// Lowers the shield when something other than the ability input ends it.
	/// </summary>
	public void ManualDeactivateAbility()
	{
		DeactivateAbility();
	}
}
