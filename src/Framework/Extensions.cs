using System;
using System.Text;
using LitJson;
using UnityEngine;

/// <summary>
/// JSON helpers: writing a document a value at a time (BeginJson ... EndJson), and loading text.
/// </summary>
public static class Extensions
{
	private const string LOG_TAG = "[Extensions] ";

	private static StringBuilder _builder;
	private static JsonWriter _writer;
	private static bool _isObject;

	/// <summary>
	/// Starts a document, an object when isObject is set, and gives its writer; EndJson finishes it.
	/// </summary>
	public static JsonWriter BeginJson(bool isObject, bool isValidating)
	{
		_builder = new StringBuilder();
		_writer = new JsonWriter(_builder);
		_writer.Validate = isValidating;
		_isObject = isObject;
		if (isObject)
		{
			_writer.WriteObjectStart();
		}
		return _writer;
	}

	/// <summary>
	/// Finishes the document begun by BeginJson and gives its text.
	/// </summary>
	public static string EndJson()
	{
		if (_writer == null)
		{
			Debug.LogError(LOG_TAG + "EndJson without BeginJson");
			return null;
		}
		if (_isObject)
		{
			_writer.WriteObjectEnd();
		}
		string json = _builder.ToString();
		_writer = null;
		_builder = null;
		return json;
	}

	public static void WriteValue(JsonWriter writer, string key, string value)
	{
		writer.WritePropertyName(key);
		writer.Write(value);
	}

	public static void WriteValue(JsonWriter writer, string key, int value)
	{
		writer.WritePropertyName(key);
		writer.Write(value);
	}

	public static void WriteValue(JsonWriter writer, string key, float value)
	{
		writer.WritePropertyName(key);
		writer.Write(value);
	}

	public static void WriteValue(JsonWriter writer, string key, bool value)
	{
		writer.WritePropertyName(key);
		writer.Write(value);
	}

	/// <summary>
	/// Writes a document into the writer, under the key when one is given.
	/// </summary>
	public static void WriteJsonData(JsonWriter writer, JsonData data, string key)
	{
		if (key != null)
		{
			writer.WritePropertyName(key);
		}
		if (data == null)
		{
			writer.Write(null);
			return;
		}
		data.ToJson(writer);
	}

	/// <summary>
	/// The parsed text, or null when it is empty or not valid JSON.
	/// </summary>
	public static JsonData LoadJson(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		try
		{
			return JsonMapper.ToObject(text);
		}
		catch (Exception e)
		{
			Debug.LogWarning(LOG_TAG + "Invalid JSON: " + e.Message);
			return null;
		}
	}
}
