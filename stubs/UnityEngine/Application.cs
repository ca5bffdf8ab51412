// Stand-in for the Unity engine (UnityEngine.Application): a player that is running, not the editor.
// The save folder is named by the environment variable GAME_SAVE_DIR, else save/ under the working folder.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Directory.GetCurrentDirectory(), "save");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static string loadedLevelName { get { return StandInPlayer.CurrentScene; } }

		/// <summary>
		/// Destroys the objects not kept with DontDestroyOnLoad and builds the named scene.
		/// </summary>
		public static void LoadLevel(string name)
		{
			StandInPlayer.LoadScene(name);
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}
}
