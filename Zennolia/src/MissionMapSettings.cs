/*
 * Loads the settings asset through ServicesManager at kAssetPath and returns its connector prefab,
 * or null when the asset can't be loaded.
 */
using Shell;
using UnityEngine;

/// <summary>
/// Mission-map assets, loaded from Resources.
/// </summary>
public class MissionMapSettings : ScriptableObject
{
	public const string kAssetPath = "MissionMapSettings";

	public MissionMapConnector connectorPrefab;

	public static MissionMapConnector GetConnectorPrefab()
	{
		MissionMapSettings settings = ServicesManager.LoadSettings<MissionMapSettings>(kAssetPath);
		return settings != null ? settings.connectorPrefab : null;
	}
}
