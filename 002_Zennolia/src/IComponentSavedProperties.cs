using System;
using UnityEngine;

/// <summary>
/// A snapshot of one component type's settings, copied out before the component is removed and
/// back after it is recreated.
/// </summary>
public interface IComponentSavedProperties
{
	Type GetBaseType();
	void CopyFromComponentToSaved(Component baseComponent);
	void CopyFromSavedToComponent(Component baseComponent);
}
