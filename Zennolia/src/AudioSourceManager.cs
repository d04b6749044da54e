using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot sounds on pooled AudioSources at a point and hands out the shared sound
/// collections. Each play gets an id that HaltClip stops.
/// </summary>
public static class AudioSourceManager
{
	public enum MixerGroup
	{
		SFX,
		Music
	}

	/// <summary>A mixer group's volume fading from one level to another in unscaled time.</summary>
	private class MixerFade
	{
		public float from = 1f, to = 1f, start, duration;

		public float volume
		{
			get { return duration <= 0f ? to : Mathf.Lerp(from, to, (Time.unscaledTime - start) / duration); }
		}
	}

	public const float kDuckedVolume = 0.25f;
	public const float kDefaultFadeDuration = 0.5f;

	private static MixerFade[] _mixerFades = { new MixerFade(), new MixerFade() };

	/// <summary>The group's current volume, 0 to 1, as the mixer applies it.</summary>
	public static float GetMixerGroupVolume(MixerGroup group)
	{
		return _mixerFades[(int)group].volume;
	}

	/// <summary>A fade duration below 0 uses the default fade.</summary>
	public static void DuckAudioMixerVolume(MixerGroup group, float fadeDuration = -1f)
	{
		FadeMixerGroup(group, kDuckedVolume, fadeDuration);
	}

	public static void RestoreAudioMixerVolume(MixerGroup group, float fadeDuration = -1f)
	{
		FadeMixerGroup(group, 1f, fadeDuration);
	}

	private static void FadeMixerGroup(MixerGroup group, float volume, float fadeDuration)
	{
		MixerFade fade = _mixerFades[(int)group];
		fade.from = fade.volume;
		fade.to = volume;
		fade.start = Time.unscaledTime;
		fade.duration = fadeDuration < 0f ? kDefaultFadeDuration : fadeDuration;
	}

	private static Dictionary<int, AudioSource> _playing = new Dictionary<int, AudioSource>();
	private static int _nextClipID;

	/// <summary>
	/// How a source is panned: a plain mono source, or one panned from the screen position.
	/// </summary>
	public enum AudioSourceTypes
	{
		Basic
	}

	private static AudioClip _lastClip;
	private static int _lastClipFrame = -1;

	/// <summary>
	/// Returns the id of the play, or -1 when there is nothing to play. A volume below 0 keeps the
	/// collection's volume. The pitch is the collection's, varied by up to 10% when randomPitch is
	/// set. A duration above 0 loops the clip for that long.
	/// </summary>
	public static int PlayClipAtPoint(AudioClipCollection collection, Vector3 position, float volume = -1f, bool randomPitch = true, bool canBeFlooded = false, float duration = 0f)
	{
		AudioClip clip = collection != null ? collection.currClip : null;
		if (clip == null) return -1;
		float pitch = collection._pitchShift * (randomPitch ? Random.Range(0.9f, 1.1f) : 1f);
		return PlayClipAtPoint(collection._mixerGroup, clip, position, volume < 0f ? collection._volume : volume, collection._sourceType, 0f, pitch, false, duration, canBeFlooded);
	}

	/// <summary>
	/// Plays the clip on a new source after the delay. Unless canBeFlooded is set, a clip already
	/// started this frame is not started again (-1).
	/// </summary>
	public static int PlayClipAtPoint(MixerGroup mixerGroup, AudioClip clip, Vector3 position, float volume, AudioSourceTypes sourceType, float delay = 0f, float pitch = 1f, bool randomPitch = false, float duration = 0f, bool canBeFlooded = true)
	{
		if (clip == null) return -1;
		if (!canBeFlooded && clip == _lastClip && Time.frameCount == _lastClipFrame) return -1;
		_lastClip = clip;
		_lastClipFrame = Time.frameCount;
		GameObject sourceObj = new GameObject("OneShotAudio");
		sourceObj.transform.position = position;
		AudioSource source = sourceObj.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume * GetMixerGroupVolume(mixerGroup);
		source.pitch = randomPitch ? pitch * Random.Range(0.9f, 1.1f) : pitch;
		source.loop = duration > 0f;
		int id = _nextClipID++;
		_playing[id] = source;
		Singleton<CoroutineManager>.Instance.StartCoroutine(PlayAfterDelay(source, delay), sourceObj);
		Object.Destroy(sourceObj, delay + (duration > 0f ? duration : clip.length / Mathf.Max(source.pitch, 0.01f)));
		return id;
	}

	private static IEnumerator PlayAfterDelay(AudioSource source, float delay)
	{
		if (delay > 0f) yield return new WaitForSeconds(delay);
		if (source) source.Play();
	}

	/// <summary>
	/// Stops the play: after the fade time when one is given.
	/// </summary>
	public static void HaltClip(int clipID, float fadeTime = 0f)
	{
		AudioSource source;
		if (_playing.TryGetValue(clipID, out source))
		{
			_playing.Remove(clipID);
			if (source && fadeTime > 0f) Object.Destroy(source.gameObject, fadeTime);
			else if (source) source.Stop();
		}
	}

	/// <summary>
	/// The shared collection of one kind of sounds, loaded from Resources/SFX.
	/// </summary>
	public static Object GetSFXCollection(GenericSFX type)
	{
		if (type == GenericSFX.StatusEffects) return Resources.Load<GenericStautsEffectSounds>("SFX/" + type);
		if (type == GenericSFX.Collisions) return Resources.Load<GenericCollisionSounds>("SFX/" + type);
		return null;
	}
}
