/*
 * Named places that navigation can jump to, mostly shop sections and loadout screens, with None as
 * 0.
 */
using Valrinix;
using UnityEngine;

namespace Zennolia
{
	public enum Bookmark
	{
		None,
		ShoppingForCrashCoins,
		ShoppingForHealth,
		ShoppingForConsumables,
		ShoppingForSalvage,
		ShoppingForDroids,
		ShoppingForDroidSlots,
		ShoppingForLives,
		DroidLab,
		DroidSquadAssignment,
		UpgradeEquipShip,
		UpgradeEquipLaser,
		UpgradeEquipMech,
		DogfightRanking,
	};

}
