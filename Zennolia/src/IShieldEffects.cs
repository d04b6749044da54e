using UnityEngine;

/// <summary>
/// The visuals of a ship's shields, on its ShipShield socket.
/// </summary>
public interface IShieldEffects
{
	void CreateDirectionalShieldHit(Vector3 direction, Color color, float shieldPercentage);
	void CreateShieldsDownEffect();
	void CreateShieldsPop(Color color);
	void CreateShieldsRechargeCompleteEffect();
	void CreateShieldsRechargeStartEffect(float currentShields, float maxShields, float rechargeRate);
	void KillDirectionalShieldHitEffects();
	void KillShieldEffects();
	void KillShieldPopEffects();
	void KillShieldRechargeEffects();
	void KillShieldsDownEffects();
}
