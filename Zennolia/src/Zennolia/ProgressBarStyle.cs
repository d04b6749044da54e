/*
 * Progress bar styles and text formats; None and Fractional are the defaults.
 */
namespace Zennolia
{
	public enum ProgressBarStyle
	{
		None,
		PlayerXp,
		ShipXp,
		DroidXp,
		Health,
		Upgrade,
		Download,
		SplashScreen
	}

	public enum ProgressBarTextStyle
	{
		Fractional,
		Percentage
	}
}
