/*
 * Finds a status effect's sound by scanning the list for the effect's entry and taking the clip
 * for the requested phase. Playing hands that clip and a world position to
 * AudioSourceManager.PlayClipAtPoint.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sounds of each status effect: on inflict, the loop while it lasts, and its end.
/// </summary>
public class GenericStautsEffectSounds : ScriptableObject
{
	public enum SFXTypes
	{
		OnInflict,
		InflictLoop,
		InflictEnd
	}

	[System.Serializable]
	public class StatusEffectSounds
	{
		public StatusEffects _effect;
		public AudioClipReference _onInflict;
		public AudioClipReference _inflictLoop;
		public AudioClipReference _inflictEnd;
	}

	public List<StatusEffectSounds> _sounds = new List<StatusEffectSounds>();

	/// <summary>
	/// When two entries name the same effect, only the first is ever used. An effect with no entry
	/// returns null, and PlayStatusEffectSound passes that null on unchanged.
	/// </summary>
	public AudioClipReference GetStatusEffectSound(StatusEffects effect, SFXTypes type)
	{
		foreach (StatusEffectSounds sounds in _sounds)
		{
			if (sounds._effect != effect) continue;
			// Any type other than OnInflict or InflictLoop falls through to the end sound.
			return type == SFXTypes.OnInflict ? sounds._onInflict : type == SFXTypes.InflictLoop ? sounds._inflictLoop : sounds._inflictEnd;
		}
		return null;
	}

	public void PlayStatusEffectSound(StatusEffects effect, SFXTypes type, Vector3 position)
	{
		AudioSourceManager.PlayClipAtPoint(GetStatusEffectSound(effect, type), position);
	}
}
