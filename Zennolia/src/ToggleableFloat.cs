using System;

/// <summary>
/// A number setting that applies only while it is switched on.
/// </summary>
[Serializable]
public class ToggleableFloat
{
	public bool _active;

	public float _data;
}
