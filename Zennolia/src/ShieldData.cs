/*
 * Holds a shield's damage-type lists and absorption tuning and converts it to and from WyrmTale
 * JSON, with the inherited _key carried as name; Array casts a whole JSON array one element at a
 * time.
 */
using System.Collections.Generic;
using WyrmTale;

public class ShieldData : GameData {
	public string[] _damageTypes;
	public string[] _overrideTypes;
	public string[] _mitigatedStatusEffects;

	public float _maxDamageAbsorption;
	/// <summary>
	/// The two recharge fields travel under different JSON keys: rechargePerSecond, and
	/// rechargeDelayAfterTakingDamage for the delay field below.
	/// </summary>
	public float _damageAbsorptionRechargePerSecond;
	public float _damageAbsorptionRechargeDelay;

	public static implicit operator JSON(ShieldData value) {
		return new JSON {
			{"name", value._key},
			{"damageTypes", value._damageTypes},
			{"overrideTypes", value._overrideTypes},
			{"mitigatedStatusEffects", value._mitigatedStatusEffects},
			{"maxDamageAbsorption", value._maxDamageAbsorption},
			{"rechargePerSecond", value._damageAbsorptionRechargePerSecond},
			{"rechargeDelayAfterTakingDamage", value._damageAbsorptionRechargeDelay}
		};
	}

	/// <summary>
	/// When a key is absent, the three string arrays default to null, the numbers to 0 and the key
	/// to an empty string.
	/// </summary>
	public static explicit operator ShieldData(JSON json) {
		return new ShieldData {
			_key = json.ToString("name", string.Empty),
			_damageTypes = json.ToArray("damageTypes", (string[]) null),
			_overrideTypes = json.ToArray("overrideTypes", (string[]) null),
			_mitigatedStatusEffects = json.ToArray("mitigatedStatusEffects", (string[]) null),
			_maxDamageAbsorption = json.ToFloat("maxDamageAbsorption", 0.0f),
			_damageAbsorptionRechargePerSecond = json.ToFloat("rechargePerSecond", 0.0f),
			_damageAbsorptionRechargeDelay = json.ToFloat("rechargeDelayAfterTakingDamage", 0.0f)
		};
	}

	/// <summary>
	/// Keeps order; a null input throws at array.Length.
	/// </summary>
	public static ShieldData[] Array(JSON[] array) {
		List<ShieldData> items = new List<ShieldData>();

		for (int i = 0; i < array.Length; ++i) {
			items.Add((ShieldData) array[i]);
		}

		return items.ToArray();
	}
}
