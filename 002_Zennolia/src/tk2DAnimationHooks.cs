using System;
using UnityEngine;

/// <summary>
/// Wraps the tk2d sprite animator beside it: plays its default clip and raises the clip's event
/// frame and its completion as C# events.
/// </summary>
public class tk2DAnimationHooks : MonoBehaviour
{
	/// <summary>
	/// The clip frame that carries the animation event; -1 for none.
	/// </summary>
	public int eventFrame = -1;

	public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> animationEventTriggered;

	public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> animationComplete;

	private tk2dSpriteAnimator _animator;

	private tk2dSpriteAnimationClip _playingClip;

	private float _playStartTime;

	private bool _eventRaised;

	public tk2dSpriteAnimator animator
	{
		get
		{
			if (!_animator)
			{
				_animator = GetComponent<tk2dSpriteAnimator>();
			}
			return _animator;
		}
	}

	public void PlayDefault(bool restart = false)
	{
		if (!restart && _playingClip != null)
		{
			return;
		}
		animator.Play();
		_playingClip = animator.CurrentClip;
		_playStartTime = Time.time;
		_eventRaised = false;
	}

	/// <summary>
	/// Sets the clip's frame rate so that it lasts the given seconds.
	/// </summary>
	public void SetLength(float seconds)
	{
		if (seconds > 0f)
		{
			animator.DefaultClip.fps = animator.DefaultClip.frameCount / seconds;
		}
	}

	private void Update()
	{
		if (_playingClip == null)
		{
			return;
		}
		int frame = (int)((Time.time - _playStartTime) * _playingClip.fps);
		if (!_eventRaised && eventFrame >= 0 && frame >= eventFrame)
		{
			_eventRaised = true;
			animationEventTriggered?.Invoke(animator, _playingClip, eventFrame);
		}
		if (!animator.IsPlaying(_playingClip))
		{
			tk2dSpriteAnimationClip clip = _playingClip;
			_playingClip = null;
			animationComplete?.Invoke(animator, clip);
		}
	}
}
