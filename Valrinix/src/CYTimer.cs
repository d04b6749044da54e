using UnityEngine;

/// <summary>
/// Timers kept in a float: the game time at which the timer ends, or 0 when it is not set.
/// </summary>
public static class CYTimer
{
	public static void Set(ref float timer, float seconds)
	{
		timer = seconds > 0f ? Time.time + seconds : 0f;
	}

	public static void Reset(ref float timer)
	{
		timer = 0f;
	}

	public static bool Running(float timer)
	{
		return timer > Time.time;
	}

	public static bool Done(float timer)
	{
		return timer <= Time.time;
	}

	public static float Remaining(float timer)
	{
		return timer > Time.time ? timer - Time.time : 0f;
	}
}
