using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The player's dogfight scores, with the leaderboards and ranking rewards of the season. A
	/// rank is one more than the number of leaderboard entries with a higher score. The
	/// leaderboards come from the server (route "rankings"), which also answers the player's own
	/// scores; the reward tiers are game data.
	/// </summary>
	public class RankService : BaseService, IRankService
	{
		[Inject] public IGameDataService gameDataService { get; set; }

		protected List<RankData> _offensiveRankings = new List<RankData>();
		protected List<RankData> _defensiveRankings = new List<RankData>();
		protected List<RankRewardData> _offensiveRewards = new List<RankRewardData>();
		protected List<RankRewardData> _defensiveRewards = new List<RankRewardData>();
		protected int _offensiveScore;
		protected int _defensiveScore;

		/// <summary>
		/// Without an answer from the server the callback gets the last leaderboards.
		/// </summary>
		public void GetDogfightRankings(Action<List<RankData>, List<RankData>> callback)
		{
			Network.Instance.Post("rankings", new JSON(), (result, response) =>
			{
				if (result && NetworkUtil.StringToStatus(response.ToString("status", string.Empty)) == ResponseStatus.Successful)
				{
					_offensiveRankings = new List<RankData>(Array.ConvertAll(response.ToArray<JSON>("offensive"), json => (RankData)json));
					_defensiveRankings = new List<RankData>(Array.ConvertAll(response.ToArray<JSON>("defensive"), json => (RankData)json));
					_offensiveScore = response.ToInt("offensiveScore");
					_defensiveScore = response.ToInt("defensiveScore");
				}
				callback(_offensiveRankings, _defensiveRankings);
			});
		}

		public void GetLeaderboardCounts(Action<int, int> callback)
		{
			callback(_offensiveRankings.Count, _defensiveRankings.Count);
		}

		public void GetRankingRewards(Action<List<RankRewardData>, List<RankRewardData>> callback)
		{
			_offensiveRewards = gameDataService.GetRankRewards(false);
			_defensiveRewards = gameDataService.GetRankRewards(true);
			callback(_offensiveRewards, _defensiveRewards);
		}

		public void SetPlayerOffensiveScore(int score)
		{
			_offensiveScore = score;
		}

		public int GetPlayerOffensiveScore()
		{
			return _offensiveScore;
		}

		public int GetPlayerOffensiveRank()
		{
			return GetRank(_offensiveRankings, _offensiveScore);
		}

		public void SetPlayerDefensiveScore(int score)
		{
			_defensiveScore = score;
		}

		public int GetPlayerDefensiveScore()
		{
			return _defensiveScore;
		}

		public int GetPlayerDefensiveRank()
		{
			return GetRank(_defensiveRankings, _defensiveScore);
		}

		protected static int GetRank(List<RankData> rankings, int score)
		{
			return 1 + rankings.FindAll(r => r.score > score).Count;
		}
	}
}
