/// <summary>
/// A visual that builds up while a weapon charges.
/// </summary>
public interface IWeaponChargeEffect
{
	void Charge(float chargeDuration);
	void CancelCharge();
}
