using System.Collections;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Asset bundles as they ship in Resources: a bundle's manifest is the text asset
/// "AssetBundles/{bundle name}" with a top-level "data" array, and an entry's contentID is the
/// Resources path of its prefab.
/// </summary>
public static class AssetBundleManager
{
	public static readonly string kManifestFolder = "AssetBundles/";

	/// <summary>
	/// Bundles in Resources are available at once, so there is nothing to wait for.
	/// </summary>
	public static IEnumerator WaitForBundleToLoad(string bundleName)
	{
		yield break;
	}

	/// <summary>
	/// A bundle without a manifest lists nothing.
	/// </summary>
	public static JSON[] GetAssetBundleManifestJson(string bundleName)
	{
		TextAsset manifest = Resources.Load<TextAsset>(kManifestFolder + bundleName);
		if (manifest == null || string.IsNullOrEmpty(manifest.text))
		{
			return new JSON[0];
		}
		JSON json = new JSON();
		json.serialized = manifest.text;
		return json.ToArray<JSON>("data");
	}

	/// <summary>
	/// Loads the entry's prefab if it has none yet; false when it cannot be loaded.
	/// </summary>
	public static bool GetAsset(IAssetBundleManifestEntry entry)
	{
		if (entry.Reference == null)
		{
			entry.Reference = Resources.Load<GameObject>(entry.contentID);
		}
		return entry.Reference != null;
	}

	public static IEnumerator GetAssetAsync(IAssetBundleManifestEntry entry)
	{
		if (entry.Reference == null)
		{
			ResourceRequest request = ResourcesProxy.LoadAsync<GameObject>(entry.contentID);
			yield return request;
			entry.Reference = request.asset;
		}
	}
}
