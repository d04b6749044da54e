/*
 * Ship kinds; None is 0, the value of an unset field.
 */
namespace Shell
{
	public enum ShipType
	{
		None,
		Fighter,
		Mech,
		Bug,
	}
}
