using UnityEngine;

/// <summary>
/// An armour plate registered with a DamageModule; one that operates as ship shields shows its
/// remaining armour as the shield percentage.
/// </summary>
public class ArmorBase : MonoBehaviour
{
	public bool operateAsShipShields;
	public float maxArmor = 100f;
	public float currentArmor = 100f;

	private Collider _collider;

	public float currentArmorPercent
	{
		get { return maxArmor > 0f ? currentArmor / maxArmor : 0f; }
	}

	public bool colliderEnabled
	{
		get { return _collider && _collider.enabled; }
		set
		{
			if (!_collider) _collider = GetComponent<Collider>();
			if (_collider) _collider.enabled = value;
		}
	}
}
