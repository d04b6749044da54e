using System.Collections.Generic;
using Shell;
using TMPro;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// One row of a stats list: a stat's name and the change that a droid or upgrade makes to it.
	/// </summary>
	public class ShipStatEntry : MonoBehaviour
	{
		public const string kPrefabPath = "UI/ShipStatEntry";

		public LocalizationController nameLabel;
		public TextMeshProUGUI valueText;

		public static ShipStatEntry Create(Transform atAnchor)
		{
			ShipStatEntry entry = null;
			var prefab = Resources.Load<ShipStatEntry>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				entry = go.GetComponent<ShipStatEntry>();
			}
			return entry;
		}

		/// <summary>
		/// The modifiers of the droid's class at its level, one per row; rows past the last (or
		/// past max) are hidden.
		/// </summary>
		public static void FillDroidStatEntries(List<ShipStatEntry> entries, DroidData droidData, int max)
		{
			var modifiers = new List<EntityStatModifier>();
			DroidClassData classData = ServicesManager.gameDataService.GetDroidClassData(droidData.GetTemplate().Class);
			if (classData != null)
			{
				foreach (var modifier in classData.Modifiers)
				{
					modifiers.Add(modifier.GetModifierAtLevel(droidData.Level));
				}
			}
			Fill(entries, modifiers, max);
		}

		public static void FillUpgradeStatEntries(List<ShipStatEntry> entries, UpgradeTemplate upgradeTemplate, int max)
		{
			Fill(entries, upgradeTemplate != null && upgradeTemplate.Modifiers != null ? new List<EntityStatModifier>(upgradeTemplate.Modifiers) : new List<EntityStatModifier>(), max);
		}

		protected static void Fill(List<ShipStatEntry> entries, List<EntityStatModifier> modifiers, int max)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				bool show = i < modifiers.Count && i < max;
				entries[i].gameObject.SetActive(show);
				if (show)
				{
					entries[i].SetModifier(modifiers[i]);
				}
			}
		}

		public void SetModifier(EntityStatModifier modifier)
		{
			if (nameLabel != null)
			{
				nameLabel.rawText = modifier.statKey;
			}
			if (valueText != null)
			{
				valueText.text = modifier.modifierType == StatModifierType.Multiply
					? string.Format("x{0}", modifier.value)
					: string.Format(modifier.value < 0 ? "{0}" : "+{0}", modifier.value);
			}
		}
	}
}
