/*
 * A single event, HealthBarType = 0, which shares its name with the HealthBarType enum.
 */
namespace Zennolia
{
	public enum PlayerInfoBarEvent
	{
		HealthBarType = 0
	}
}
