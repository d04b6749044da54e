/*
 * Holds one status effect's type, timing, damage and knockback values plus tag and value arrays.
 * It converts them to and from WyrmTale JSON, with the key stored as effectName, and Array casts a
 * JSON array one element at a time.
 */
using System.Collections.Generic;
using WyrmTale;

public class StatusEffectsData : GameData {
	public string _effectType;
	public float _lifetime;
	public float _inflictChance;
	public float _damagePerSecond;

	public float _knockbackForce;
	public float _knockbackFrameForce;

	/// <summary>
	/// The tags are loaded as string[] and the values as float[], and each is null when its key is
	/// absent.
	/// </summary>
	public string[] _modifiedImpactTags;
	public float[] _modifiedImpactValues;

	public static implicit operator JSON(StatusEffectsData value) {
		return new JSON {
			{"effectName", value._key},
			{"effectType", value._effectType},
			{"lifetime", value._lifetime},
			{"inflictChance", value._inflictChance},
			{"damagePerSecond", value._damagePerSecond},
			{"knockbackForce", value._knockbackForce},
			{"knockbackFrameForce", value._knockbackFrameForce},
			{"modifiedImpactTags", value._modifiedImpactTags},
			{"modifiedImpactValues", value._modifiedImpactValues}
		};
	}

	/// <summary>
	/// Every numeric field falls back to 0 and both strings to empty, so a missing inflictChance
	/// reads as 0.
	/// </summary>
	public static explicit operator StatusEffectsData(JSON json) {
		return new StatusEffectsData {
			_key = json.ToString("effectName", string.Empty),
			_effectType = json.ToString("effectType", string.Empty),
			_lifetime = json.ToFloat("lifetime", 0.0f),
			_inflictChance = json.ToFloat("inflictChance", 0.0f),
			_damagePerSecond = json.ToFloat("damagePerSecond", 0.0f),
			_knockbackForce = json.ToFloat("knockbackForce", 0.0f),
			_knockbackFrameForce = json.ToFloat("knockbackFrameForce", 0.0f),
			_modifiedImpactTags = json.ToArray("modifiedImpactTags", (string[]) null),
			_modifiedImpactValues = json.ToArray("modifiedImpactValues", (float[]) null)
		};
	}

	/// <summary>
	/// A null input throws at array.Length; the output keeps input order.
	/// </summary>
	public static StatusEffectsData[] Array(JSON[] array) {
		List<StatusEffectsData> items = new List<StatusEffectsData>();

		for (int i = 0; i < array.Length; ++i) {
			items.Add((StatusEffectsData) array[i]);
		}

		return items.ToArray();
	}
}
