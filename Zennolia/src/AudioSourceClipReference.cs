using UnityEngine;

/// <summary>
/// An AudioSource that plays an AudioClipReference, picking a clip of it on each Play.
/// </summary>
public class AudioSourceClipReference : MonoBehaviour
{
	public AudioClipReference clip;
	public bool loop = true;

	private AudioSource _source;
	private float _volume = 1f;
	private float _pitch = 1f;

	/// <summary>The source's volume; kept until the source exists.</summary>
	public float volume
	{
		get { return _volume; }
		set
		{
			_volume = value;
			if (_source) _source.volume = value;
		}
	}

	public float pitch
	{
		get { return _pitch; }
		set
		{
			_pitch = value;
			if (_source) _source.pitch = value;
		}
	}

	public AudioClipCollection clipCollection
	{
		get { return clip; }
	}

	public bool isPlaying
	{
		get { return _source && _source.isPlaying; }
	}

	public void Play()
	{
		if (!_source) _source = gameObject.AddComponent<AudioSource>();
		_source.clip = clip != null ? clip.currClip : null;
		_source.loop = loop;
		_source.volume = _volume;
		_source.pitch = _pitch;
		_source.Play();
	}

	public void Stop()
	{
		if (_source) _source.Stop();
	}
}
