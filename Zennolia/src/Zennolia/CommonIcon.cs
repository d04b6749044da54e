/*
 * Shared icon kinds: the currencies, plus droid slots and match refresh.
 */
namespace Zennolia
{
	public enum CommonIcon
	{
		CrashCoin,
		Salvage,
		DroidParts,
		DroidSlots,
		RefreshMatch
	}
}
