using System;
using UnityEngine;

/// <summary>
/// Pooled Rigidbody settings, kept while a held entity's Rigidbody is removed.
/// </summary>
public class PooledRigidBodySavedProperties : ReusableObjectBase<PooledRigidBodySavedProperties>, IComponentSavedProperties
{
	private RigidBodySavedProperties _saved = new RigidBodySavedProperties();

	public Type GetBaseType()
	{
		return _saved.GetBaseType();
	}

	public void CopyFromComponentToSaved(Component baseComponent)
	{
		_saved.CopyFromComponentToSaved(baseComponent);
	}

	public void CopyFromSavedToComponent(Component baseComponent)
	{
		_saved.CopyFromSavedToComponent(baseComponent);
	}
}
