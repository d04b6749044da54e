/*
 * Targets numbered explicitly from 0 to 7: six info bar fields and the droid squad.
 */
namespace Zennolia
{
	public enum PocketingTarget
	{
		none = 0,
		InfoBar_Level = 1,
		InfoBar_Trophies = 2,
		InfoBar_Health = 3,
		InfoBar_Salvage = 4,
		InfoBar_CrashCoins = 5,
		InfoBar_DroidParts = 6,
		DroidSquad = 7,
	}
}
