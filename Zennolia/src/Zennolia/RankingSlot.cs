/*
 * Writes a ranking entry's name, level, rank and score into four text labels. The RankData
 * overload only forwards those fields and ignores friendCode and previousSeasonRank.
 */
using Shell;
using TMPro;
using UnityEngine;

namespace Zennolia
{
    public class RankingSlot : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI rankText;

        public void Set(RankData data)
        {
            Set(data.name, data.level, data.rank, data.score);
        }

        public void Set(string name, int level, int rank, int score)
        {
            nameText.text = name;
            levelText.text = level.ToString();
            rankText.text = rank.ToString();
            scoreText.text = score.ToString();
        }
    }
}
