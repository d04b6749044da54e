/*
 * Holds a player's progress on one upgrade (UpgradeData) and the static catalog of upgrade
 * definitions it refers to (UpgradeTemplate). UpgradeData finds its definition by TemplateId in
 * the shared UpgradeTemplate.Templates dictionary, which must be filled before FragmentProgress or
 * ToString is used. Both types are built from WyrmTale JSON by explicit conversions. A template's
 * Category is derived from its Type through a fixed type-to-category map, and the static lists
 * group the upgrade types by body, fighter and mech in display order. The remaining members turn
 * categories and types into localization label keys.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Zennolia;

namespace Shell
{
	public class UpgradeData
	{
		/// <summary>
		/// Copies all six stored properties, including Id.
		/// </summary>
		public UpgradeData(UpgradeData other)
		{
			Id = other.Id;
			TemplateId = other.TemplateId;
			Cores = other.Cores;
			Fragments = other.Fragments;
			Completed = other.Completed;
			Purchased = other.Purchased;
		}
		
		public UpgradeData()
		{
		}
		
		public long 	Id				{ get; set; }
		public string 	TemplateId		{ get; set; }
		public int		Cores			{ get; set; }
		public int 		Fragments		{ get; set; }
		public bool		Completed		{ get; set; }
		public bool		Purchased		{ get; set; }

		public float FragmentProgress
		{
			// Divides the fragments collected by the number the template requires, so 3 of 12
			// gives 0.25. It throws NullReferenceException when the template is missing, and a
			// template that needs 0 fragments gives infinity or NaN.
			get { return (float)Fragments/(float)GetTemplate().Fragments; }
		}

		public UpgradeTemplate GetTemplate()
		{
			UpgradeTemplate template;
			// Returns null for an unknown id; with the default Dictionary, a null TemplateId
			// throws ArgumentNullException.
			if(UpgradeTemplate.Templates.TryGetValue(TemplateId, out template))
			{
				return template;
			}
			return null;
		}

        public static explicit operator UpgradeData(WyrmTale.JSON value)
        {
            if (value == null)
            {
                return null;
            }

            // Id is not read and stays 0; the template id comes from the "gameData" key.
            return new UpgradeData
            {
                TemplateId = value.ToString("gameData"),
				Cores = value.ToInt("cores"),
				Fragments = value.ToInt("fragments"),
				Completed = value.ToBoolean("completed"),
				Purchased = value.ToBoolean("purchased")
            };
        }
        public override string ToString()
        {
            // Reads FragmentProgress, so the template must already be registered.
            return "Id:" + Id + ", TemplateId: " + TemplateId + ", Cores: " + Cores + ", Fragments: " + Fragments + ", Completed: " + Completed + ", Purchased: " + Purchased + ", FragmentProgress: " + FragmentProgress;
        }
	}
	
	public class UpgradeTemplate
	{
		/// <summary>
		/// These arrays hold the same members, in the same order, as the matching lists in
		/// OrderedUpgradeTypes.
		/// </summary>
		public static UpgradeType[] MechUpgrades = { UpgradeType.MechSwordBlade, UpgradeType.MechShield, UpgradeType.MechSwordCharger, UpgradeType.MechGrappleArm, UpgradeType.MechGrappleThrow };
		public static UpgradeType[] BodyUpgrades = { UpgradeType.BodyArmor, UpgradeType.BodyShield, UpgradeType.BodyEngine, UpgradeType.BodyPaint };
		public static UpgradeType[] FighterUpgrades = { UpgradeType.FighterLaserCannon, UpgradeType.FighterLaserAmmo, UpgradeType.FighterLaserAttachment, UpgradeType.FighterMissileLauncher, UpgradeType.FighterMissilePayload };

		public static readonly Dictionary<UpgradeCategory, List<UpgradeType>> OrderedUpgradeTypes = 
		new Dictionary<UpgradeCategory, List<UpgradeType>>
		{
			{UpgradeCategory.Body, new List<UpgradeType> { 
				UpgradeType.BodyArmor,
				UpgradeType.BodyShield,
				UpgradeType.BodyEngine,
				UpgradeType.BodyPaint
			}},
			{UpgradeCategory.Fighter, new List<UpgradeType> { 
				UpgradeType.FighterLaserCannon,
				UpgradeType.FighterLaserAmmo,
				UpgradeType.FighterLaserAttachment,
				UpgradeType.FighterMissileLauncher,
				UpgradeType.FighterMissilePayload
			}},
			{UpgradeCategory.Mech, new List<UpgradeType> { 
				UpgradeType.MechSwordBlade,
				UpgradeType.MechShield,
				UpgradeType.MechSwordCharger,
				UpgradeType.MechGrappleArm,
				UpgradeType.MechGrappleThrow
			}}
		};

		/// <summary>
		/// Must contain every UpgradeType a template can have, because GetUpgradeCategoryFromType
		/// indexes it directly.
		/// </summary>
		private static Dictionary<UpgradeType, UpgradeCategory> UpgradeTypeCategoryMap = new Dictionary<UpgradeType, UpgradeCategory>
		{
			{UpgradeType.BodyArmor,			UpgradeCategory.Body},
			{UpgradeType.BodyEngine,		UpgradeCategory.Body},
			{UpgradeType.BodyPaint,			UpgradeCategory.Body},
			{UpgradeType.BodyShield,		UpgradeCategory.Body},
			{UpgradeType.MechGrappleArm, 	UpgradeCategory.Mech},
			{UpgradeType.MechGrappleThrow,	UpgradeCategory.Mech},
			{UpgradeType.MechShield,		UpgradeCategory.Mech},
			{UpgradeType.MechSwordBlade,	UpgradeCategory.Mech},
			{UpgradeType.MechSwordCharger,	UpgradeCategory.Mech},
			{UpgradeType.FighterLaserAmmo,			UpgradeCategory.Fighter},
			{UpgradeType.FighterLaserAttachment,	UpgradeCategory.Fighter},
			{UpgradeType.FighterLaserCannon,		UpgradeCategory.Fighter},
			{UpgradeType.FighterMissileLauncher,	UpgradeCategory.Fighter},
			{UpgradeType.FighterMissilePayload,		UpgradeCategory.Fighter}
		};

		/// <summary>
		/// Keyed by template id; shared across the program and replaceable through the setter.
		/// </summary>
		public static IDictionary<string, UpgradeTemplate> Templates { get; set; } = new Dictionary<string, UpgradeTemplate>();


		public string 		Id									{ get; set; }
		public string 		Name								{ get; set; }
		public string 		Description							{ get; set; }
		public string 		IconName							{ get; set; }
		public UnityEngine.Sprite Icon { get { return ServicesManager.remoteAssetService.GetIcon(IconName); } }
		public string 		Group								{ get; set; }
		public int			Order								{ get; set; }
		public UpgradeCategory Category							{ get; set; }
		public UpgradeType	Type								{ get; set; }
		public int 			Tier								{ get; set; }
		public int			Cores								{ get; set; }
		public int			Fragments							{ get; set; }
		public bool 		IsExpertExclusive					{ get; set; }
		public EntityStatModifier[] Modifiers					{ get; set; }
		public InventoryItemTemplate Cost						{ get; set; }
		
		public static explicit operator UpgradeTemplate(WyrmTale.JSON value)
		{
			// Id is not read from the JSON here.
			UpgradeTemplate template 				= new UpgradeTemplate();
			template.Name                           = value.ToString("name");
			                                        
			template.Description                    = value.ToString("description");
			template.IconName 						= value.ToString("icon");
			template.Group 							= value.ToString("group");
			template.Order 							= value.ToInt("order");
			// The upgrade type is read from the "category" field, and Category is derived from it
			// at the end.
			template.Type                           = EnumExtensions.TryParse<UpgradeType>(value.ToString("category"), true);
			// Tier defaults to 1 when the key is absent.
			template.Tier 							= value.ToInt("tier", 1);
			template.Cores							= value.ToInt("cores");
			template.Fragments						= value.ToInt("fragments");
			template.Cost							= (InventoryItemTemplate)value.ToJSON("cost");
			// Not read from the JSON; it is always false after conversion.
			template.IsExpertExclusive				= false;
			template.Modifiers                      = EntityStatModifier.Array(value.ToArray<string>("modifiers"));
			template.Category						= GetUpgradeCategoryFromType(template.Type);
			
			
			return template;
		}

        public static UpgradeCategory GetUpgradeCategoryFromType(UpgradeType type)
        {
            // The indexer throws KeyNotFoundException for any type missing from the map.
            return UpgradeTypeCategoryMap[type];
        }

        public static UpgradeCategory GetUpgradeCategoryFromShipType(ShipType shipType)
        {
            switch (shipType)
            {
                case ShipType.Fighter:
                    return UpgradeCategory.Fighter;
                case ShipType.Mech:
                    return UpgradeCategory.Mech;
                // Bug and any other ship type fall back to Body.
                default:
                    return UpgradeCategory.Body;
            }
        }
		
		public string CategoryKey
		{
			get
			{
				switch (Category)
				{
					case UpgradeCategory.Body:
						return LocalizationKey.Label_ShipBody;
					case UpgradeCategory.Fighter:
						return LocalizationKey.Label_FighterWeapon;
					case UpgradeCategory.Mech:
						return LocalizationKey.Label_MechWeapon;
					default:
						// Categories outside the three known ones show "ERROR".
						return "ERROR";
				}
			}
		}
		
		public string TypeKey
		{
			get
			{
				switch (Type)
				{
					case UpgradeType.BodyArmor:
						return LocalizationKey.Label_BodyArmor;
					case UpgradeType.BodyShield:
						return LocalizationKey.Label_BodyShield;
					case UpgradeType.BodyEngine:
						return LocalizationKey.Label_BodyEngine;
					case UpgradeType.BodyPaint:
						return LocalizationKey.Label_BodyPaint;
					case UpgradeType.FighterLaserCannon:
						return LocalizationKey.Label_FighterLaserCannon;
					case UpgradeType.FighterLaserAmmo:
						return LocalizationKey.Label_FighterLaserAmmo;
					case UpgradeType.FighterLaserAttachment:
						return LocalizationKey.Label_FighterLaserAttachment;
					case UpgradeType.FighterMissileLauncher:
						return LocalizationKey.Label_FighterMissileLauncher;
					case UpgradeType.FighterMissilePayload:
						return LocalizationKey.Label_FighterMissilePayload;
					case UpgradeType.MechSwordBlade:
						return LocalizationKey.Label_MechSwordBlade;
					case UpgradeType.MechSwordCharger:
						return LocalizationKey.Label_MechSwordCharger;
					case UpgradeType.MechShield:
						return LocalizationKey.Label_MechShield;
					case UpgradeType.MechGrappleArm:
						return LocalizationKey.Label_MechGrappleArm;
					case UpgradeType.MechGrappleThrow:
						return LocalizationKey.Label_MechGrappleThrow;
				}
				// Types not listed in the switch fall through to "ERROR".
				return "ERROR";
			}
		}
	}
}
