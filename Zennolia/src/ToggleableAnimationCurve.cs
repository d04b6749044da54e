using UnityEngine;

/// <summary>
/// An inspector curve that is used only when switched on.
/// </summary>
[System.Serializable]
public class ToggleableAnimationCurve
{
	public bool _active;
	public AnimationCurve _data = AnimationCurve.Linear(0f, 1f, 1f, 1f);
}
