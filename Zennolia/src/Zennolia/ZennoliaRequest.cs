/*
 * Navigation and drag requests, plus view requests for navigation, the curtain, its doors and the
 * info bar.
 */
namespace Zennolia
{
	public enum ZennoliaRequest
	{
		Transition,
		NavAction,
		UnlockSite,
		PocketingTarget,
		Pocketing,
		GoToBookmark,
		UnlockAllSites,
		DragVertical,
		DragHorizontal,
		DragEnd,
		Back,		
	}
	
	public enum ZennoliaViewRequest
	{
		ShowNavigation,
		CurtainOpen,
		CurtainClose,
		CurtainDoorsOpen,
		CurtainDoorsClose,
		ShowInfoBar,
	}
}
