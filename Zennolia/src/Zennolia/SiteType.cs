/*
 * Screens the game moves between, with Empty as 0 for no site.
 */
namespace Zennolia
{
	public enum SiteType
	{
		Empty,
		Splash,
		Title,
		StoryMission,
		StoryComplete,
		StoryFail,
		DogfightHangar,
		DogfightMission,
		DogfightResults,
		Ships,
		Equip,
		Droids,
		MissionMap,
		Shop,
		Settings,
		Ranking,
	}
}
