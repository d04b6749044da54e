/*
 * A single settings anchor, Set, with value 0.
 */
namespace Zennolia
{
	public enum SettingsAnchor
	{
		Set
	}
}
