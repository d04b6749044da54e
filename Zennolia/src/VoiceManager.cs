using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays voice clips one after another on its own AudioSource.
/// </summary>
public class VoiceManager : Singleton<VoiceManager>
{
	protected Queue<AudioClip> _queuedClips = new Queue<AudioClip>();
	protected AudioSource _source;

	public void QueueClip(AudioClip clip)
	{
		_queuedClips.Enqueue(clip);
	}

	/// <summary>Drops the clips waiting to play; the one playing finishes.</summary>
	public void ClearQueuedClips()
	{
		_queuedClips.Clear();
	}

	void Update()
	{
		if (_source == null)
		{
			_source = gameObject.AddComponent<AudioSource>();
		}
		if (!_source.isPlaying && _queuedClips.Count > 0)
		{
			_source.clip = _queuedClips.Dequeue();
			_source.Play();
		}
	}
}
