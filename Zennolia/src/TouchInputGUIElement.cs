using UnityEngine;

/// <summary>
/// An on-screen touch area: while enabled it keeps its control's region and dead zone in step
/// with screenRegion (GUI space, pixels, y down). A radial region is the square centred in it.
/// </summary>
public abstract class TouchInputGUIElement : MonoBehaviour
{
	public Rect screenRegion;
	public float deadZone;

	protected bool _enabled;

	public abstract TouchControl Control { get; }

	protected virtual bool radialRegion => false;

	public virtual void SetEnabled(bool enabled)
	{
		_enabled = enabled;
		if (enabled)
		{
			SetControlRegion(GetControlRect());
		}
	}

	public virtual void Update()
	{
		if (_enabled)
		{
			SetControlRegion(GetControlRect());
		}
	}

	protected Rect GetControlRect()
	{
		if (!radialRegion)
		{
			return screenRegion;
		}
		float size = Mathf.Min(screenRegion.width, screenRegion.height);
		return new Rect(screenRegion.center.x - size * 0.5f, screenRegion.center.y - size * 0.5f, size, size);
	}

	protected virtual void SetControlRegion(Rect screenRect)
	{
		if (Control != null)
		{
			Control.DeadZone = deadZone;
			Control.screenRect = screenRect;
		}
	}
}
