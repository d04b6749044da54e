using UnityEngine;

/// <summary>
/// A prefab named by its bundle entry rather than held directly; it is loaded on first use.
/// </summary>
[System.Serializable]
public class GameObjectReference : IAssetBundleManifestEntry
{
	[SerializeField] protected string _bundleName;
	[SerializeField] protected string _contentID;
	[SerializeField] protected string _guid;
	protected Object _reference;

	public string BundleName { get { return _bundleName; } set { _bundleName = value; } }
	public string contentID { get { return _contentID; } set { _contentID = value; } }
	public bool hasContentId { get { return !string.IsNullOrEmpty(_contentID); } }
	public string GUID { get { return _guid; } set { _guid = value; } }
	public Object Reference { get { return _reference; } set { _reference = value; } }

	public GameObjectReference()
	{
	}

	public GameObjectReference(string contentID)
	{
		_contentID = contentID;
	}

	/// <summary>
	/// True when the reference names a prefab that loads.
	/// </summary>
	public static implicit operator bool(GameObjectReference reference)
	{
		return (GameObject)reference != null;
	}

	public static implicit operator GameObject(GameObjectReference reference)
	{
		if (reference == null)
		{
			return null;
		}
		AssetBundleManager.GetAsset(reference);
		return reference.Reference as GameObject;
	}
}
