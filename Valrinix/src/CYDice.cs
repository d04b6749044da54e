using UnityEngine;

/// <summary>
/// Random rolls for the AI. The static calls draw from the engine's seeded Random. A dice made
/// with Create rolls chances in [Min, Max) against its Chance plus a modifier, Count times per
/// check, and after a success (or after every roll, unless recoverOnSuccess) recovers for
/// Recover seconds (Manual) or frames, during which TimerRunning is true.
/// </summary>
public class CYDice
{
	public enum TypeEnum : byte { Linear, Exponential }
	public enum TimingEnum : byte { Frames, Manual }

	public TypeEnum Type;
	public float Min, Chance, Max, Recover;
	public int Count;
	public TimingEnum Timing;
	public bool RecoverOnSuccess;
	private float _recoverEnd;

	public static int Next(int n)
	{
		return n <= 1 ? 0 : Random.Range(0, n);
	}

	public static float NextFloat()
	{
		return Random.value * 0.9999999f;
	}

	public static float NextFloat(float max)
	{
		return NextFloat() * max;
	}

	public static float NextFloat(float min, float max)
	{
		return min + NextFloat() * (max - min);
	}

	public static CYDice Create(TypeEnum type, float min, float chance, float max, int count, float recover, TimingEnum timing, bool recoverOnSuccess)
	{
		return new CYDice { Type = type, Min = min, Chance = chance, Max = max, Count = count < 1 ? 1 : count, Recover = recover, Timing = timing, RecoverOnSuccess = recoverOnSuccess };
	}

	private float Now { get { return Timing == TimingEnum.Manual ? Time.time : Time.frameCount; } }

	public bool TimerRunning { get { return _recoverEnd > Now; } }

	/// <summary>
	/// Rolls against Chance plus modifier; false while recovering.
	/// </summary>
	public bool GetChance(float modifier)
	{
		if (TimerRunning)
			return false;
		bool success = false;
		for (int i = 0; i < Count && !success; i++)
			success = GetValue(Min, Max) < Chance + modifier;
		if (success || !RecoverOnSuccess)
			_recoverEnd = Recover > 0f ? Now + Recover : 0f;
		return success;
	}

	/// <summary>
	/// A value in [min, max); the exponential dice leans toward min.
	/// </summary>
	public float GetValue(float min, float max)
	{
		float r = NextFloat();
		if (Type == TypeEnum.Exponential)
			r *= r;
		return min + r * (max - min);
	}
}
