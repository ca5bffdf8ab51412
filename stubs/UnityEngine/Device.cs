// Stand-in for the Unity engine: the device (Screen, Input, Handheld). The screen has a fixed size,
// input has no axes or buttons pressed (the host calls button handlers) and only the keys that the host
// presses, and a full-screen movie returns at once.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class Input
	{
		public static float GetAxis(string axisName) { return 0.0f; }
		public static float GetAxisRaw(string axisName) { return 0.0f; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }

		static KeyCode _keyDown;
		static int _keyDownFrame = -1;

		public static bool GetKeyDown(KeyCode key) { return key == _keyDown && Time.frameCount == _keyDownFrame; }

		/// <summary>
		/// The stand-in's host API: the key goes down in the next frame.
		/// </summary>
		public static void StandInPressKey(KeyCode key)
		{
			_keyDown = key;
			_keyDownFrame = Time.frameCount + 1;
		}
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	public enum FullScreenMovieControlMode
	{
		Full,
		Minimal,
		CancelOnInput,
		Hidden
	}

	public enum FullScreenMovieScalingMode
	{
		None,
		AspectFit,
		AspectFill,
		Fill
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path);
			return true;
		}
	}
}
