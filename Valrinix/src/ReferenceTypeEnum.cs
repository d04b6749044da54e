/// <summary>
/// What a sensor contact rests on. A lower value is stronger evidence: a sensor entry takes the
/// type of a later report only when that type is lower. The lower-case names are the AI's own,
/// the others the sensors' (PhysicalObject: inside a sensor trigger; Normal: a target handed
/// down; the rest are events).
/// </summary>
public enum ReferenceTypeEnum : byte
{
	DirectSight,
	PhysicalObject,
	visible,
	Normal,
	report,
	majorevent,
	Explosion,
	WeaponFired,
	HackRope,
	minorevent
}
