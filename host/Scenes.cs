using UnityEngine;

/// <summary>
/// The scene builders: what Unity's scene files held, created with StandInPlayer.Place.
/// </summary>
public static class Scenes
{
	public const string FRONT_END = "FrontEnd";

	public static void RegisterAll()
	{
		StandInPlayer.RegisterScene(FRONT_END, BuildFrontEnd);
	}

	static void BuildFrontEnd()
	{
	}
}
