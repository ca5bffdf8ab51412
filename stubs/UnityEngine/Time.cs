// Stand-in for the Unity engine (UnityEngine.Time): the clock, advanced by StandInPlayer one frame
// (1/30 s) at a time, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		public const float FRAME_SECONDS = 1.0f / 30.0f;

		internal static float _deltaTime = 0.0f;
		internal static float _time = 0.0f;
		internal static float _fixedTime = 0.0f;
		internal static float _realtime = 0.0f;
		internal static int _frameCount = 0;
		internal static bool _inFixedUpdate = false;
		static float _fixedDeltaTime = 0.02f;
		static float _timeScale = 1.0f;

		public static float deltaTime { get { return _inFixedUpdate ? _fixedDeltaTime : _deltaTime; } }
		/// <summary>
		/// Always one frame of 1/30 s, unlike Unity, which measures real time. realtimeSinceStartup
		/// likewise counts frames.
		/// </summary>
		public static float unscaledDeltaTime { get { return FRAME_SECONDS; } }
		public static float time { get { return _inFixedUpdate ? _fixedTime : _time; } }
		public static float fixedTime { get { return _fixedTime; } }
		public static float realtimeSinceStartup { get { return _realtime; } }
		public static int frameCount { get { return _frameCount; } }

		public static float fixedDeltaTime
		{
			get { return _fixedDeltaTime; }
			set { _fixedDeltaTime = value; }
		}

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		internal static void Reset()
		{
			_deltaTime = _time = _fixedTime = _realtime = 0.0f;
			_frameCount = 0;
			_fixedDeltaTime = 0.02f;
			_timeScale = 1.0f;
		}
	}
}
