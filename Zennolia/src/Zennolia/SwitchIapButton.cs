namespace Zennolia
{
	/// <summary>
	/// The store button of a console that sells through its own shop: it shows the switch text
	/// instead of a store price (see IapItemButton.SetSwitchShopItem).
	/// </summary>
	public class SwitchIapButton : IapItemButton
	{
	}
}
