using System.Collections;
using UnityEngine;

/// <summary>
/// A unit's voice: barks when hurt and when dying, one bark at a time and no more often than the
/// throttle allows.
/// </summary>
public class VoiceModule : Module, IVoiceModule
{
	public static IVoiceModule dummyModule = new DummyVoiceModule();

	public AudioClipReference dyingSound;
	public AudioClipReference takingDamageSound;
	public float barkThrottle = 2f;

	private AudioClipReference _playingClip;
	private float _lastBarkTime = float.MinValue;

	public AudioClipReference GetDyingSound()
	{
		return dyingSound;
	}

	public AudioClipReference GetTakingDamageSound()
	{
		return takingDamageSound;
	}

	public bool IsPlayingVoiceBark(AudioClipReference clip)
	{
		return clip != null && _playingClip == clip;
	}

	public IEnumerator PlayThrottledSound(AudioClipReference clip)
	{
		if (clip == null || _playingClip != null || Time.time - _lastBarkTime < barkThrottle) yield break;
		_playingClip = clip;
		_lastBarkTime = Time.time;
		AudioClip audioClip = clip.currClip;
		AudioSourceManager.PlayClipAtPoint(clip, transform.position);
		yield return new WaitForSeconds(audioClip ? audioClip.length : 0f);
		_playingClip = null;
	}
}
