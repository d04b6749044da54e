using System;
using UnityEngine;

/// <summary>
/// A vector setting that applies only while it is switched on.
/// </summary>
[Serializable]
public class ToggleableVector3
{
	public bool _active;

	public Vector3 _data;
}
