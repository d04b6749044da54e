/*
 * Describes the two panels of the compare popup. Each PanelContent holds one panel's settings and
 * callbacks. The six OnButton methods each pass their panel and a selector for one callback to
 * OnButton. OnButton returns false when the panel or the callback is null, or else returns what
 * the callback returns. OnButtonClose runs cbOnClose of each panel that has one.
 */
using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.LoadoutItemsCompare: what each of the two panels shows and does. A button
	/// of a panel shows when its label key is set; its callback answers whether the popup closes.
	/// </summary>
	public class LoadoutItemsCompareContent
	{
		/// <summary>
		/// Holds the settings of one panel. The button label keys and msgStr default to empty
		/// strings rather than null.
		/// </summary>
		public class PanelContent
		{
			/// <summary>
			/// A new PocketingContext is created by default, so this is non-null unless it is
			/// reassigned.
			/// </summary>
			public PocketingContext pocketingContext = new PocketingContext();
			public FuseIndicator fuseIndicator;
			public string button1LabelKey = string.Empty;
			public string button2LabelKey = string.Empty;
			public string button3LabelKey = string.Empty;
			public Func<bool> cbOnButton1;
			public Func<bool> cbOnButton2;
			public Func<bool> cbOnButton3;
			public Action cbOnClose;
			public string msgStr = string.Empty;
			/// <summary>
			/// -1 shows no cost.
			/// </summary>
			public long costAmount = -1;
			public PlayerDataConstants.ResourceTemplateId costType;
			public bool useTimer;
			public DateTime endTime;
			public Action<LoadoutItemsCompareController> cbOnTimerCompleted;
			public DroidStatus droidStatus;
			public UpgradeStatus upgradeStatus;
			public IPurchasable purchasableItem;
			public Action<IPurchasable> onItemPurchased;
		}

		public PanelContent panelContentLeft;
		public PanelContent panelContentRight;

		/// <summary>
		/// The selector lets one null check serve all six buttons. For example, OnButton2Right with
		/// panelContentRight null returns false without calling the selector. With the panel set
		/// but cbOnButton2 null it also returns false.
		/// </summary>
		protected static bool OnButton(PanelContent panelContent, Func<PanelContent, Func<bool>> button)
		{
			Func<bool> cb = panelContent != null ? button(panelContent) : null;
			return cb != null && cb();
		}

		public bool OnButton1Left() { return OnButton(panelContentLeft, p => p.cbOnButton1); }
		public bool OnButton2Left() { return OnButton(panelContentLeft, p => p.cbOnButton2); }
		public bool OnButton3Left() { return OnButton(panelContentLeft, p => p.cbOnButton3); }
		public bool OnButton1Right() { return OnButton(panelContentRight, p => p.cbOnButton1); }
		public bool OnButton2Right() { return OnButton(panelContentRight, p => p.cbOnButton2); }
		public bool OnButton3Right() { return OnButton(panelContentRight, p => p.cbOnButton3); }

		public void OnButtonClose()
		{
			// Left runs before right; a null panel, or one with no cbOnClose, is skipped.
			foreach (PanelContent panelContent in new[] { panelContentLeft, panelContentRight })
			{
				if (panelContent != null && panelContent.cbOnClose != null)
				{
					panelContent.cbOnClose();
				}
			}
		}
	}
}
