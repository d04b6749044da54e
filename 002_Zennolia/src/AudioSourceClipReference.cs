using UnityEngine;

/// <summary>
/// An AudioSource that plays an AudioClipReference, picking a clip of it on each Play.
/// </summary>
public class AudioSourceClipReference : MonoBehaviour
{
	public AudioClipReference clip;
	public bool loop = true;

	private AudioSource _source;

	public bool isPlaying
	{
		get { return _source && _source.isPlaying; }
	}

	public void Play()
	{
		if (!_source) _source = gameObject.AddComponent<AudioSource>();
		_source.clip = clip != null ? clip.currClip : null;
		_source.loop = loop;
		_source.Play();
	}

	public void Stop()
	{
		if (_source) _source.Stop();
	}
}
