/*
 * Two enums: screen flow and background events, and a site Ready event.
 */
namespace Zennolia
{
	public enum ZennoliaEvent
	{
		SplashDidFinish,
		TitleDidFinish,
		CurtainDidChange,
		SiteInitialised,
		SiteSelected,
		SiteArrived,
		BgColor,
		BgParallaxHorizontal,
		BgParallaxVertical,		
	}
	public enum SiteEvent
	{
		Ready,
	}
}
