using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The numbers and words that pop up over units: damage, healing, shield hits and resisted effects.
/// </summary>
public class PopupNumbersManager : Singleton<PopupNumbersManager>
{
	public struct Popup
	{
		public Vector3 position;
		public float value;
		public string text;
		public DamageNumberTypes type;
		public float percentage;
	}

	public List<Popup> popups = new List<Popup>();

	public void CreateDamageNumber(Vector3 position, float value, DamageNumberTypes type, Vector3 direction, bool isPlayer, float shieldPercentage = 0f, bool criticalHit = false)
	{
		popups.Add(new Popup { position = position, value = value, type = type });
	}

	public void CreateDamageNumber(Vector3 position, float value, DamageTypes damageType, Vector3 direction, bool isPlayer)
	{
		popups.Add(new Popup { position = position, value = value, type = damageType == DamageTypes.Healing ? DamageNumberTypes.Health : DamageNumberTypes.NormalDamage });
	}

	/// <summary>
	/// A number over an object, with the fraction (0 to 1) of its life or shield left.
	/// </summary>
	public void CreateDamageNumber(GameObject target, float value, DamageNumberTypes type, Vector3 direction, bool isPlayer, float percentage)
	{
		popups.Add(new Popup { position = target.transform.position, value = value, type = type, percentage = percentage });
	}

	public void CreateParryPopupText(Vector3 position)
	{
		popups.Add(new Popup { position = position, text = "Parry" });
	}

	public void CreateResistPopupText(Vector3 position, StatusEffects effect)
	{
		popups.Add(new Popup { position = position, text = "Resist " + effect });
	}

	/// <summary>
	/// A number over an entity, shown after the delay (seconds).
	/// </summary>
	public void CreatePopupNumber(Entity entity, float value, PopupNumberTypes type, float delay)
	{
		popups.Add(new Popup { position = entity.body.position, value = value, text = type.ToString() });
	}
}
