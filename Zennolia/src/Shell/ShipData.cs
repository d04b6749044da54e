/*
 * Represents one owned ship: template id, experience, level, tier, health, offensive loadouts and
 * cached offensive power. Template data comes from the static ShipTemplate.Templates lookup. Power
 * and max health are computed by applying the player data service's modifiers to a fresh stat
 * table from EntityStatManager. GenerateDelta compares two snapshots field by field.
 */
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace Shell
{
	public class ShipData
	{
		public ShipData()
		{
		}

		/// <summary>
		/// Copies the scalar fields only. OffensiveLoadouts stays null and CurrentOffensiveSlot
		/// stays 0 in the copy.
		/// </summary>
		public ShipData(ShipData other)
		{
			TemplateId = other.TemplateId;
			Id = other.Id;
			Xp = other.Xp;
			Level = other.Level;
			Tier = other.Tier;
			Health = other.Health;
			OffensivePower = other.OffensivePower;
		}

		public string TemplateId { get; set; }
		public long Id { get; set; }
		public long Xp { get; set; }
		public long Level { get; set; }
		public long Tier { get; set; }
		public long Health { get; set; }
		public int OffensivePower { get; protected set; }
		public ShipLoadout[] OffensiveLoadouts { get; set; }
		public int CurrentOffensiveSlot { get; set; }

		/// <summary>
		/// Keeps TemplateId and Id from this ship. Each numeric field becomes new minus current.
		/// Example: Level 3 to 5 and Xp 100 to 40 give Level 2 and Xp -60.
		/// </summary>
		public ShipData GenerateDelta(ShipData newShipData)
		{
			ShipData result = new ShipData(this);

			result.Xp = newShipData.Xp - Xp;
			result.Level = newShipData.Level - Level;
			result.Tier = newShipData.Tier - Tier;
			result.Health = newShipData.Health - Health;
			result.OffensivePower = newShipData.OffensivePower - OffensivePower;

			return result;
		}

		/// <summary>
		/// Reads and writes the loadout at CurrentOffensiveSlot. An empty array gives null and
		/// ignores writes. A slot outside the array throws. The JSON conversion guarantees at least
		/// one loadout.
		/// </summary>
		public ShipLoadout OffensiveLoadout
		{
			get
			{
				return (OffensiveLoadouts.Length > 0 ? OffensiveLoadouts[CurrentOffensiveSlot] : null);
			}

			set
			{
				if (OffensiveLoadouts.Length > 0)
				{
					OffensiveLoadouts[CurrentOffensiveSlot] = value;
				}
			}
		}

		/// <summary>
		/// Returns null when TemplateId is not a key in ShipTemplate.Templates.
		/// </summary>
		public ShipTemplate GetTemplate()
		{
			ShipTemplate shipData;
			ShipTemplate.Templates.TryGetValue(this.TemplateId, out shipData);
			return shipData;
		}

		public Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		/// <summary>
		/// Tier is 1-based into the template's icon names. Tier 2 gives IconNames[1], while tier 0
		/// or a tier past the array length gives null.
		/// </summary>
		public string IconName
		{
			get
			{
				ShipTemplate template = GetTemplate();
				int intTier = (int)Tier;
				if (intTier > 0 && intTier <= template.IconNames.Length)
				{
					return template.IconNames[intTier - 1];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Caches the result of GetPower into OffensivePower. GenerateDelta uses this cached value,
		/// so call this first on both snapshots.
		/// </summary>
		public void CalculatePower(IPlayerDataService playerDataService)
		{
			OffensivePower = GetPower(playerDataService);
		}

		/// <summary>
		/// Uses a new stat table each call, so modifiers never pile up across calls.
		/// </summary>
		public int GetPower(IPlayerDataService playerDataService)
		{
			ShipTemplate shipTemplate = GetTemplate();
			Singleton<EntityStatManager> singletonEntityStatManager = Singleton<EntityStatManager>.Instance;
			ModifiedStatTable entityStats = singletonEntityStatManager.CreateModifiableStatTable(shipTemplate.EntityStatKey);
			List<EntityStatModifier> statModifiers = playerDataService.GetShipStatModifiers(this);
			entityStats.AddModifiers(statModifiers);
			return entityStats.GetPowerLevel();
		}

		/// <summary>
		/// Returns the modified max health and lowers current Health to it if above, but never
		/// raises it. Example: Health 120 with max 100 leaves Health 100 and returns 100.
		/// </summary>
		public float CalculateMaxHealth(IPlayerDataService playerDataService)
		{
			ShipTemplate shipTemplate = GetTemplate();
			long newHealth = shipTemplate.Health;

			// Health bonuses from game config entity stats are not serialized in the shipTemplate (from the shipData dictionary), here we push the loadouts to the entity stats table via weapon/module templates and reassign health
			Singleton<EntityStatManager> singletonEntityStatManager = Singleton<EntityStatManager>.Instance;
			ModifiedStatTable entityStats = singletonEntityStatManager.CreateModifiableStatTable(shipTemplate.EntityStatKey);
			List<EntityStatModifier> statModifiers = playerDataService.GetShipStatModifiers(this);
			entityStats.AddModifiers(statModifiers);

			newHealth = (long)entityStats.GetFloat(EntityStatKeys.MaxHealth);

			if (Health > newHealth)
			{
				Health = newHealth;
			}

			return newHealth;
		}

		/// <summary>
		/// Numeric fields are read as ints and widened to long. Id and OffensivePower are left at
		/// 0. An empty loadout list is replaced by a single default loadout. CurrentOffensiveSlot
		/// is taken as is, without a range check.
		/// </summary>
		public static explicit operator ShipData(JSON value)
		{
			var result = new ShipData();
			result.TemplateId = value.ToString("gameData");
			result.Xp = value.ToInt("exp");
			result.Level = value.ToInt("level");
			result.Tier = value.ToInt("tier");
			result.Health = value.ToInt("health");

			var loadoutsData = value.ToArray<JSON>("offensiveLoadouts");
			result.OffensiveLoadouts = new ShipLoadout[loadoutsData.Length];
			for (int i = 0; i < loadoutsData.Length; ++i)
			{
				result.OffensiveLoadouts[i] = (ShipLoadout) loadoutsData[i];
			}
			if (result.OffensiveLoadouts.Length == 0)
			{
				result.OffensiveLoadouts = new ShipLoadout[] { new ShipLoadout() };
			}
			result.CurrentOffensiveSlot = value.ToInt("currentOffensiveSlot");
			return result;
		}
	}
}
