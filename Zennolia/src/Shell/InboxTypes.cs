/*
 * Enums for inbox requests, per-message flags and message kinds, each numbered from 0 in
 * declaration order.
 */
namespace Shell
{
	public enum InboxEvent
	{
		RequestDone,
		FriendAdded,
	}

	/// <summary>
	/// There is no [Flags] attribute and the values are sequential, so these members are not bit
	/// masks.
	/// </summary>
	public enum InboxFlag
	{
		Counted,
		Read,
		Claimed,
		Localized,
		ProcessQuietly,
		ProcessAutomatically,
	}

	public enum InboxMessageType
	{
		None,
		Compensation,
		MessageOfTheDay,
		DailyLogin,
		FriendInvite,
		FriendAccepted,
		FriendDeleted,
		LeaderboardRewards,
		MiscGift,
		DogfightMatchResults,
		ExpertMissionRewards,
	}
}
