namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.PlayerSearch; the popup asks for the friend code itself.
	/// </summary>
	public class PlayerSearchContent
	{
	}
}
