/*
 * A single support event, Update, with value 0.
 */
namespace Shell
{
	public enum SupportEvent
	{
		Update,
	}
}
