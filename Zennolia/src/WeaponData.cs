/*
 * Holds a weapon's firing, ammo, spread, overheat, spool, charge and turret tuning as public
 * fields and converts it to and from WyrmTale JSON. The implicit operator lets a WeaponData be
 * handed wherever JSON is expected, while loading needs an explicit cast. Array applies that cast
 * to each element of a JSON array. The weapon's identifier is the inherited _key, carried under
 * weaponName.
 */
using System.Collections.Generic;
using WyrmTale;

public class WeaponData : GameData {
	// auto-fire settings
	public string _ammoName;
	public int _burstSize;
	public float _burstIntervalSecs;

	public float _fireRateSecs; // time between bullets

	public float _turretCount;
	public float _muzzleVelocity;

	// ammo counts
	public int _startingAmmo;
	/// <summary>
	/// _startingAmmo and _maxAmmo are separate ints; neither the reader nor the writer relates them
	/// to each other or to _useAmmo.
	/// </summary>
	public int _maxAmmo;
	public bool _useAmmo;

	// projectile accuracy
	public string _projectileFireMode;
	public float _maxSpreadAngle;
	public int _numberOfShotsToMaxSpread;
	public float _spreadCooldownDuration;

	public bool _fireOneShotPerTurret;
	public bool _instantiateAtMuzzleYPos;
	public int _shotsPerFireEvent;
	public string _cycleMode;

	// overheating
	public float _overheatPerBullet;
	public float _overheatCoolRate;
	public float _overheatLetGoCooldown;
	public string _overheatCurveType;

	// spool
	public string _spoolType;
	/// <summary>
	/// Stored beside _spoolType as a separate flag; loading sets the two independently.
	/// </summary>
	public bool _overrideSpoolType;
	public float _spoolUpDuration;
	public float _spoolDownDuration;

	public bool _fireWhileSpooling;
	public bool _firePrimed;
	public bool _chargeBeforeFire;
	public float _minChargeTime;
	public float _chargeTimeUntilLoop;

	public bool _chargeWhileActivateHeld;

	/// <summary>
	/// Like the other type and mode strings here, this is free text that defaults to an empty
	/// string, and no value is checked on load.
	/// </summary>
	public string _launchPointTypeUsed;
	// turret behavior
	public bool _directedWeapon;
	public float _turretRotationSpeed;
	public float _shotgunBulletsPerFire;


	/// <summary>
	/// Writes each declared field under its own name minus the underscore, matching the reader key
	/// for key, so a round trip keeps names aligned.
	/// </summary>
	public static implicit operator JSON(WeaponData value) {
		return new JSON {
			{"weaponName", value._key},
			{"ammoName", value._ammoName},
			{"burstSize", value._burstSize},
			{"burstIntervalSecs", value._burstIntervalSecs},
			{"fireRateSecs", value._fireRateSecs},
			{"turretCount", value._turretCount},
			{"muzzleVelocity", value._muzzleVelocity},
			{"startingAmmo", value._startingAmmo},
			{"maxAmmo", value._maxAmmo},
			{"useAmmo", value._useAmmo},
			{"projectileFireMode", value._projectileFireMode},
			{"maxSpreadAngle", value._maxSpreadAngle},
			{"numberOfShotsToMaxSpread", value._numberOfShotsToMaxSpread},
			{"spreadCooldownDuration", value._spreadCooldownDuration},
			{"fireOneShotPerTurret", value._fireOneShotPerTurret},
			{"instantiateAtMuzzleYPos", value._instantiateAtMuzzleYPos},
			{"shotsPerFireEvent", value._shotsPerFireEvent},
			{"cycleMode", value._cycleMode},
			{"overheatPerBullet", value._overheatPerBullet},
			{"overheatCoolRate", value._overheatCoolRate},
			{"overheatLetGoCooldown", value._overheatLetGoCooldown},
			{"overheatCurveType", value._overheatCurveType},
			{"spoolType", value._spoolType},
			{"overrideSpoolType", value._overrideSpoolType},
			{"spoolUpDuration", value._spoolUpDuration},
			{"spoolDownDuration", value._spoolDownDuration},
			{"fireWhileSpooling", value._fireWhileSpooling},
			{"firePrimed", value._firePrimed},
			{"chargeBeforeFire", value._chargeBeforeFire},
			{"minChargeTime", value._minChargeTime},
			{"chargeTimeUntilLoop", value._chargeTimeUntilLoop},
			{"chargeWhileActivateHeld", value._chargeWhileActivateHeld},
			{"launchPointTypeUsed", value._launchPointTypeUsed},
			{"directedWeapon", value._directedWeapon},
			{"turretRotationSpeed", value._turretRotationSpeed},
			{"shotgunBulletsPerFire", value._shotgunBulletsPerFire}
		};
	}

	/// <summary>
	/// Each key falls back to 0, false or an empty string when absent, so a JSON object that lacks
	/// a value gives a weapon with that setting zeroed or off.
	/// </summary>
	public static explicit operator WeaponData(JSON json) {
		return new WeaponData {
			_key = json.ToString("weaponName", string.Empty),
			_ammoName = json.ToString("ammoName", string.Empty),
			_burstSize = json.ToInt("burstSize", 0),
			_burstIntervalSecs = json.ToFloat("burstIntervalSecs", 0.0f),
			_fireRateSecs = json.ToFloat("fireRateSecs", 0.0f),
			_turretCount = json.ToInt("turretCount", 0),
			_muzzleVelocity = json.ToInt("muzzleVelocity", 0),
			_startingAmmo = json.ToInt("startingAmmo", 0),
			_maxAmmo = json.ToInt("maxAmmo", 0),
			_useAmmo = json.ToBoolean("useAmmo", false),
			_projectileFireMode = json.ToString("projectileFireMode", string.Empty),
			_maxSpreadAngle = json.ToFloat("maxSpreadAngle", 0.0f),
			_numberOfShotsToMaxSpread = json.ToInt("numberOfShotsToMaxSpread", 0),
			_spreadCooldownDuration = json.ToFloat("spreadCooldownDuration", 0.0f),
			_fireOneShotPerTurret = json.ToBoolean("fireOneShotPerTurret", false),
			_instantiateAtMuzzleYPos = json.ToBoolean("instantiateAtMuzzleYPos", false),
			_shotsPerFireEvent = json.ToInt("shotsPerFireEvent", 0),
			_cycleMode = json.ToString("cycleMode", string.Empty),
			_overheatPerBullet = json.ToFloat("overheatPerBullet", 0.0f),
			_overheatCoolRate = json.ToFloat("overheatCoolRate", 0.0f),
			_overheatLetGoCooldown = json.ToFloat("overheatLetGoCooldown", 0.0f),
			_overheatCurveType = json.ToString("overheatCurveType", string.Empty),
			_spoolType = json.ToString("spoolType", string.Empty),
			_overrideSpoolType = json.ToBoolean("overrideSpoolType", false),
			_spoolUpDuration = json.ToFloat("spoolUpDuration", 0.0f),
			_spoolDownDuration = json.ToFloat("spoolDownDuration", 0.0f),
			_fireWhileSpooling = json.ToBoolean("fireWhileSpooling", false),
			_firePrimed = json.ToBoolean("firePrimed", false),
			_chargeBeforeFire = json.ToBoolean("chargeBeforeFire", false),
			_minChargeTime = json.ToFloat("minChargeTime", 0.0f),
			_chargeTimeUntilLoop = json.ToFloat("chargeTimeUntilLoop", 0.0f),
			_chargeWhileActivateHeld = json.ToBoolean("chargeWhileActivateHeld", false),
			_launchPointTypeUsed = json.ToString("launchPointTypeUsed", string.Empty),
			_directedWeapon = json.ToBoolean("directedWeapon", false),
			_turretRotationSpeed = json.ToFloat("turretRotationSpeed", 0.0f),
			_shotgunBulletsPerFire = json.ToFloat("shotgunBulletsPerFire", 0.0f)
		};
	}
	/// <summary>
	/// Converts in input order. An empty array gives an empty result, and a null one throws at
	/// array.Length.
	/// </summary>
	public static WeaponData[] Array(JSON[] array) {
		List<WeaponData> items = new List<WeaponData>();

		for (int i = 0; i < array.Length; ++i) {
			items.Add((WeaponData) array[i]);
		}

		return items.ToArray();
	}

}
