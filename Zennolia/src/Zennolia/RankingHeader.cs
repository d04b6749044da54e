using TMPro;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// The player's own line above the leaderboard: name, and offensive and defensive rank and score.
	/// </summary>
	public class RankingHeader : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI offensiveRankText;
		public TextMeshProUGUI offensiveScoreText;
		public TextMeshProUGUI defensiveRankText;
		public TextMeshProUGUI defensiveScoreText;

		/// <summary>
		/// A rank of 0 or less (not ranked) shows as "-".
		/// </summary>
		public void SetData(string name, int offensiveRank, int offensiveScore, int defensiveRank, int defensiveScore)
		{
			nameText.text = name;
			offensiveRankText.text = offensiveRank > 0 ? offensiveRank.ToString() : "-";
			offensiveScoreText.text = offensiveScore.ToString("N0");
			defensiveRankText.text = defensiveRank > 0 ? defensiveRank.ToString() : "-";
			defensiveScoreText.text = defensiveScore.ToString("N0");
		}
	}
}
