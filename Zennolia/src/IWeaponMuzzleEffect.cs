/// <summary>
/// The effects at a weapon's muzzle: shots, charging and burst cooldown.
/// </summary>
public interface IWeaponMuzzleEffect
{
	void StartCharging(float? chargeDurationBeforeLoop = null);
	void StartChargeLoop();
	void EndCharge(bool useLargeEndChargeEffect = true, bool hideChargeEffect = false);
	void PlayChargeSound(float chargeDuration);
	void EndChargeSound();
	void ShotFiredFromMuzzle(bool initialShot, bool firstShotInBurst);
	void HaltMuzzleFireEffects();
	void StartBoostCooldown(float? cooldownDuration);
	void EndBoostCooldown();
}
