using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// One cost or reward entry: an item id (a currency such as "salvage" or a template id) and an
	/// amount.
	/// </summary>
	public class InventoryItemTemplate : IResourceItem
	{
		public InventoryItemTemplate(string item, int amount)
		{
			Item = item;
			Amount = amount;
		}

		public InventoryItemTemplate(string item, int amount, bool mirrored, int level) : this(item, amount)
		{
			Mirrored = mirrored;
			Level = level;
		}

		public string Item { get; set; }
		public int Amount { get; set; }
		public bool Mirrored { get; set; }
		public int Level { get; set; }

		public static InventoryItemTemplate DummyItem()
		{
			return new InventoryItemTemplate(PlayerDataConstants.Salvage, 0);
		}

		public static implicit operator JSON(InventoryItemTemplate value)
		{
			return new JSON
			{
				{"item", value.Item},
				{"amount", value.Amount}
			};
		}

		/// <summary>
		/// A null JSON gives null.
		/// </summary>
		public static explicit operator InventoryItemTemplate(JSON json)
		{
			if (json == null)
			{
				return null;
			}
			return new InventoryItemTemplate(json.ToString("item", string.Empty), json.ToInt("amount", 0), json.ToBoolean("mirrored", false), json.ToInt("level", 0));
		}

		public static InventoryItemTemplate[] Array(JSON[] array)
		{
			var items = new List<InventoryItemTemplate>();
			for (int i = 0; i < array.Length; i++)
			{
				items.Add((InventoryItemTemplate)array[i]);
			}
			return items.ToArray();
		}
	}
}
