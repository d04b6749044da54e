using UnityEngine;

/// <summary>
/// Data shared by every copy of one maneuver; arrays are either null or one entry per step, except
/// Interval, which may hold an extra recover entry.
/// </summary>
public class ManeuverCommon {

    public string Name;					// unique maneuver name
    public Maneuver.TimingEnum Timing;  // seconds, frames, subframes
    public int Steps;					// steps in maneuver
    public float[] Interval;			// intervals between steps
    public bool StrafeDir;				// strafe direction defined by last direction command
    /// <summary>
    /// Positive when steps pick directions by DirIndex; the parser accepts only values above zero.
    /// </summary>
    public int DirIndexed;              // whether use indexed directions or last direction command

    // for each step
    public Maneuver.SpecialEnum[] Special;       // special maneuver
    public float[] Thrust;              // thrust value as percentage
    public float[] Strafe;              // strafe value as percentage
    public bool[] Boost;                // boost
    public float[] Brakes;              // brakes value as percentage
    public float[] Rotate;              // rotate speed
    public float[] Roll;                // roll amount
    public int[] DirIndex;              // direction index
    public float[] PivotShift;          // pivot shift value
    public int[] Ability;               // ability index: negative is off, int.MaxValue is none

    public ManeuverCommon() {
	}

}		// ManeuverCommon
