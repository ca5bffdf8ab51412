// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keys and values kept in a JSON file in
// Application.persistentDataPath, written on each change so progress survives a restart.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FILE_NAME = "playerprefs.json";

		static Dictionary<string, JsonElement> _values;
		static string _loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				string path = FilePath;
				if (_values == null || _loadedFrom != path)
				{
					_loadedFrom = path;
					_values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
						: new Dictionary<string, JsonElement>();
				}
				return _values;
			}
		}

		/// <summary>
		/// Each change writes the whole file at once, as DeleteKey and DeleteAll also do, unlike
		/// Unity, which keeps changes in memory until Save or quit.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			int v;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0.0f)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		/// <summary>
		/// Every key with its value, for the stand-in's own use (logging the prefs).
		/// </summary>
		public static IEnumerable<KeyValuePair<string, JsonElement>> StandInAll()
		{
			return Values;
		}
	}
}
