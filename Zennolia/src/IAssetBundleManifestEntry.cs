/// <summary>
/// An asset listed in a bundle manifest; Reference holds the asset once loaded.
/// </summary>
public interface IAssetBundleManifestEntry
{
	string BundleName { get; set; }
	string contentID { get; set; }
	string GUID { get; set; }
	UnityEngine.Object Reference { get; set; }
}
