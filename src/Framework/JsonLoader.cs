using LitJson;
using UnityEngine;

/// <summary>
/// Loads JSON documents from the game's resources by name.
/// </summary>
public static class JsonLoader
{
	private const string LOG_TAG = "[JsonLoader] ";

	/// <summary>
	/// The parsed document, or null when there is no such resource or it is not valid JSON.
	/// </summary>
	public static JsonData data(string name)
	{
		TextAsset asset = string.IsNullOrEmpty(name) ? null : Resources.Load<TextAsset>(name);
		if (asset == null)
		{
			Debug.LogWarning(LOG_TAG + "No resource named '" + name + "'");
			return null;
		}
		return Extensions.LoadJson(asset.text);
	}
}
