// Stands in for the Unity engine: Debug writes to the console; debug lines are kept for the frame and drawn nowhere. Also the
// UnityEngine.Assertions and UnityEngine.Profiling namespaces the code imports.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Fixed at true in this stub, while Unity gives false in a non-development player build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		public static void Assert(bool condition) { Assert(condition, "Assertion failed"); }

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				LogError(message);
			}
		}

		/// <summary>The debug lines drawn since the frame began, as the scene view would show them.</summary>
		public static readonly System.Collections.Generic.List<(Vector3 start, Vector3 end, Color color)> linesThisFrame = new System.Collections.Generic.List<(Vector3, Vector3, Color)>();

		/// <summary>
		/// Duration and depthTest are ignored in this stub, while Unity keeps the line visible for
		/// duration seconds.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { linesThisFrame.Add((start, end, color)); }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { DrawLine(start, start + dir, color); }

		/// <summary>Pauses the editor in Unity; the stand-in has no editor.</summary>
		public static void Break() { }
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		/// <summary>
		/// Always throws in this stub, while Unity by default logs the failure as an error unless
		/// Assert.raiseExceptions is set.
		/// </summary>
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
			{
				throw new AssertionException("Assertion failed. Value was False", message);
			}
		}
	}

	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}
