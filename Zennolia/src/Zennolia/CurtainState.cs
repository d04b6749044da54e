/*
 * Curtain cycle states, numbered 0 to 3 in the order closed, opening, opened, closing.
 */
namespace Zennolia
{
	public enum CurtainState
	{
		Closed = 0,
		Opening = 1,
		Opened = 2,
		Closing = 3
	}
}
