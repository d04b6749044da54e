/*
 * Defines the static data for a ship type, read from JSON: stats, icon and portrait names, display
 * text, category and prefab keys. Loaded templates live in the shared static Templates dictionary,
 * which ShipData looks up by template id.
 */
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;
using System;

namespace Shell
{
	public class ShipTemplate
	{
		/// <summary>
		/// Templates starts empty. Lookups find nothing until some caller fills or replaces it.
		/// </summary>
		static ShipTemplate()
		{
			Templates = new Dictionary<string, ShipTemplate>();
		}

		public ShipTemplate() { }

		public static IDictionary<string, ShipTemplate> Templates { get; set; }
		public int Health { get; protected set; }
		public int Missiles { get; protected set; }
		public string[] IconNames { get; protected set; }
		public string[] PortraitNames { get; protected set; }
		public string Name { get; protected set; }
		public string Description { get; protected set; }
		public ShipType Type { get; protected set; }
		public string EntityStatKey { get; protected set; }
		public string AttackEntityPrefabKey { get; protected set; }
		public string DefenseEntityPrefabKey { get; protected set; }

		/// <summary>
		/// Category is parsed ignoring case and defaults to "fighter" when absent.
		/// </summary>
		public static explicit operator ShipTemplate(JSON value)
		{
			return new ShipTemplate
			{
				Health = value.ToInt("health"),
				Missiles = value.ToInt("missiles"),
				IconNames = value.ToArray<string>("shipIcon"),
				PortraitNames = value.ToArray<string>("portrait"),
				Name = value.ToString("name"),
				Description = value.ToString("description"),
				Type = (ShipType) Enum.Parse(typeof(ShipType), value.ToString("category", "fighter"), true),
				EntityStatKey = value.ToString("entityStatKey"),
				AttackEntityPrefabKey = value.ToString("attackEntityPrefabKey"),
				DefenseEntityPrefabKey = value.ToString("defenseEntityPrefabKey")
			};
		}

		/// <summary>
		/// Needs at least one icon name, since it prints IconNames[0]. Only the first icon is
		/// shown, and the label reads "ShipData".
		/// </summary>
		public override string ToString()
		{
			return "ShipData{" +
			       "health='" + Health + '\'' +
			       ", missiles='" + Missiles + '\'' +
			       ", icon='" + IconNames[0] + '\'' +
			       ", name='" + Name + '\'' +
			       ", description='" + Description + '\'' +
			       ", type='" + Type + '\'' +
			       ", entityStatKey='" + EntityStatKey + '\'' +
			       ", attackEntityPrefabKey='" + AttackEntityPrefabKey + '\'' +
			       ", defenseEntityPrefabKey='" + DefenseEntityPrefabKey + '\'' +
			       '}';
		}
	}
}
