using UnityEngine;

/// <summary>
/// A sound as the inspector names it: the clips of one collection.
/// </summary>
[System.Serializable]
public class AudioClipReference
{
	public AudioClipCollection _collection = new AudioClipCollection();

	public AudioClip currClip
	{
		get { return _collection != null ? _collection.currClip : null; }
	}

	/// <summary>
	/// True when the reference names any clip.
	/// </summary>
	public bool keySet
	{
		get { return _collection != null && _collection._sounds.Length > 0; }
	}

	public static implicit operator AudioClipCollection(AudioClipReference reference)
	{
		return reference != null ? reference._collection : null;
	}
}
