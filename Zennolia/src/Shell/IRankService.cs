/*
 * Declares ranking access. Rankings, leaderboard counts and rewards arrive through callbacks that
 * each deliver two values, while offensive and defensive scores are set and read directly and
 * ranks can only be read.
 */
using System;
using System.Collections.Generic;


namespace Shell
{
	public interface IRankService : IService
	{
		void GetDogfightRankings(Action<List<RankData>, List<RankData>> callback);
		void GetLeaderboardCounts(Action<int, int> callback);
		void GetRankingRewards(Action<List<RankRewardData>, List<RankRewardData>> callback);
		void SetPlayerOffensiveScore(int score);
		int GetPlayerOffensiveScore();
		int GetPlayerOffensiveRank();
		void SetPlayerDefensiveScore(int score);
		int GetPlayerDefensiveScore();
		int GetPlayerDefensiveRank();
	}
}
