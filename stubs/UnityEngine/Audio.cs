// Stands in for the Unity engine's audio types. Plays no sound; a source holds its values and plays until
// the length of its clip (at its pitch) has passed by Time.time, unless it loops.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// <summary>The clip's length in seconds: 0 for a blank clip.</summary>
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		[NonSerialized] bool _playing;
		[NonSerialized] float _startTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying
		{
			get
			{
				if (_playing && !loop && (clip == null || (Time.time - _startTime) * Mathf.Abs(pitch) > clip.length))
				{
					_playing = false;
				}
				return _playing;
			}
		}

		public void Play()
		{
			_playing = true;
			_startTime = Time.time;
		}

		public void Stop()
		{
			_playing = false;
		}
	}

	public class AudioListener : Behaviour { }

	public static class AudioSettings
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();

		/// <summary>The audio system's clock in seconds; it runs in real time.</summary>
		public static double dspTime { get { return _clock.Elapsed.TotalSeconds; } }
	}
}
