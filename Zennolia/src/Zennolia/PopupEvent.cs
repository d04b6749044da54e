/*
 * Popup notifications: forced dismissal, show and hide phases, and dismissal results.
 */
namespace Zennolia
{
	public enum PopupEvent
	{
		ForceDismiss,

		WillShow,
		DidShow,
		WillHide,
		DidHide,

		DidDismiss,
		DidDismissCanceled,
	}
}
