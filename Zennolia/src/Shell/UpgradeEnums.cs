/*
 * Upgrade slots, their categories and ownership states.
 */
using Valrinix;
using UnityEngine;
#pragma warning disable 1591

namespace Shell
{
	/// <summary>
	/// The name prefixes Body, Mech and Fighter line up with UpgradeCategory, and GetUpgrades keys
	/// ids by this type.
	/// </summary>
	public enum UpgradeType
	{
		BodyArmor,
		BodyShield,
		BodyEngine,
		BodyPaint,
		MechSwordBlade,
		MechSwordCharger,
		MechShield,
		MechGrappleArm,
		MechGrappleThrow,
		FighterLaserCannon,
		FighterLaserAmmo,
		FighterLaserAttachment,
		FighterMissileLauncher,
		FighterMissilePayload,
	}

	public enum UpgradeCategory
	{
		Body,
		Fighter,
		Mech,
	}

	public enum UpgradeStatus
	{
		None,
		Uncompleted,
		Completed,
		Owned,
		Equipped
	}
}
