/*
 * Describes purchasable shop entries and enemy unit templates, and builds them from WyrmTale JSON
 * objects. ShopBundle reads its display fields, cost, rewards and category from a JSON object. It
 * maps server category strings to CategoryType and, for some categories, to a localization label
 * key; Array converts a JSON array in order. ExpediteCrystalAnalysisItem is a fixed purchasable
 * whose crash-coin cost comes from the game data service for one crystal. UnitTemplate parses
 * enemy descriptions, including faction, ship type and loot, and pulls the salvage amount out of
 * the loot list.
 */
using System;
using System.Collections.Generic;

namespace Shell
{
	public class ExpediteCrystalAnalysisItem : IPurchasable 
	{
		public ExpediteCrystalAnalysisItem(CrystalData crystalData)
		{
			// The cost is computed once here from the crystal's unlock cost and never queried
			// again.
			Cost = new InventoryItemTemplate("crashCoin", ServicesManager.gameDataService.GetCrystalUnlockCost(crystalData), false, 0);
		}
		
		public string Id { get { return "expedite crystal"; } }
		public string Name { get { return "expedite crystal"; } }
		public string Description { get { return "expedite crystal"; } }
		/// <summary>
		/// Always shows the common crash coin icon.
		/// </summary>
		public UnityEngine.Sprite Icon { get { return Zennolia.ZennoliaController.GetCommonIcon(Zennolia.CommonIcon.CrashCoin); } }
		public ShopBundle.CategoryType Category { get { return ShopBundle.CategoryType.None; } }
		public int Order { get { return 0; } }
		public InventoryItemTemplate Cost { get; protected set; }
	}
	
	public class ShopBundle : IPurchasable
	{
	    public enum CategoryType
        {
            None,
			Salvage,
            Boost,
            BoltOn,
            CrashCoin,
			Upgrade,
			Droid,
			Health,
			DroidSlot,
        }

        public string       TemplateId          { get; set; }
        public string       Name                { get; set; }
        public string       Description         { get; set; }
        public string       IconName            { get; set; }
        /// <summary>
        /// Looked up by IconName on every read; the sprite is not kept here.
        /// </summary>
        public UnityEngine.Sprite Icon            { get { return ServicesManager.remoteAssetService.GetIcon(IconName); } }
        public CategoryType Category            { get; set; }
		/// <summary>
		/// Set only for "boosts" and "boltons" by the JSON conversion; other categories leave it
		/// null.
		/// </summary>
		public string		categoryKey			{ get; set; }
        public int          Order               { get; set; }
        public InventoryItemTemplate Cost       { get; set; }
        public InventoryItemTemplate[] Reward   { get; set; }
		public bool         Available           { get; set; }
        public string Id {get { return TemplateId; } }
		
		public static string GetBuyTitleKey(CategoryType categoryType)
		{
			switch (categoryType)
			{
				case CategoryType.Salvage:
					return LocalizationKey.Title_BuySalvage;
				case CategoryType.Boost:
					return LocalizationKey.Title_BuyBoost;
				case CategoryType.BoltOn:
					return LocalizationKey.Title_BuyBoltOn;
				default:
					// Categories without a key fall back to a readable placeholder; Health, for
					// example, gives "_BUY Health_".
					return string.Format("_BUY {0}_", categoryType);
			}
		}
		
        public static implicit operator WyrmTale.JSON(ShopBundle playerData)
        {
            WyrmTale.JSON json = new WyrmTale.JSON();
            return json;
        }

        /// <summary>
        /// Placeholder bundle with a dummy cost and a single dummy reward; Description, IconName
        /// and TemplateId stay unset.
        /// </summary>
        public static ShopBundle DummyBundle(ShopBundle.CategoryType inCategory, string inTitle)
        {
            ShopBundle item = new ShopBundle();
            item.Category = inCategory;
            item.Name = inTitle;
            item.Cost = InventoryItemTemplate.DummyItem();
            item.Reward = new InventoryItemTemplate[1];
            item.Reward[0] = InventoryItemTemplate.DummyItem();
            return item;
        }

        /// <summary>
        /// TemplateId is not read from the JSON, so Id stays null unless a caller sets it
        /// afterwards.
        /// </summary>
        public static explicit operator ShopBundle(WyrmTale.JSON json)
        {
            ShopBundle item = new ShopBundle();
            item.Name = json.ToString("name");
            item.Description = json.ToString("description");
            item.IconName = json.ToString("icon");
            item.Order = json.ToInt("order");

            // A missing "cost" or "reward" key leaves that property null, so callers must handle
            // bundles without a cost or without rewards.
            if (json.ContainsKey("cost"))
            {
                item.Cost = (InventoryItemTemplate)json.ToJSON("cost");
            }
            else
            {
                item.Cost = null;
            }

            if (json.ContainsKey("reward"))
            {
                item.Reward = InventoryItemTemplate.Array(json.ToArray<WyrmTale.JSON>("reward"));
            }
            else
            {
                item.Reward = null;
            }

            // Every parsed bundle starts as available.
            item.Available = true;

            // A missing or unrecognized category string becomes None, with no label key.
            switch (json.ToString("category"))
            {
				case "boosts":
                    item.Category = CategoryType.Boost;
					item.categoryKey = LocalizationKey.Label_Boost;
                    break;
                case "boltons":
                    item.Category = CategoryType.BoltOn;
					item.categoryKey = LocalizationKey.Label_BoltOn;
                    break;
                case "resources":
                    item.Category = CategoryType.Salvage;
                    break;
				case "upgrades":
					item.Category = CategoryType.Upgrade;
					break;
                case "crashcoins":
                    item.Category = CategoryType.CrashCoin;
                    break;
				default:
					item.Category = CategoryType.None;
					break;
            }
            return item;
        }

        public static ShopBundle[] Array(WyrmTale.JSON[] array)
        {
            var al = new List<ShopBundle>();
            for (int i = 0; i < array.Length; i++)
            {
                // Output keeps the input order, and each element goes through the explicit
                // conversion above.
                al.Add((ShopBundle)array[i]);
            }

            return al.ToArray();
        }
	}

    public class UnitTemplate 
    {
		public string AssetKey          	{ get; set; }
        public string Name              	{ get; set; }
        public string Description       	{ get; set; }
        public InventoryItemTemplate[] Loot { get; set; }
        /// <summary>
        /// Set only by the JSON conversion, from the loot list.
        /// </summary>
        public int Salvage                  { get; private set; }
        public string IconName              { get; protected set; }
        public UnityEngine.Sprite Icon      { get { return ServicesManager.remoteAssetService.GetIcon(IconName); } }
		public int Tier                 	{ get; protected set; }
        public int Difficulty               { get; protected set; }
        public Faction.Id Faction         	{ get; protected set; }
        public ShipType ShipType        	{ get; protected set; }
		
		public string ShipTypeStr
		{
			get 
			{ 
				switch (ShipType)
				{
					// Fighter shares the default branch, so every ship type other than Bug and
					// Mech shows the fighter label.
					case ShipType.Fighter:
					default:
						return LocalizationKey.Label_Fighter;
					case ShipType.Bug:
						return LocalizationKey.Label_Bug;
					case ShipType.Mech:
						return LocalizationKey.Label_Mech;
				}
			}
		}
		
		public string[]	VisibleStats		{ get; protected set; }
		public string[]	DroidVisibleStats	{ get; protected set; }
		
		public static explicit operator UnitTemplate(WyrmTale.JSON value)
        {
            UnitTemplate template 	= new UnitTemplate();
            template.AssetKey       = value.ToString("assetKey");
			template.Name 			= value.ToString("name");
            template.Description    = value.ToString("description");
            template.Tier           = value.ToInt("tier");
            template.IconName       = value.ToString("icon");
            template.Difficulty     = value.ToInt("difficulty");
			// Parsing ignores case, with "None" and "Fighter" passed as the defaults; Enum.Parse
			// throws ArgumentException for a name that is not in the enum.
			template.Faction        = (Faction.Id)Enum.Parse(typeof(Faction.Id), value.ToString("faction", "None"), true);
            template.ShipType       = (ShipType)Enum.Parse(typeof(ShipType), value.ToString("shipType", "Fighter"), true);
			template.VisibleStats	= value.ToArray<string>("visibleStats");
			template.DroidVisibleStats	= value.ToArray<string>("droidVisibleStats");

            WyrmTale.JSON[] lootArray   = value.ToArray<WyrmTale.JSON>("loot");
            InventoryItemTemplate[] loot = new InventoryItemTemplate[lootArray.Length];
            for (int lootIndex = 0; lootIndex < lootArray.Length; ++lootIndex)
            {
                loot[lootIndex] = (InventoryItemTemplate)lootArray[lootIndex];
                // Salvage takes the amount from the last loot entry named "salvage" and stays 0
                // when there is none; that entry also remains in Loot.
                if(loot[lootIndex].Item == "salvage")
                {
                    template.Salvage = loot[lootIndex].Amount;
                }
            }
            template.Loot = loot;

            return template;

        }
    }
}
