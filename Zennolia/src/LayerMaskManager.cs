/*
 * Maps each named mask to a bit mask of physics layers, looked up by layer name, for raycasts.
 */
using UnityEngine;

/// <summary>
/// The layer masks the game raycasts against.
/// </summary>
public static class LayerMaskManager
{
	public enum Masks
	{
		BlocksDamage,
		DeepTerrainWall,
		ShallowTerrainWall
	}

	public static int GetMask(this Masks mask)
	{
		switch (mask)
		{
			case Masks.DeepTerrainWall:
				return LayerMask.GetMask("DeepTerrain", "Wall");
			case Masks.ShallowTerrainWall:
				return LayerMask.GetMask("ShallowTerrain", "DeepTerrain", "Wall");
			// BlocksDamage, and any value not named above, gets walls and obstacles.
			default:
				return LayerMask.GetMask("Wall", "Obstacle");
		}
	}
}
