/// <summary>
/// The weapon part of the HUD: weapon name, ammo count and capacity effects.
/// </summary>
public interface IWeaponsHUD
{
	void Initialize();
	void SetWeaponType(string name);
	void SetAmmoCount(int ammoCount, float ammoPercent = 1f, int maxAmmoCount = -1);
	void HideAmmoCount();
	void PlayFullCapacityEffect();
	void SetColorActive(bool active);
}
