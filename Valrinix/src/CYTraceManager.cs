using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI trace log. While Tracing is on, trace, warning and error lines are kept in Lines, each
/// stamped with the game time; the switches below say which of them the callers also send to the
/// console. The Trace* checks say whether to trace detail of a given level (up to TraceLevel) for
/// an object (every object while TraceObject is null).
/// </summary>
public static class CYTraceManager
{
	public enum ActionsEnum : byte { report, Holding }

	public static bool Tracing;
	public static bool Warnings;
	public static bool WarningsInConsole;
	public static bool TraceInConsole;
	public static bool SpecialInConsole;
	public static bool ExtraDebug;

	public static int TraceLevel = 1;
	public static GameObject TraceObject;

	public static readonly List<string> Lines = new List<string>();

	public static bool TraceThisObject(GameObject obj)
	{
		return Tracing && (TraceObject == null || TraceObject == obj);
	}

	public static bool TraceAction(int level, GameObject obj)
	{
		return level <= TraceLevel && TraceThisObject(obj);
	}

	public static bool TraceAction(ActionsEnum action, GameObject obj)
	{
		return TraceThisObject(obj);
	}

	public static bool TraceEvents(int level, GameObject obj)
	{
		return TraceAction(level, obj);
	}

	public static bool TraceInfluences(int level, GameObject obj)
	{
		return TraceAction(level, obj);
	}

	public static bool TraceGeneral(int level)
	{
		return Tracing && level <= TraceLevel;
	}

	public static bool TraceGeneral(int level, GameObject obj)
	{
		return TraceAction(level, obj);
	}

	public static void TraceLine(string line)
	{
		if (Tracing)
			Lines.Add(string.Format("{0:F2} {1}", Time.time, line));
	}

	public static void TraceLine(GameObject obj, string line)
	{
		TraceLine(FormatConsoleMessage(obj, line));
	}

	public static void TraceLine(GameObject obj, string format, params object[] args)
	{
		TraceLine(obj, string.Format(format, args));
	}

	public static void WarningLine(string line)
	{
		TraceLine("WARNING " + line);
	}

	public static void WarningLine(GameObject obj, string line)
	{
		WarningLine(FormatConsoleMessage(obj, line));
	}

	public static void ErrorLine(string line)
	{
		TraceLine("ERROR " + line);
	}

	public static void ErrorLine(GameObject obj, string line)
	{
		ErrorLine(FormatConsoleMessage(obj, line));
	}

	public static string FormatObject(GameObject obj)
	{
		return obj == null ? "(none)" : string.Format("{0}[{1}]", obj.name, obj.GetInstanceID());
	}

	public static string FormatConsoleMessage(GameObject obj, string message)
	{
		return string.Format("{0}: {1}", FormatObject(obj), message);
	}
}
