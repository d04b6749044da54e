using UnityEngine;

/// <summary>
/// A level object with its own stats, looked up by key. A tier (from the dungeon's difficulty)
/// picks the tier's stats: "key_t2" for tier 2.
/// </summary>
public class InteractableObject : MonoBehaviour
{
	public string _lookupKey;

	private string _baseLookupKey;

	public virtual void AssignTier(int tier)
	{
		if (_baseLookupKey == null) _baseLookupKey = _lookupKey;
		_lookupKey = string.Format("{0}_t{1}", _baseLookupKey, tier);
	}

	public void RemoveTier()
	{
		if (_baseLookupKey != null) _lookupKey = _baseLookupKey;
	}
}
