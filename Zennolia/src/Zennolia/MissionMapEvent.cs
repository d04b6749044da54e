/*
 * A single mission map event, RefreshEpisodes, with value 0.
 */
namespace Zennolia
{
	public enum MissionMapEvent
	{
		RefreshEpisodes
	}
}
