/*
 * Names purchase events; ItemPurchased is the only member and has value 0.
 */
namespace Shell
{
	public enum IapEvent
	{
		ItemPurchased,
	}
}
