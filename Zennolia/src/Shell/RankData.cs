/*
 * Holds one ranking entry and converts it to and from a WyrmTale JSON object, using the same six
 * keys in both directions so that what the implicit operator writes the explicit one can read
 * back.
 */
using WyrmTale;

namespace Shell
{
    public class RankData
    {
        public int friendCode;
        public int score;
        public int rank;
        public int previousSeasonRank;
        public int level;
        public string name; 
        
        /// <summary>
        /// A null RankData becomes a null JSON rather than an empty object.
        /// </summary>
        public static implicit operator JSON(RankData request)
        {
            return request == null ? null : new JSON
            {
                ["friendCode"] = request.friendCode,
                ["score"] = request.score,
                ["rank"] = request.rank,
                ["previousSeasonRank"] = request.previousSeasonRank,
                ["level"] = request.level,
                ["name"] = request.name,
            };
        }

        public static explicit operator RankData(JSON value)
        {
            // The second argument of each lookup is its default: 0 for most counts, -1 for
            // previousSeasonRank, 1 for level and an empty string for name.
            return new RankData {
                friendCode = value.ToInt("friendCode", 0),
                score = value.ToInt("score", 0),
                rank = value.ToInt("rank", 0),
                previousSeasonRank = value.ToInt("previousSeasonRank", -1), 
                level = value.ToInt("level", 1),
                name = value.ToString("name", string.Empty),
            };
        }
    }
}
