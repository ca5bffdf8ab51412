using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as the host does, on a fresh save folder.
/// </summary>
public static class FrontEnd
{
	public static void Start()
	{
		StandInPlayer.Reset();
		Unibiller.StandInReset();
		string save = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", save);
		Scenes.RegisterAll();
		StandInPlayer.LoadScene(Scenes.FRONT_END);
		StandInPlayer.Step();
	}

	/// <summary>
	/// Starts the game again on a copy of the save folder, as a new run of the program would find it.
	/// </summary>
	public static void Restart()
	{
		string saved = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
		string save = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(save);
		foreach (string file in Directory.GetFiles(saved))
			File.Copy(file, Path.Combine(save, Path.GetFileName(file)));
		StandInPlayer.Reset();
		Unibiller.StandInReset();
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", save);
		Scenes.RegisterAll();
		StandInPlayer.LoadScene(Scenes.FRONT_END);
		StandInPlayer.Step();
	}

	public static string Location { get { return Facades<FlowFacade>.Instance._pCurrentLocation; } }

	public static bool IsShowing(string screenName)
	{
		foreach (ScreenBase screen in Facades<ScreenFacade>.Instance._pShowingScreens)
			if (screen.name == screenName)
				return true;
		return false;
	}
}
