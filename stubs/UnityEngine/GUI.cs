// Stands in for the Unity engine's immediate-mode GUI, gizmos, editor events and touch phases. Draws nothing:
// the drawing calls return at once; styles and gizmo state hold what is set.
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	[Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { alignment = other.alignment; }
	}

	public class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = new GUISkin();
		public static void Box(Rect position, string text, GUIStyle style) { }
	}

	/// <summary>The GUI event being handled; there is none from a keyboard here, so it has no modifiers.</summary>
	public class Event
	{
		public static Event current { get; set; } = new Event();
		public EventModifiers modifiers { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
	}
}
