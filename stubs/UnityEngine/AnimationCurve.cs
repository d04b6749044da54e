// Stands in for the Unity engine's AnimationCurve: keyframes evaluated by cubic Hermite segments.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] _keys;

		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>A copy of the keys, sorted by time; setting them sorts the given ones.</summary>
		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set
			{
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => _keys.Length;
		public Keyframe this[int index] => _keys[index];
		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			Keyframe first = _keys[0], last = _keys[_keys.Length - 1];
			float span = last.time - first.time;
			if (span > 0f)
			{
				WrapMode mode = time < first.time ? preWrapMode : time > last.time ? postWrapMode : WrapMode.Clamp;
				if (mode == WrapMode.Loop)
					time = first.time + Mathf.Repeat(time - first.time, span);
				else if (mode == WrapMode.PingPong)
					time = first.time + Mathf.PingPong(time - first.time, span);
			}
			if (time <= first.time)
				return first.value;
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (_keys[i].time < time)
				i++;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
