using UnityEngine;

/// <summary>
/// A foley sound in three layers (start, loop, end) on their own AudioSources: Begin plays the
/// start and the loop, End stops the loop and plays the end.
/// </summary>
public class Audio17Foley : MonoBehaviour
{
	[System.Serializable]
	public class FoleyClip
	{
		public AudioSource _audioSource;
	}

	public FoleyClip[] clips = new FoleyClip[3];

	public void Begin()
	{
		Play(0);
		Play(1);
	}

	public void End()
	{
		if (clips.Length > 1 && clips[1] != null && clips[1]._audioSource) clips[1]._audioSource.Stop();
		Play(2);
	}

	private void Play(int index)
	{
		if (index < clips.Length && clips[index] != null && clips[index]._audioSource) clips[index]._audioSource.Play();
	}
}
