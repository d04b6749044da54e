using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimationUtilities
{
	/// <summary>Runs the end-of-clip callbacks for the Animation on its GameObject.</summary>
	private class CallbackRunner : MonoBehaviour
	{
	}

	private static Dictionary<AnimationClip, string> _names = new Dictionary<AnimationClip, string>();

	/// <summary>
	/// The clip's name, read once per clip (reading it allocates in the engine).
	/// </summary>
	public static string GetCachedName(this AnimationClip clip)
	{
		string name;
		if (!_names.TryGetValue(clip, out name))
		{
			name = clip.name;
			_names.Add(clip, name);
		}
		return name;
	}

	/// <summary>The callback runs once the clip has stopped playing.</summary>
	public static void PlayWithCallback(this Animation animation, AnimationClip clip, Action<AnimationClip> callback)
	{
		animation.Play(clip.GetCachedName());
		CallbackRunner runner = animation.GetComponent<CallbackRunner>();
		if (runner == null) runner = animation.gameObject.AddComponent<CallbackRunner>();
		runner.StartCoroutine(WaitForClip(animation, clip, callback));
	}

	private static IEnumerator WaitForClip(Animation animation, AnimationClip clip, Action<AnimationClip> callback)
	{
		while (animation.IsPlaying(clip.GetCachedName()))
		{
			yield return null;
		}
		if (callback != null) callback(clip);
	}

	/// <summary>
	/// Steps the clip by unscaled time, one frame per MoveNext, so it plays while the game is
	/// paused.
	/// </summary>
	public static IEnumerator PlayWithoutTimescale(this Animation animation, string clipName)
	{
		AnimationState state = animation[clipName];
		animation.Play(clipName);
		float time = 0f;
		while (state != null && (state.wrapMode == WrapMode.Loop || time <= state.length))
		{
			state.time = time;
			animation.Sample();
			yield return null;
			time += Time.unscaledDeltaTime;
		}
	}
}
