// Stands in for the Unity engine's Random: a seeded xorshift128 generator, deterministic from its seed.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		static State _state;

		static Random() { InitState(0); }

		public static State state { get { return _state; } set { _state = value; } }

		public static void InitState(int seed)
		{
			_state.s0 = (uint)seed;
			_state.s1 = _state.s0 * 1812433253u + 1u;
			_state.s2 = _state.s1 * 1812433253u + 1u;
			_state.s3 = _state.s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = _state.s0 ^ (_state.s0 << 11);
			_state.s0 = _state.s1;
			_state.s1 = _state.s2;
			_state.s2 = _state.s3;
			_state.s3 = _state.s3 ^ (_state.s3 >> 19) ^ t ^ (t >> 8);
			return _state.s3;
		}

		/// <summary>A value in 0..1, both ends included.</summary>
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;

		/// <summary>A float in min..max, both ends included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>An int in min..max with max excluded (min when they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (max > min)
				return min + (int)(Next() % (uint)(max - min));
			return min - (int)(Next() % (uint)(min - max));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI, radius = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
			}
		}
	}
}
