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

	/// <summary>
	/// Clips SetRandomAnimation picks from.
	/// </summary>
	public tk2dSpriteAnimationClip[] randomClips = new tk2dSpriteAnimationClip[0];

	/// <summary>
	/// Hides the sprite when the playing clip completes.
	/// </summary>
	public bool hideSpriteWhenFinished;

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

	/// <summary>
	/// Shows the sprite and plays one of the random clips from its start (the default clip when
	/// there are none).
	/// </summary>
	public void SetRandomAnimation()
	{
		if (randomClips.Length > 0)
		{
			animator.DefaultClip = randomClips[UnityEngine.Random.Range(0, randomClips.Length)];
		}
		SetVisible(true);
		PlayDefault(true);
	}

	public void Stop()
	{
		animator.Stop();
		_playingClip = null;
	}

	public void SetVisible(bool visible)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite)
		{
			sprite.enabled = visible;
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
			if (hideSpriteWhenFinished)
			{
				SetVisible(false);
			}
			animationComplete?.Invoke(animator, clip);
		}
	}
}
