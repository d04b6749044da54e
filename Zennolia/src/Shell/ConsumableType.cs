/*
 * Consumable kinds; "bolton" in any case parses to BoltOn.
 */
namespace Shell
{
	public enum ConsumableType
	{
		Boost,
		BoltOn,
	}
}
