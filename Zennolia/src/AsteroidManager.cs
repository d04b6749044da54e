using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the asteroid fields of a level region by region.
/// </summary>
public static class AsteroidManager
{
	public static readonly List<GameObject> builtRegions = new List<GameObject>();

	/// <summary>
	/// Switches the region's asteroids on; a region is built once.
	/// </summary>
	public static void BuildAsteroidRegion(GameObject region)
	{
		if (!builtRegions.Contains(region))
		{
			builtRegions.Add(region);
		}
		region.SetActive(true);
	}
}
