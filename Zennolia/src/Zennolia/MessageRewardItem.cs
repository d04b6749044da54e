using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// An inbox message's item row: the item's icon and amount, and its claim button.
	/// </summary>
	public class MessageRewardItem : MonoBehaviour
	{
		public Image icon;
		public TextMeshProUGUI amountText;
		public Button claimButton;

		/// <summary>
		/// The message that the item came with.
		/// </summary>
		public string messageId;

		public void Set(InventoryItemTemplate item)
		{
			icon.sprite = ZennoliaController.GetCommonIcon(item.Item);
			amountText.text = item.Amount.ToString("N0");
		}
	}
}
