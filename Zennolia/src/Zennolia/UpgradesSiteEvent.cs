/*
 * A single upgrades screen event, Reparent, with value 0.
 */
namespace Zennolia
{
	public enum UpgradesSiteEvent
	{
		Reparent,
	}
}
