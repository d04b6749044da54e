/*
 * Slot fill states; Filled is 0, so an unset value reads as Filled.
 */
namespace Shell
{
	public enum SlotStatus
	{
		Filled,
		NotFilled,
		Invalid,
	}
}
