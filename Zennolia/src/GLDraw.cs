using UnityEngine;

/// <summary>
/// Immediate-mode lines for the room template editor. Outside the editor nothing is drawn.
/// </summary>
public static class GLDraw
{
	public static void BeginGroup(Rect rect, bool clip = true)
	{
	}

	public static void EndGroup()
	{
	}

	public static void DrawLine(Vector2 a, Vector2 b, Color color, float width)
	{
	}

	public static void DrawBox(Vector2 min, Vector2 max, Color color, float width = 1.0f)
	{
		DrawLine(min, new Vector2(max.x, min.y), color, width);
		DrawLine(new Vector2(max.x, min.y), max, color, width);
		DrawLine(max, new Vector2(min.x, max.y), color, width);
		DrawLine(new Vector2(min.x, max.y), min, color, width);
	}
}
