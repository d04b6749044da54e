/// <summary>
/// The kinds a damage can carry; each explosion hit adds Explosion to its set.
/// </summary>
public enum DamageTypes
{
	Add,
	Bug,
	Elec,
	Explosion,
	Fire,
	Healing,
	Ice,
	Impact,
	Laser,
	Sustained
}
