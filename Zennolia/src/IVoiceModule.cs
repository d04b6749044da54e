/*
 * Supplies dying and damage voice clips and plays clips through a throttling coroutine.
 */
using System.Collections;

public interface IVoiceModule : IModule
{
	AudioClipReference GetDyingSound();
	AudioClipReference GetTakingDamageSound();
	bool IsPlayingVoiceBark(AudioClipReference clip);
	IEnumerator PlayThrottledSound(AudioClipReference clip);
}
