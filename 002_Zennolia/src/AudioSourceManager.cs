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
	/// Returns the id of the play, or -1 when there is nothing to play. A volume below 0 keeps the
	/// collection's volume.
	/// </summary>
	public static int PlayClipAtPoint(AudioClipCollection collection, Vector3 position, float volume = -1f)
	{
		AudioClip clip = collection != null ? collection.currClip : null;
		if (clip == null) return -1;
		GameObject sourceObj = new GameObject("OneShotAudio");
		sourceObj.transform.position = position;
		AudioSource source = sourceObj.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume < 0f ? collection._volume : volume;
		source.pitch = collection._pitchShift ? Random.Range(0.9f, 1.1f) : 1f;
		source.Play();
		Object.Destroy(sourceObj, clip.length);
		int id = _nextClipID++;
		_playing[id] = source;
		return id;
	}

	public static void HaltClip(int clipID)
	{
		AudioSource source;
		if (_playing.TryGetValue(clipID, out source))
		{
			_playing.Remove(clipID);
			if (source) source.Stop();
		}
	}

	/// <summary>
	/// The shared collection of one kind of sounds, loaded from Resources/SFX.
	/// </summary>
	public static Object GetSFXCollection(GenericSFX type)
	{
		if (type == GenericSFX.StatusEffects) return Resources.Load<GenericStautsEffectSounds>("SFX/" + type);
		return null;
	}
}
