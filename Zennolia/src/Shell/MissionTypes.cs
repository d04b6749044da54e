/*
 * Mission progress states and lifecycle events; Locked is 0, so an unset MissionState reads as
 * Locked.
 */
namespace Shell
{
	public enum MissionState
	{
		Locked,
		LockedByLevel,
		New,
		Played,
		Completed,
		Defeated
	}

	public enum MissionEvent
	{
		MissionStartRequested,
		MissionStarted,
		MissionEndRequested,
		MissionEnded,
		DogfightUpdated,
		DogfightStarted,
		DogfightEnded,
		ScoreChange
	}
}
