using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers on engine objects that the game calls as if they were the engine's own.
/// </summary>
public static class UnityObjectExtensions
{
	public static bool IsValid(this GameObject gameObject)
	{
		return CustomExtensions.EntityGameObjectExtensions.IsValid(gameObject);
	}

	public static bool CheckTag(this GameObject gameObject, string tag)
	{
		return CYTagsManager.CheckTag(gameObject, tag);
	}

	/// <summary>
	/// The first component on the object that implements the interface, or null.
	/// </summary>
	public static Component GetInterfaceComponent(this GameObject gameObject, Type interfaceType)
	{
		return gameObject ? gameObject.GetComponent(interfaceType) : null;
	}

	public static Component GetInterfaceComponent(this Component component, Type interfaceType)
	{
		return component ? component.GetComponent(interfaceType) : null;
	}

	public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		return component ? component : gameObject.AddComponent<T>();
	}

	public static Transform GetRootParent(this Transform transform, bool useLookup = true, bool includeSelf = true)
	{
		return CustomExtensions.RootParentExtensions.GetRootParent(transform, useLookup, includeSelf);
	}

	private static Dictionary<Transform, Rigidbody> _deferredRigidbodies = new Dictionary<Transform, Rigidbody>();
	private static Dictionary<Transform, Rigidbody> _rigidbodyLookups = new Dictionary<Transform, Rigidbody>();

	/// <summary>
	/// The rigidbody that moves this transform: the one it defers to (a holder's, while it is held),
	/// its own, or the nearest one above it. Lookups are remembered until cleared.
	/// </summary>
	public static Rigidbody GetDeferredRigidbody(this Transform transform)
	{
		if (!transform) return null;
		Rigidbody body;
		if (_rigidbodyLookups.TryGetValue(transform, out body) && body) return body;
		for (Transform t = transform; t != null && !body; t = t.parent)
		{
			if (!_deferredRigidbodies.TryGetValue(t, out body) || !body) body = t.GetComponent<Rigidbody>();
		}
		if (body) _rigidbodyLookups[transform] = body;
		return body;
	}

	/// <summary>
	/// Makes the transform move with another rigidbody; null ends it.
	/// </summary>
	public static void SetDeferredRigidbody(this Transform transform, Rigidbody rigidbody)
	{
		if (rigidbody) _deferredRigidbodies[transform] = rigidbody;
		else _deferredRigidbodies.Remove(transform);
		_rigidbodyLookups.Clear();
	}

	/// <summary>
	/// Forgets remembered lookups after the hierarchy changed.
	/// </summary>
	public static void ClearHashedComponentLookup(this GameObject gameObject)
	{
		_rigidbodyLookups.Clear();
	}

	/// <summary>
	/// Fills the list with the components of type T on the object and all its descendants.
	/// </summary>
	public static void GetComponentsInAllChildren<T>(this GameObject gameObject, List<T> results, bool includeInactive = false)
	{
		CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren(gameObject, results, includeInactive);
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	/// <summary>
	/// The ground plane: x and z.
	/// </summary>
	public static Vector2 ToVector2(this Vector3 vector)
	{
		return new Vector2(vector.x, vector.z);
	}

	/// <summary>
	/// Into the plane across the axis: x and z for Y (the ground plane).
	/// </summary>
	public static Vector3 ToVector3(this Vector2 vector, VectorAxis axis = VectorAxis.Y)
	{
		switch (axis)
		{
			case VectorAxis.X:
				return new Vector3(0f, vector.x, vector.y);
			case VectorAxis.Z:
				return new Vector3(vector.x, vector.y, 0f);
			default:
				return new Vector3(vector.x, 0f, vector.y);
		}
	}
}
