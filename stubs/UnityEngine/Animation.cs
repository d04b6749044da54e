// Stands in for the Unity engine's animation types (Animator, Animation, clips and states). Moves nothing:
// clips carry no curves; states keep their time against Time.time, and Animator keeps its parameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		/// <summary>The clip's length in seconds: 0 for a blank clip.</summary>
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		/// <summary>Samples the clip onto the object; a clip here holds no curves, so nothing moves.</summary>
		public void SampleAnimation(GameObject go, float time) { }
	}

	public class AnimationState
	{
		float _time, _stamp;
		bool _enabled;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public bool enabled
		{
			get { return _enabled; }
			set { Advance(); _enabled = value; }
		}

		public float time
		{
			get { Advance(); return _time; }
			set { Advance(); _time = value; }
		}

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		/// <summary>Whether the state still plays: a state that does not loop or clamp stops once past its end.</summary>
		internal bool Playing(WrapMode defaultMode)
		{
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : defaultMode;
			// Only checked when Playing is called: a state past its end is then disabled but keeps
			// its time, while Unity stops a Once state in its update and rewinds it.
			if (_enabled && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever && time > length)
			{
				_enabled = false;
			}
			return _enabled;
		}

		void Advance()
		{
			if (_enabled)
			{
				_time += (Time.time - _stamp) * speed;
			}
			_stamp = Time.time;
		}
	}

	/// <summary>Holds its clips (copied by Instantiate) and a state per clip (made afresh for each copy).</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationClip> _clips = new List<AnimationClip>();
		readonly List<string> _names = new List<string>();
		[NonSerialized] readonly List<AnimationState> _states = new List<AnimationState>();
		[NonSerialized] readonly Queue<string> _queued = new Queue<string>();
		AnimationClip _clip;

		public WrapMode wrapMode { get; set; }

		public AnimationClip clip
		{
			get { return _clip; }
			set { _clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
		}

		public AnimationState this[string name] { get { return States().Find(s => s.name == name); } }

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in States())
				{
					if (state.Playing(wrapMode))
					{
						return true;
					}
				}
				// A queued name starts only once this getter finds nothing playing; Unity starts
				// it from its own update.
				return _queued.Count > 0 && Play(_queued.Dequeue());
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			_clips.Add(clip);
			_names.Add(newName);
		}

		List<AnimationState> States()
		{
			for (int i = _states.Count; i < _clips.Count; i++)
			{
				_states.Add(new AnimationState { clip = _clips[i], name = _names[i], wrapMode = _clips[i].wrapMode });
			}
			return _states;
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.Playing(wrapMode);
		}

		public bool Play()
		{
			return _clip != null && Play(_clip.name);
		}

		/// <summary>Plays the named state from its start (unless it is playing already) and stops the others.</summary>
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState other in States())
			{
				if (other != state)
				{
					other.enabled = false;
				}
			}
			if (!state.Playing(wrapMode))
			{
				state.time = 0f;
			}
			state.weight = 1f;
			state.enabled = true;
			return true;
		}

		/// <summary>
		/// fadeLength is ignored and the switch is immediate; Unity fades the weights over
		/// fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f)
		{
			Play(animation);
		}

		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				if (!state.Playing(wrapMode))
				{
					state.time = 0f;
				}
				// The weight jumps to targetWeight at once; Unity moves it there over fadeLength
				// seconds.
				state.weight = targetWeight;
				state.enabled = true;
			}
		}

		public void PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
		{
			if (queue == QueueMode.PlayNow || !isPlaying)
			{
				Play(animation);
			}
			else
			{
				_queued.Enqueue(animation);
			}
		}

		public void Stop()
		{
			_queued.Clear();
			foreach (AnimationState state in States())
			{
				state.enabled = false;
				state.time = 0f;
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}

		/// <summary>Applies the current states to the object; the clips hold no curves, so nothing moves.</summary>
		public void Sample() { }

		public IEnumerator GetEnumerator() { return States().GetEnumerator(); }
	}

	public class RuntimeAnimatorController : Object { }

	public class AnimatorOverrideController : RuntimeAnimatorController { }

	public struct AnimatorStateInfo
	{
		public int fullPathHash, shortNameHash;
		public float normalizedTime, length, speed;
		public bool IsName(string name) { return Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash; }
	}

	public struct AnimatorTransitionInfo
	{
		public float normalizedTime;
	}

	/// <summary>Keeps its parameters and the state last played per layer; it runs no state machine.</summary>
	public class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
		[NonSerialized] readonly Dictionary<int, AnimatorStateInfo> _layers = new Dictionary<int, AnimatorStateInfo>();

		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }

		public static int StringToHash(string name)
		{
			int hash = 0;
			foreach (char c in name ?? string.Empty)
			{
				// hash * 31 + char is not Unity's hash, so values differ from those Unity gives
				// for the same name.
				hash = hash * 31 + c;
			}
			return hash;
		}

		public void SetBool(string name, bool value) { _parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { _parameters[id] = value; }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public void SetFloat(string name, float value) { _parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { _parameters[id] = value; }
		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
		public void SetInteger(string name, int value) { _parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { _parameters[id] = value; }
		public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
		/// <summary>
		/// Nothing consumes a trigger here, so it stays true until ResetTrigger; Unity resets it
		/// when a transition uses it.
		/// </summary>
		public void SetTrigger(string name) { _parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { _parameters[id] = true; }
		public void ResetTrigger(string name) { _parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { _parameters[id] = false; }

		T Get<T>(int id)
		{
			object value;
			return _parameters.TryGetValue(id, out value) ? (T)value : default(T);
		}

		/// <summary>Plays the state on the layer; an empty name replays the current state.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			Play(string.IsNullOrEmpty(stateName) ? GetCurrentAnimatorStateInfo(Math.Max(layer, 0)).fullPathHash : StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			_layers[Math.Max(layer, 0)] = new AnimatorStateInfo { fullPathHash = stateNameHash, shortNameHash = stateNameHash, normalizedTime = normalizedTime, speed = speed };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			_layers.TryGetValue(layerIndex, out info);
			return info;
		}

		/// <summary>
		/// No transitions run here, so these always give defaults and false.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }
		public bool IsInTransition(int layerIndex) { return false; }
	}
}
