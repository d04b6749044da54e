/*
 * Declares no fields or methods; SystemMessageService keeps lists of these.
 */
namespace Shell
{
	/// <summary>
	/// An empty class: instances carry no data of their own.
	/// </summary>
	public class SystemMessage
	{
	}
}
