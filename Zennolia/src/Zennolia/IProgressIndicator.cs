/*
 * A read-only progress value and completion flag that callers poll.
 */
namespace Zennolia
{
	public interface IProgressIndicator
	{
		float progress { get; }

		bool isDone { get; }
	}
}
