// Stands in for the tk2d sprite toolkit: the sprite animator plays its default clip and reports
// whether a clip is playing; it draws nothing.
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public string name;
	public float fps = 30f;
	public int frameCount = 1;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip DefaultClip = new tk2dSpriteAnimationClip();

	public tk2dSpriteAnimationClip CurrentClip { get; private set; }

	private float _startTime;

	public int CurrentFrame { get; private set; }

	public void SetFrame(int currFrame)
	{
		CurrentFrame = currFrame;
	}

	public void Play()
	{
		CurrentClip = DefaultClip;
		_startTime = Time.time;
	}

	public void Stop()
	{
		CurrentClip = null;
	}

	/// <summary>True while the clip runs: from Play for its frame count at its frame rate.</summary>
	public bool IsPlaying(tk2dSpriteAnimationClip clip)
	{
		return clip != null && CurrentClip == clip && Time.time - _startTime < clip.frameCount / clip.fps;
	}
}
