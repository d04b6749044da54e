using UnityEngine;

/// <summary>
/// Settings of the simple AI, the low-cost mode of squads off screen: its mode, the test mode's
/// switch interval, and the frame counters that spread the ships' ticks over frames (a simple AI
/// ship ticks when the counter reaches its frame).
/// </summary>
public static class CYSimpleAI
{
	public enum ActiveEnum : byte { never, normal, always, test }

	public static ActiveEnum Mode = ActiveEnum.normal;
	public static float TestInterval = 10f;
	/// <summary>
	/// Frames in a simple AI cycle and in a normal cycle with frame skipping.
	/// </summary>
	public static int SimpleFrames = 8, NormalFrames = 2;
	private static int _nextShip;

	public static int FrameCounterSimple { get { return Time.frameCount % SimpleFrames; } }
	public static int FrameCounterNormal { get { return Time.frameCount % NormalFrames; } }

	/// <summary>
	/// The next ship's place in the cycle, so that ships tick on different frames.
	/// </summary>
	internal static int NextShip() { return _nextShip++; }
}
