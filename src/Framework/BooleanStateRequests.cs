using System;
using System.Collections.Generic;

/// <summary>
/// A bool that several parts of the game request by context: it holds the opposite of its default
/// while any context requests that, and its default once none does. The state is read and written
/// through the owner's get and set actions, and set only when it changes.
/// </summary>
public class BooleanStateRequests
{
	/// <summary>
	/// How requests are told apart: by their context object.
	/// </summary>
	public enum ERequestField
	{
		DEFAULT_ID_FIELDS
	}

	/// <summary>
	/// A named context object for requests made on behalf of no particular instance.
	/// </summary>
	public class Context
	{
		private readonly string _name;

		public Context(string name)
		{
			_name = name;
		}

		public override string ToString()
		{
			return _name;
		}
	}

	private readonly Action<bool> _set;
	private readonly Func<bool> _get;
	private readonly bool _defaultState;
	private readonly HashSet<object> _requests = new HashSet<object>();

	public BooleanStateRequests(Action<bool> set, Func<bool> get, bool defaultState)
		: this(set, get, defaultState, ERequestField.DEFAULT_ID_FIELDS)
	{
	}

	public BooleanStateRequests(Action<bool> set, Func<bool> get, bool defaultState, ERequestField idFields)
	{
		_set = set;
		_get = get;
		_defaultState = defaultState;
		Apply();
	}

	/// <summary>
	/// Adds the context's request for the non-default state, or withdraws it.
	/// </summary>
	public void RequestState(bool state, object context)
	{
		if (state != _defaultState)
		{
			_requests.Add(context);
		}
		else
		{
			_requests.Remove(context);
		}
		Apply();
	}

	private void Apply()
	{
		bool state = _requests.Count > 0 ? !_defaultState : _defaultState;
		if (_get() != state)
		{
			_set(state);
		}
	}
}
