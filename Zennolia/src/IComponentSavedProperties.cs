using System;
using UnityEngine;

/// <summary>
/// The settings of a component kept while the component itself is removed, to rebuild it later.
/// </summary>
public interface IComponentSavedProperties
{
	Type GetBaseType();
	void CopyFromComponentToSaved(Component baseComponent);
	void CopyFromSavedToComponent(Component baseComponent);
}
