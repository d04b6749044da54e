using System;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ListPopup: the row names, and the callback that gets the chosen row.
	/// </summary>
	public class ListPopupContent
	{
		public string[] itemNames;
		public Action<int> cbDidSelectItem;

		public ListPopupContent(string[] itemNames, Action<int> cbDidSelectItem)
		{
			this.itemNames = itemNames;
			this.cbDidSelectItem = cbDidSelectItem;
		}
	}
}
