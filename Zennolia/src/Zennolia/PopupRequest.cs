/*
 * Popup requests: show, dismiss, dismiss as canceled, and wait.
 */
namespace Zennolia
{
	public enum PopupRequest
	{
		Show,
		Dismiss,
		DismissCanceled,
		Wait
	}
}
