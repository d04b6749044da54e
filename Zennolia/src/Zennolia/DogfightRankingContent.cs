namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.DogfightRankings; the popup asks the rank service for what it shows.
	/// </summary>
	public class DogfightRankingContent
	{
	}
}
