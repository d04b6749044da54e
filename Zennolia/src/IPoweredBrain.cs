using System;

/// <summary>
/// A brain whose power a plug can cut.
/// </summary>
public interface IPoweredBrain
{
	Action<int> OnPowerLevelChanged { get; set; }

	void CutBrainPower();
}
