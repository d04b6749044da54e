/*
 * Adds an extension that turns a RectTransform's world corners into a Rect on the world x/y plane.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	/// <summary>
	/// The rectangle's bounds in world space.
	/// </summary>
	public static Rect GetWorldRect(this RectTransform rectTransform)
	{
		var corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		// Corners 0 and 2 are opposite corners; taking their min and max keeps the Rect's size
		// non-negative when the transform is mirrored by a negative scale.
		return Rect.MinMaxRect(Mathf.Min(corners[0].x, corners[2].x), Mathf.Min(corners[0].y, corners[2].y), Mathf.Max(corners[0].x, corners[2].x), Mathf.Max(corners[0].y, corners[2].y));
	}
}
