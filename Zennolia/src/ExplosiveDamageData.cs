/*
 * Holds one explosive's push and damage tuning as plain public fields and converts it to and from
 * a WyrmTale JSON object. Writing goes through an implicit operator, so an instance can be passed
 * wherever JSON is expected. Reading needs an explicit cast, and Array applies that cast to each
 * element of a JSON array. The explosive's identifier lives in the inherited _key and travels
 * under the key explosiveName.
 */
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

public class ExplosiveDamageData : GameData {
	public float _pushRadius;
	public float _radiusBuffer;
	public string _impactFalloffCurveType;

	public float _pushForceAtEpicenter;
	public float _pushForceDuration;
	public bool _dampenFromMass;

	public float _minDamage;
	public float _maxDamage;
	public string[] _damageTypes;
	public bool _damageOverflow;

	public bool _stunDamage;
	public float _damageRadius;
	/// <summary>
	/// _addedDamageTags is a string array and _addedDamageValues an int array; each is loaded on
	/// its own and is null when its key is absent.
	/// </summary>
	public string[] _addedDamageTags;
	public int[] _addedDamageValues;

	/// <summary>
	/// Writes each field under its own name without the leading underscore. Only _key is renamed,
	/// to explosiveName, which matches the reader below, so a round trip keeps every value on the
	/// same key.
	/// </summary>
	public static implicit operator JSON(ExplosiveDamageData value) {
		return new JSON {
			{"explosiveName", value._key},
			{"pushRadius", value._pushRadius},
			{"radiusBuffer", value._radiusBuffer},
			{"impactFalloffCurveType", value._impactFalloffCurveType},
			{"pushForceAtEpicenter".ToString(), value._pushForceAtEpicenter},
			{"pushForceDuration", value._pushForceDuration},
			{"dampenFromMass".ToString(), value._dampenFromMass},
			{"minDamage", value._minDamage},
			{"maxDamage", value._maxDamage},
			{"damageTypes".ToString(), value._damageTypes},
			{"damageOverflow", value._damageOverflow},
			{"stunDamage", value._stunDamage},
			{"damageRadius", value._damageRadius},
			{"addedDamageTags".ToString(), value._addedDamageTags},
			{"addedDamageValues", value._addedDamageValues}
		};
	}

	/// <summary>
	/// Each read passes a fallback: 0 for numbers, false for flags, an empty string for text and
	/// null for the three arrays. Callers must therefore null-check _damageTypes, _addedDamageTags
	/// and _addedDamageValues.
	/// </summary>
	public static explicit operator ExplosiveDamageData(JSON json) {
		return new ExplosiveDamageData {
			_key = json.ToString("explosiveName", string.Empty),
			_pushRadius = json.ToFloat("pushRadius", 0.0f),
			_radiusBuffer = json.ToFloat("radiusBuffer", 0.0f),
			_impactFalloffCurveType = json.ToString("impactFalloffCurveType", string.Empty),
			_pushForceAtEpicenter = json.ToFloat("pushForceAtEpicenter".ToString(), 0.0f),
			_pushForceDuration = json.ToFloat("pushForceDuration", 0.0f),
			_dampenFromMass = json.ToBoolean("dampenFromMass".ToString(), false),
			_minDamage = json.ToFloat("minDamage", 0.0f),
			_maxDamage = json.ToFloat("maxDamage", 0.0f),
			_damageTypes = json.ToArray("damageTypes".ToString(), (string[]) null),
			_damageOverflow = json.ToBoolean("damageOverflow", false),
			_stunDamage = json.ToBoolean("stunDamage", false),
			_damageRadius = json.ToFloat("damageRadius", 0.0f),
			_addedDamageTags = json.ToArray("addedDamageTags".ToString(), (string[]) null),
			_addedDamageValues = json.ToArray("addedDamageValues", (int[]) null)
		};
	}

	/// <summary>
	/// Casts each element in order through the explicit operator. An empty input gives an empty
	/// array, and a null input throws at array.Length.
	/// </summary>
	public static ExplosiveDamageData[] Array(JSON[] array) {
		List<ExplosiveDamageData> items = new List<ExplosiveDamageData>();

		for (int i = 0; i < array.Length; ++i) {
			items.Add((ExplosiveDamageData) array[i]);
		}

		return items.ToArray();
	}
}
