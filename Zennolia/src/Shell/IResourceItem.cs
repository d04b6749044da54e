/*
 * Declares an item name and amount pair whose properties are both settable.
 */
namespace Shell
{
	public interface IResourceItem
	{
		string Item { get; set; }
		int Amount { get; set; }
	}
}
