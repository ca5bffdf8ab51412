using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's text by key, read from one strings document in the resources (a JSON object of key
/// to text). A missing key gives null. Two developer switches mark localised text on screen:
/// doubled, to try longer translations, and coloured, to tell it from text that is not localised.
/// </summary>
public class LocalisationFacade : MonoBehaviour, ILocalisationProvider
{
	private const string LOG_TAG = "[LocalisationFacade] ";
	private const string OVERRIDE_COLOUR = "[FF00FF]";
	private const string END_COLOUR = "[-]";

	public static bool DO_DOUBLE_TEXT = false;
	public static bool DO_OVERRIDE_TEXT_COLOUR = false;

	private static LocalisationFacade _instance;

	public string _stringsName = "Localisation";

	private Dictionary<string, string> _strings;

	public static LocalisationFacade Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		Facades<LocalisationFacade>.Register(this);
		DontDestroyOnLoad(gameObject);
		Load();
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			Facades<LocalisationFacade>.Register(null);
		}
	}

	private void Load()
	{
		_strings = new Dictionary<string, string>();
		JsonData strings = JsonLoader.data(_stringsName);
		if (strings == null || !strings.IsObject)
		{
			Debug.LogError(LOG_TAG + "No strings in '" + _stringsName + "'");
			return;
		}
		foreach (string key in strings.Keys)
		{
			JsonData text = strings[key];
			if (text != null && text.IsString)
			{
				_strings[key] = (string)text;
			}
		}
	}

	/// <summary>
	/// The text for the key, or null when there is none.
	/// </summary>
	public string GetString(string key)
	{
		string text;
		if (key == null || _strings == null || !_strings.TryGetValue(key, out text))
		{
			return null;
		}
		if (DO_DOUBLE_TEXT)
		{
			text = text + " " + text;
		}
		if (DO_OVERRIDE_TEXT_COLOUR)
		{
			text = OVERRIDE_COLOUR + text + END_COLOUR;
		}
		return text;
	}
}
