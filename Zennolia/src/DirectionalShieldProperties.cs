using UnityEngine;

/// <summary>
/// A shield raised in one direction. While its owner holds it, it drains shieldEnergyCost energy
/// per second from the owner; with no owner it stands alone and costs nothing.
/// </summary>
public class DirectionalShieldProperties : MonoBehaviour
{
	public float shieldEnergyCost;

	private Entity _owner;

	public void SetParent(GameObject parent)
	{
		_owner = parent ? parent.GetComponent<Entity>() : null;
	}

	private void Update()
	{
		if (_owner && shieldEnergyCost > 0f)
		{
			_owner.energy.UseEnergy(shieldEnergyCost, EnergyUseageType.PerRealWorldSecond, 0f, -1f, true);
		}
	}
}
