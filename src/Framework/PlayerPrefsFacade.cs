using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's saved settings and progress, over the engine's PlayerPrefs. A missing string reads
/// as "".
/// </summary>
public static class PlayerPrefsFacade
{
	private const string LOG_TAG = "[PlayerPrefsFacade] ";

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key, "");
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}

	/// <summary>
	/// Logs every key with its value.
	/// </summary>
	public static void DebugLogPlayerPrefs()
	{
		foreach (KeyValuePair<string, JsonElement> pair in PlayerPrefs.StandInAll())
		{
			Debug.Log(LOG_TAG + pair.Key + " = " + pair.Value.ToString());
		}
	}
}
