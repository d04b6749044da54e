/*
 * Social notifications and the account platforms a player can link.
 */
namespace Shell
{
	public enum SocialEvent
	{
		FacebookPause,
		FacebookUnpause,
		AccountChanged,
		PlatformLinked,
		PlatformUnlinked,
		LoadingDone,
	}

	public enum SocialType
	{
		GooglePlay,
		GameCenter,
		Facebook,
		SocialDebug,
		Nintendo,
	}
}
