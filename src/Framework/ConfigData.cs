using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;

/// <summary>
/// Reads a JSON config document into a tree of ITarget objects, and writes one back.
/// Reading calls, for the root and for each object or array inside it: BeginRead(path), then
/// GetTarget(path) for the target that takes that part (the same target, another one, or null to
/// skip it), SetArrayLength(path, n) before an array's elements, SetValue(path, value) for each
/// leaf, and EndRead(path). Paths are relative to the target that receives them: "" is its root,
/// "a.b[2].c" has the elements a, b, 2, c, the index elements carrying their index. A new target
/// is read from its own root, between BeginRead("") and EndRead("").
/// </summary>
public static class ConfigData
{
	private const string LOG_TAG = "[ConfigData] ";

	#region Interfaces

	public interface IPath
	{
		string _pFullPath { get; }
		IList<string> _pElements { get; }
		IList<int?> _pIndices { get; }

		/// <summary>
		/// The path with its first elements left out.
		/// </summary>
		IPath Subpath(int start);
	}

	public interface ITarget
	{
		void SetValue(IPath path, JsonData valueData);
		JsonData GetValue(IPath path);
		void SetArrayLength(IPath path, int length);
		int GetArrayLength(IPath path);
		void BeginRead(IPath path);
		void EndRead(IPath path);
		ITarget GetTarget(IPath path);
	}

	/// <summary>
	/// A target that only takes leaf values, through SetConfigValue.
	/// </summary>
	public abstract class TargetBase : ITarget
	{
		protected abstract void SetConfigValue(IPath path, JsonData valueData);

		void ITarget.SetValue(IPath path, JsonData valueData) { SetConfigValue(path, valueData); }
		JsonData ITarget.GetValue(IPath path) { return null; }
		void ITarget.SetArrayLength(IPath path, int length) { }
		int ITarget.GetArrayLength(IPath path) { return 0; }
		void ITarget.BeginRead(IPath path) { }
		void ITarget.EndRead(IPath path) { }
		ITarget ITarget.GetTarget(IPath path) { return this; }
	}

	private class Path : IPath
	{
		public static readonly Path ROOT = new Path(new List<string>(), new List<int?>());

		private readonly List<string> _elements;
		private readonly List<int?> _indices;
		private readonly string _fullPath;

		private Path(List<string> elements, List<int?> indices)
		{
			_elements = elements;
			_indices = indices;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < elements.Count; ++i)
			{
				if (indices[i].HasValue)
				{
					sb.Append('[').Append(elements[i]).Append(']');
				}
				else
				{
					sb.Append(i > 0 ? "." : "").Append(elements[i]);
				}
			}
			_fullPath = sb.ToString();
		}

		public string _pFullPath { get { return _fullPath; } }
		public IList<string> _pElements { get { return _elements; } }
		public IList<int?> _pIndices { get { return _indices; } }

		public IPath Subpath(int start)
		{
			start = Math.Min(Math.Max(start, 0), _elements.Count);
			return new Path(_elements.GetRange(start, _elements.Count - start), _indices.GetRange(start, _indices.Count - start));
		}

		public Path Child(string key, int? index)
		{
			List<string> elements = new List<string>(_elements);
			List<int?> indices = new List<int?>(_indices);
			elements.Add(key);
			indices.Add(index);
			return new Path(elements, indices);
		}

		public override string ToString()
		{
			return _fullPath;
		}
	}

	#endregion

	#region Read

	public static void ReadConfig(ITarget target, JsonData data)
	{
		if (target == null)
		{
			Debug.LogError(LOG_TAG + "Null target");
			return;
		}
		target.BeginRead(Path.ROOT);
		if (data != null)
		{
			ReadNode(target, Path.ROOT, data);
		}
		target.EndRead(Path.ROOT);
	}

	private static void ReadNode(ITarget target, Path path, JsonData data)
	{
		if (data.IsObject)
		{
			foreach (string key in new List<string>(data.Keys))
			{
				ReadChild(target, path.Child(key, null), data[key]);
			}
		}
		else if (data.IsArray)
		{
			target.SetArrayLength(path, data.Count);
			for (int i = 0; i < data.Count; ++i)
			{
				ReadChild(target, path.Child(i.ToString(), i), data[i]);
			}
		}
		else
		{
			target.SetValue(path, data);
		}
	}

	private static void ReadChild(ITarget target, Path path, JsonData data)
	{
		if (data == null || !(data.IsObject || data.IsArray))
		{
			target.SetValue(path, data);
			return;
		}
		target.BeginRead(path);
		ITarget child = target.GetTarget(path);
		if (child == target)
		{
			ReadNode(target, path, data);
		}
		else if (child != null)
		{
			ReadConfig(child, data);
		}
		target.EndRead(path);
	}

	#endregion

	#region Write

	/// <summary>
	/// Builds the target's config document in the shape of the config files' default document:
	/// its keys, with values from GetValue and array lengths from GetArrayLength.
	/// </summary>
	public static JsonData WriteConfig(ITarget target, ConfigFiles configFiles)
	{
		JsonData template = configFiles != null ? configFiles._pDefaultConfigData : null;
		if (target == null || template == null)
		{
			Debug.LogError(LOG_TAG + "Nothing to write: no target or no default config");
			return null;
		}
		return WriteNode(target, Path.ROOT, template);
	}

	private static JsonData WriteNode(ITarget target, Path path, JsonData template)
	{
		if (template == null || !(template.IsObject || template.IsArray))
		{
			return target.GetValue(path);
		}
		JsonData result = new JsonData();
		if (template.IsObject)
		{
			result.SetJsonType(JsonType.Object);
			foreach (string key in template.Keys)
			{
				result[key] = WriteChild(target, path.Child(key, null), template[key]);
			}
			return result;
		}
		result.SetJsonType(JsonType.Array);
		int length = target.GetArrayLength(path);
		for (int i = 0; i < length; ++i)
		{
			// Elements past the default document's take the shape of its last element.
			JsonData elementTemplate = template.Count > 0 ? template[Math.Min(i, template.Count - 1)] : null;
			result.Add(WriteChild(target, path.Child(i.ToString(), i), elementTemplate));
		}
		return result;
	}

	private static JsonData WriteChild(ITarget target, Path path, JsonData template)
	{
		if (template == null || !(template.IsObject || template.IsArray))
		{
			return target.GetValue(path);
		}
		ITarget child = target.GetTarget(path);
		if (child == null)
		{
			return null;
		}
		return child == target ? WriteNode(target, path, template) : WriteNode(child, Path.ROOT, template);
	}

	#endregion

	#region Value helpers

	public static void ReadInt(JsonData data, Action<int> onValue, Action<string> onError)
	{
		double number;
		if (TryGetNumber(data, out number) && number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue)
		{
			onValue((int)number);
		}
		else
		{
			ReportError(onError, "an int", data);
		}
	}

	public static void ReadFloat(JsonData data, Action<float> onValue, Action<string> onError = null)
	{
		double number;
		if (TryGetNumber(data, out number))
		{
			onValue((float)number);
		}
		else
		{
			ReportError(onError, "a number", data);
		}
	}

	/// <summary>
	/// A JSON null reads as a null string.
	/// </summary>
	public static void ReadString(JsonData data, Action<string> onValue, Action<string> onError)
	{
		if (data == null || data.IsString)
		{
			onValue(data != null ? (string)data : null);
		}
		else
		{
			ReportError(onError, "a string", data);
		}
	}

	public static void ReadBool(JsonData data, Action<bool> onValue, Action<string> onError)
	{
		if (data != null && data.IsBoolean)
		{
			onValue((bool)data);
		}
		else
		{
			ReportError(onError, "a bool", data);
		}
	}

	/// <summary>
	/// Takes the value's name, in any case, or its number.
	/// </summary>
	public static void ReadEnum<T>(JsonData data, Action<T> onValue) where T : struct
	{
		T value;
		double number;
		if (data != null && data.IsString && Enum.TryParse<T>((string)data, true, out value))
		{
			onValue(value);
		}
		else if (data != null && data.IsInt && TryGetNumber(data, out number))
		{
			onValue((T)Enum.ToObject(typeof(T), (int)number));
		}
		else
		{
			ReportError(null, "a " + typeof(T).Name, data);
		}
	}

	private static bool TryGetNumber(JsonData data, out double number)
	{
		number = 0.0;
		if (data == null)
		{
			return false;
		}
		if (data.IsInt)
		{
			number = (int)data;
		}
		else if (data.IsLong)
		{
			number = (long)data;
		}
		else if (data.IsDouble)
		{
			number = (double)data;
		}
		else
		{
			return false;
		}
		return true;
	}

	private static void ReportError(Action<string> onError, string expected, JsonData data)
	{
		string message = "Expected " + expected + ", got " + (data != null ? data.ToJson() : "null");
		if (onError != null)
		{
			onError(message);
		}
		else
		{
			Debug.LogWarning(LOG_TAG + message);
		}
	}

	#endregion
}
