using Pathfinding;
using UnityEngine;

/// <summary>
/// Owns the level's navigation graph. Once it has scanned the graph it is initialized, and
/// objects may cut penalties into it and fix them again.
/// </summary>
public class WayPointMaster : MonoBehaviour
{
	public static bool isInitialized { get; private set; }

	void Start()
	{
		if (AstarPath.active == null)
		{
			gameObject.AddComponent<AstarPath>();
		}
		AstarPath.active.Scan();
		isInitialized = true;
	}

	void OnDestroy()
	{
		isInitialized = false;
	}

	public static void AddCut(GraphUpdateObject guo)
	{
		if (AstarPath.active != null)
		{
			AstarPath.active.UpdateGraphs(guo);
		}
	}

	/// <summary>Undoes a cut: the caller passes the update with its changes reversed.</summary>
	public static void AddFix(GraphUpdateObject guo)
	{
		AddCut(guo);
	}
}
