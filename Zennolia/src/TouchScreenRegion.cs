/*
 * Tracks at most one touch for a normalized screen area by subscribing to the touch manager while
 * enabled. A touch that begins inside the area is claimed only if none is held. Moves and ends
 * with that same id update it and call the matching virtual hook, which subclasses override.
 * Disabling unsubscribes and drops the held touch without calling the end hook.
 */
using TouchScript;
using UnityEngine;

/// <summary>
/// A screen area (normalized, GUI space: y down) that follows the first touch beginning in it
/// and reports its start, moves and end in GUI pixels.
/// </summary>
public class TouchScreenRegion : MonoBehaviour
{
	public class TouchInfo
	{
		public int id;
		public Vector2 position;
		public TouchPhase newPhase;
		public int beganFrame;
	}

	public Camera guiCam;
	public Rect region = new Rect(0f, 0f, 1f, 1f);

	/// <summary>
	/// Null when no touch is held; its id filters the later moves and ends.
	/// </summary>
	protected TouchInfo touch;

	protected virtual void OnEnable()
	{
		TouchManager.Instance.TouchesBegan += TouchesBegan;
		TouchManager.Instance.TouchesMoved += TouchesMoved;
		TouchManager.Instance.TouchesEnded += TouchesEnded;
		TouchManager.Instance.TouchesCancelled += TouchesEnded;
	}

	protected virtual void OnDisable()
	{
		TouchManager.Instance.TouchesBegan -= TouchesBegan;
		TouchManager.Instance.TouchesMoved -= TouchesMoved;
		TouchManager.Instance.TouchesEnded -= TouchesEnded;
		TouchManager.Instance.TouchesCancelled -= TouchesEnded;
		touch = null;
	}

	void TouchesBegan(object sender, TouchEventArgs e)
	{
		foreach (TouchPoint point in e.TouchPoints)
		{
			Vector2 position = TouchInputManager.ToGUISpace(point.Position);
			// The region is tested in 0..1 screen fractions with y down: on a 1920x1080 screen,
			// GUI point (960, 270) tests as (0.5, 0.25).
			if (touch == null && region.Contains(new Vector2(position.x / Screen.width, position.y / Screen.height)))
			{
				touch = new TouchInfo { id = point.Id, position = position, newPhase = TouchPhase.Began, beganFrame = Time.frameCount };
				InRegionTouchStart(position);
			}
		}
	}

	/// <summary>A move within the frame the touch began keeps the Began phase.</summary>
	void TouchesMoved(object sender, TouchEventArgs e)
	{
		foreach (TouchPoint point in e.TouchPoints)
		{
			if (touch != null && touch.id == point.Id)
			{
				touch.position = TouchInputManager.ToGUISpace(point.Position);
				if (touch.beganFrame != Time.frameCount)
				{
					touch.newPhase = TouchPhase.Moved;
				}
				InRegionTouchMove(touch.position);
			}
		}
	}

	void TouchesEnded(object sender, TouchEventArgs e)
	{
		foreach (TouchPoint point in e.TouchPoints)
		{
			if (touch != null && touch.id == point.Id)
			{
				touch.newPhase = TouchPhase.Ended;
				InRegionTouchEnd(touch.position);
				// Clearing after the hook lets the next beginning touch be claimed, while the hook
				// still gets the last position.
				touch = null;
			}
		}
	}

	protected virtual void InRegionTouchStart(Vector2 touchScreenPos)
	{
	}

	protected virtual void InRegionTouchMove(Vector2 touchScreenPos)
	{
	}

	protected virtual void InRegionTouchEnd(Vector2 touchScreenPos)
	{
	}
}
