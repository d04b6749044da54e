using Shell;
using TMPro;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// One row of the dogfight leaderboard: the rank, and the offensive and defensive leader at it
	/// (a friend's name is highlighted).
	/// </summary>
	public class RankingEntry : MonoBehaviour
	{
		public TextMeshProUGUI rankText;
		public TextMeshProUGUI offensiveNameText;
		public TextMeshProUGUI offensiveScoreText;
		public TextMeshProUGUI defensiveNameText;
		public TextMeshProUGUI defensiveScoreText;
		public Color friendColor = Color.yellow;
		public Color otherColor = Color.white;

		public void SetRank(int rank)
		{
			rankText.text = rank.ToString();
		}

		public void SetOffensiveData(RankData rankData, bool isFriend)
		{
			Set(offensiveNameText, offensiveScoreText, rankData, isFriend);
		}

		public void SetDefensiveData(RankData rankData, bool isFriend)
		{
			Set(defensiveNameText, defensiveScoreText, rankData, isFriend);
		}

		/// <summary>
		/// No data at this rank leaves the side blank.
		/// </summary>
		protected void Set(TextMeshProUGUI nameText, TextMeshProUGUI scoreText, RankData rankData, bool isFriend)
		{
			nameText.text = rankData != null ? rankData.name : string.Empty;
			nameText.color = isFriend ? friendColor : otherColor;
			scoreText.text = rankData != null ? rankData.score.ToString("N0") : string.Empty;
		}
	}
}
