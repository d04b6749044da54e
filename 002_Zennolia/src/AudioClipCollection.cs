using UnityEngine;

/// <summary>
/// A set of clips played as one sound: each play picks one of them.
/// </summary>
[System.Serializable]
public class AudioClipCollection
{
	public AudioClip[] _sounds = new AudioClip[0];
	public float _volume = 1f;
	public bool _pitchShift;

	public AudioClip currClip
	{
		get { return _sounds != null && _sounds.Length > 0 ? _sounds[Random.Range(0, _sounds.Length)] : null; }
	}
}
