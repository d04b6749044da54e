/*
 * Moves a world object to follow a touch inside this screen region while keeping the object's own
 * height. When anchored, a touch start always moves it. A touch move only moves it if
 * moveOnlyOnTouchStart is off, or if the touch phase is still Began.
 */
using UnityEngine;

public class AnchorTransformToTouch : TouchScreenRegion
{
	public Transform anchorObj;

	public bool anchored = true;
	public bool moveOnlyOnTouchStart;
	
	protected override void InRegionTouchStart(Vector2 touchScreenPos)
	{
		base.InRegionTouchStart(touchScreenPos);

		if(anchored)
		{
			touchScreenPos = MoveAnchorToScreenPos(touchScreenPos);
		}
	}

	protected override void InRegionTouchMove(Vector2 touchScreenPos)
	{
		base.InRegionTouchMove(touchScreenPos);

		if(anchored)
		{
			if((!moveOnlyOnTouchStart || touch.newPhase == TouchPhase.Began))
				MoveAnchorToScreenPos(touchScreenPos);
		}
	}
	
	protected virtual Vector2 MoveAnchorToScreenPos(Vector2 touchScreenPoint)
	{
		// Screen y is flipped against Screen.height. The depth passed to ScreenToWorldPoint is the
		// camera's height above the object, so the unprojected point lies at that distance from
		// the camera.
		Vector3 moveLocation = guiCam.ScreenToWorldPoint(new Vector3(touchScreenPoint.x, Screen.height - touchScreenPoint.y, guiCam.transform.position.y - anchorObj.position.y));
		Vector3 newPos = new Vector3(moveLocation.x, anchorObj.position.y, moveLocation.z);
		anchorObj.position = newPos;
		return touchScreenPoint;
	}
}
