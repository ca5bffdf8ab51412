using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start's commands: frames N, wait S, focus false|true, quit.
/// </summary>
public static class Commands
{
	public static void Run(TextReader input)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			if (!Execute(line))
				return;
		}
	}

	/// <summary>
	/// Carries out one command; false when the command is quit.
	/// </summary>
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		switch (words[0])
		{
			case "frames":
				StandInPlayer.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "wait":
				StandInPlayer.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "focus":
				StandInPlayer.Broadcast("OnApplicationFocus", bool.Parse(words[1]));
				StandInPlayer.Broadcast("OnApplicationPause", !bool.Parse(words[1]));
				break;
			case "quit":
				return false;
			default:
				Console.Out.WriteLine("Unknown command: " + line);
				break;
		}
		return true;
	}
}
