using UnityEngine;

/// <summary>
/// A set of clips played as one sound: each play picks one of them.
/// </summary>
[System.Serializable]
public class AudioClipCollection
{
	public AudioClip[] _sounds = new AudioClip[0];
	public float _volume = 1f;
	public float _pitchShift = 1f;
	public AudioSourceManager.MixerGroup _mixerGroup;
	public AudioSourceManager.AudioSourceTypes _sourceType;

	public AudioClipCollection()
	{
	}

	/// <summary>
	/// A copy of the reference's collection, to adjust without touching the original.
	/// </summary>
	public AudioClipCollection(AudioClipReference reference)
	{
		AudioClipCollection source = reference;
		_sounds = source._sounds;
		_volume = source._volume;
		_pitchShift = source._pitchShift;
		_mixerGroup = source._mixerGroup;
		_sourceType = source._sourceType;
	}

	public AudioClip currClip
	{
		get { return _sounds != null && _sounds.Length > 0 ? _sounds[Random.Range(0, _sounds.Length)] : null; }
	}
}
