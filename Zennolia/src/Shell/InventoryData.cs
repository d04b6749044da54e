/*
 * Holds a player's currencies, with salvage and crash coin each split into free and paid totals,
 * and the collections of owned items. The constructor creates every collection empty, so a new
 * instance can be enumerated without null checks.
 */
using System.Collections.Generic;

namespace Shell
{
	/// <summary>
	/// Currencies and owned items of a player, each collection keyed by inventory id.
	/// </summary>
	public class InventoryData
	{
		/// <summary>
		/// Only Crystals has a public setter, so it is the only collection another class can
		/// replace; the others can only be filled in place.
		/// </summary>
		public InventoryData()
		{
			Ships = new Dictionary<long, ShipData>();
			Upgrades = new Dictionary<long, UpgradeData>();
			UpgradesByTemplateId = new Dictionary<string, UpgradeData>();
			Droids = new Dictionary<long, DroidData>();
			Consumables = new Dictionary<long, ConsumableData>();
			LabDroids = new Dictionary<long, LabDroidData>();
			// Unlike the other collections, crystals are kept in a plain array rather than a
			// dictionary keyed by id.
			Crystals = new CrystalData[0];
			DogfightCrystals = new Dictionary<long, DogfightCrystalData>();
		}

		public long FreeSalvage { get; set; }
		public long PaidSalvage { get; set; }
		public long PaidCrashCoin { get; set; }
		public long FreeCrashCoin { get; set; }
		public long DroidPart { get; set; }

		public Dictionary<long, ShipData> Ships { get; private set; }
		public Dictionary<long, UpgradeData> Upgrades { get; private set; }
		public Dictionary<string, UpgradeData> UpgradesByTemplateId { get; private set; }
		public Dictionary<long, DroidData> Droids { get; private set; }
		public Dictionary<long, ConsumableData> Consumables { get; private set; }
		public IDictionary<long, LabDroidData> LabDroids { get; private set; }
		public CrystalData[] Crystals { get; set; }
		public IDictionary<long, DogfightCrystalData> DogfightCrystals { get; private set; }
	}
}
