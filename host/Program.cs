using System;
using UnityEngine;

/// <summary>
/// The start: does Unity's part and no more. Registers the scene builders, loads the first scene, then
/// reads commands, one a line, from standard input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.RegisterAll();
		StandInPlayer.LoadScene(Scenes.FRONT_END);
		Commands.Run(Console.In);
		return 0;
	}
}
