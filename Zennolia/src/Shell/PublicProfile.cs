using System;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// What other players see of a player: name, level and experience, friend code and last login.
	/// </summary>
	public class PublicProfile
	{
		public string Name { get; set; }
		public long Level { get; set; }
		public long Xp { get; set; }
		public long FriendCode { get; set; }
		public DateTime LastLoginTime { get; set; }

		public static explicit operator PublicProfile(JSON json)
		{
			return new PublicProfile
			{
				Name = json.ToString("name", string.Empty),
				Level = json.ToLong("level", 1),
				Xp = json.ToLong("exp"),
				FriendCode = json.ToLong("friendCode"),
				LastLoginTime = DateTimeOffset.FromUnixTimeSeconds(json.ToLong("lastLogin")).UtcDateTime
			};
		}
	}
}
