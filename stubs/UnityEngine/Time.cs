// Stands in for the Unity engine: Time, advanced by EngineLoop by a fixed frame step (1/60 s, scaled by timeScale).
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 60f;

		internal static float _time, _unscaledTime, _fixedTime, _deltaTime, _unscaledDeltaTime, _levelLoadTime;
		internal static bool _inFixedStep;

		public static float time { get { return _inFixedStep ? _fixedTime : _time; } }
		public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
		public static float fixedTime { get { return _fixedTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float unscaledTime { get { return _unscaledTime; } }
		public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
		/// <summary>
		/// Returns the same counter as unscaledTime; Unity reads the real clock here instead.
		/// </summary>
		public static float realtimeSinceStartup { get { return _unscaledTime; } }
		/// <summary>
		/// No smoothing: this is plain deltaTime, where Unity averages recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return _deltaTime; } }
		public static float timeSinceLevelLoad { get { return _time - _levelLoadTime; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static bool inFixedTimeStep { get { return _inFixedStep; } }

		internal static void BeginFrame()
		{
			frameCount++;
			_unscaledDeltaTime = FrameStep;
			_unscaledTime += FrameStep;
			_deltaTime = System.Math.Min(FrameStep, maximumDeltaTime) * timeScale;
			_time += _deltaTime;
		}

		internal static void Reset()
		{
			_time = _unscaledTime = _fixedTime = _deltaTime = _unscaledDeltaTime = _levelLoadTime = 0f;
			_inFixedStep = false;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			timeScale = 1f;
		}
	}
}
