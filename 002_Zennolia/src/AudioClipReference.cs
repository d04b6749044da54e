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

	public static implicit operator AudioClipCollection(AudioClipReference reference)
	{
		return reference != null ? reference._collection : null;
	}
}
