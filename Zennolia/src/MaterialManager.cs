using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the material copies the game made at runtime, so they can be found and released.
/// </summary>
public static class MaterialManager
{
	private static HashSet<Material> _instanceMaterials = new HashSet<Material>();

	public static void RegisterInstanceMaterial(Material material)
	{
		_instanceMaterials.Add(material);
	}

	public static void UnregisterInstanceMaterial(Material material)
	{
		_instanceMaterials.Remove(material);
	}
}
