using UnityEngine;

/// <summary>
/// Marks an object whose vision cone is rendered. The manager gives it a render buffer
/// (_currIndex, -1 while it has none) and the frame, modulo the update interval, on which its
/// casters refresh their rock lists.
/// </summary>
public class VisionConeTracker : MonoBehaviour
{
	public int _currIndex = -1;
	public int _updateFrame;

	void OnEnable()
	{
		VisionConeManager.RegisterTracker(this);
	}

	void OnDisable()
	{
		VisionConeManager.DeregisterTracker(this);
	}
}
