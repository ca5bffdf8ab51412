using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for enums.
/// </summary>
public static class EnumUtils
{
	/// <summary>
	/// Maps the names of an enum's values, in any case, to the values; an unknown name gives the
	/// default value.
	/// </summary>
	public class FromStringMap<T> where T : struct
	{
		private readonly Dictionary<string, T> _map = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
		private readonly T _defaultValue;

		public FromStringMap(T defaultValue)
		{
			_defaultValue = defaultValue;
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				_map[value.ToString()] = value;
			}
		}

		public T Lookup(string name)
		{
			T value;
			return (name != null && _map.TryGetValue(name, out value)) ? value : _defaultValue;
		}
	}
}
