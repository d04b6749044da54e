using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named time-scale modifiers: the one of highest priority sets Time.timeScale (the latest added
/// among equals); with none, time runs at 1.
/// </summary>
public class TimeScaleManager : Singleton<TimeScaleManager>
{
	public enum TimeModifierPriority
	{
		Low,
		Medium,
		High
	}

	private class TimeModifier
	{
		public string name;
		public float scale;
		public TimeModifierPriority priority;
	}

	private List<TimeModifier> _modifiers = new List<TimeModifier>();

	public void AddTimeModifier(string name, float scale, TimeModifierPriority priority)
	{
		RemoveModifier(name);
		_modifiers.Add(new TimeModifier { name = name, scale = scale, priority = priority });
		ApplyTimeScale();
	}

	public void RemoveTimeModifier(string name)
	{
		RemoveModifier(name);
		ApplyTimeScale();
	}

	/// <summary>
	/// Moves a modifier from one scale to another over real (unscaled) seconds.
	/// </summary>
	public IEnumerator LerpTimeScaleModifier(string name, float from, float to, float duration)
	{
		TimeModifier modifier = _modifiers.Find(m => m.name == name);
		if (modifier == null) yield break;
		for (float time = 0f; time < duration; time += Time.unscaledDeltaTime)
		{
			modifier.scale = Mathf.Lerp(from, to, time / duration);
			ApplyTimeScale();
			yield return null;
		}
		modifier.scale = to;
		ApplyTimeScale();
	}

	private void RemoveModifier(string name)
	{
		_modifiers.RemoveAll(m => m.name == name);
	}

	private void ApplyTimeScale()
	{
		TimeModifier top = null;
		foreach (TimeModifier modifier in _modifiers)
		{
			if (top == null || modifier.priority >= top.priority) top = modifier;
		}
		Time.timeScale = top != null ? top.scale : 1f;
	}
}
