using System.Collections;

/// <summary>
/// Stands in an empty voice slot: the unit says nothing.
/// </summary>
public class DummyVoiceModule : IVoiceModule
{
	public AudioClipReference GetDyingSound() { return null; }

	public AudioClipReference GetTakingDamageSound() { return null; }

	public bool IsPlayingVoiceBark(AudioClipReference clip) { return false; }

	public IEnumerator PlayThrottledSound(AudioClipReference clip) { yield break; }

	public void ApplyStatTable() { }
}
