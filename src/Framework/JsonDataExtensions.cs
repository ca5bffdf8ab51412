/*
 * Every lookup goes through TryGet(key), which yields null for a null or non-object document or an
 * absent key. The typed getters then check the value's JSON type. TryGetInt also takes long
 * values, and TryGetDouble also takes int and long values.
 */
using LitJson;

/// <summary>
/// Lookups in a JSON object that give null or a default for a missing key, a wrong type or a null
/// object.
/// </summary>
public static class JsonDataExtensions
{
	public static JsonData TryGet(this JsonData data, string key)
	{
		// The key is checked before the indexer, so an absent key gives null without indexing.
		if (data == null || !data.IsObject || key == null || !data.ContainsKey(key))
		{
			return null;
		}
		return data[key];
	}

	public static JsonData TryGet(this JsonData data, string key, JsonType type)
	{
		JsonData value = data.TryGet(key);
		return (value != null && value.GetJsonType() == type) ? value : null;
	}

	public static string TryGetString(this JsonData data, string key, string defaultValue)
	{
		JsonData value = data.TryGet(key, JsonType.String);
		return value != null ? (string)value : defaultValue;
	}

	public static int TryGetInt(this JsonData data, string key, int defaultValue)
	{
		JsonData value = data.TryGet(key);
		if (value == null)
		{
			return defaultValue;
		}
		if (value.IsInt)
		{
			return (int)value;
		}
		// A double gives the default, so 2.0 yields defaultValue, not 2.
		return value.IsLong ? (int)(long)value : defaultValue;
	}

	public static bool TryGetBool(this JsonData data, string key, bool defaultValue)
	{
		JsonData value = data.TryGet(key, JsonType.Boolean);
		return value != null ? (bool)value : defaultValue;
	}

	public static double TryGetDouble(this JsonData data, string key, double defaultValue)
	{
		JsonData value = data.TryGet(key);
		if (value == null)
		{
			return defaultValue;
		}
		// Whole numbers are widened, so a stored 3 gives 3.0.
		if (value.IsDouble)
		{
			return (double)value;
		}
		if (value.IsInt)
		{
			return (int)value;
		}
		return value.IsLong ? (long)value : defaultValue;
	}
}
