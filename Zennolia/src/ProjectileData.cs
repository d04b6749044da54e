/*
 * Stores a projectile's lifetime and hit-behaviour flags and converts them to and from WyrmTale
 * JSON, with the inherited _key carried as projectileName; Array turns a JSON array into data
 * objects through the explicit cast.
 */
using System.Collections.Generic;
using WyrmTale;

public class ProjectileData : GameData {
	public float _lifeTime;
	public bool _killExplodeOnHit;
	public bool _killOnHitEnvironment;
	public bool _detailedCollisionImpact;
	public bool _canDisappearWhileOnScreen;

	public static implicit operator JSON(ProjectileData value) {
		return new JSON {
			{"projectileName", value._key},
			{"lifeTime", value._lifeTime},
			{"killExplodeOnHit", value._killExplodeOnHit},
			{"killOnHitEnvironment", value._killOnHitEnvironment},
			{"detailedCollisionImpact", value._detailedCollisionImpact},
			{"canDisappearWhileOnScreen", value._canDisappearWhileOnScreen}
		};
	}

	/// <summary>
	/// Keys that are absent fall back to the passed defaults: 0 lifetime, false for every flag and
	/// an empty key. A JSON object with no flags therefore yields a projectile with all of them
	/// off.
	/// </summary>
	public static explicit operator ProjectileData(JSON json) {
		return new ProjectileData {
			_key = json.ToString("projectileName", string.Empty),
			_lifeTime = json.ToFloat("lifeTime", 0.0f),
			_killExplodeOnHit = json.ToBoolean("killExplodeOnHit", false),
			_killOnHitEnvironment = json.ToBoolean("killOnHitEnvironment", false),
			_detailedCollisionImpact = json.ToBoolean("detailedCollisionImpact", false),
			_canDisappearWhileOnScreen = json.ToBoolean("canDisappearWhileOnScreen", false)
		};
	}

	/// <summary>
	/// Keeps input order; a null array throws at array.Length.
	/// </summary>
	public static ProjectileData[] Array(JSON[] array) {
		List<ProjectileData> items = new List<ProjectileData>();

		for (int i = 0; i < array.Length; ++i) {
			items.Add((ProjectileData) array[i]);
		}

		return items.ToArray();
	}
}
