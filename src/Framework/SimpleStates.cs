using System;
using System.Collections.Generic;

namespace MirevexEngine
{
	/// <summary>
	/// A state machine over an enum: on a change of state it raises _pOnStateChanged and calls the
	/// new state's begin action; OnUpdate calls the current state's update action.
	/// </summary>
	public class SimpleStates<T>
	{
		private readonly T _initialState;
		private readonly Dictionary<T, Action> _onBeginState = new Dictionary<T, Action>();
		private readonly Dictionary<T, Action<float>> _onUpdateState = new Dictionary<T, Action<float>>();
		private T _state;

		public event Action<T, T> _pOnStateChanged;

		public SimpleStates(T initialState)
		{
			_initialState = initialState;
			_state = initialState;
		}

		public Dictionary<T, Action> _pOnBeginState
		{
			get { return _onBeginState; }
		}

		public Dictionary<T, Action<float>> _pOnUpdateState
		{
			get { return _onUpdateState; }
		}

		/// <summary>
		/// Setting the current state again does nothing.
		/// </summary>
		public T _pState
		{
			get { return _state; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(_state, value))
				{
					return;
				}
				T oldState = _state;
				_state = value;
				if (_pOnStateChanged != null)
				{
					_pOnStateChanged(oldState, value);
				}
				Action onBegin;
				if (_onBeginState.TryGetValue(value, out onBegin) && onBegin != null)
				{
					onBegin();
				}
			}
		}

		/// <summary>
		/// Goes back to the initial state.
		/// </summary>
		public void ResetState()
		{
			_pState = _initialState;
		}

		public void OnUpdate(float dt)
		{
			Action<float> onUpdate;
			if (_onUpdateState.TryGetValue(_state, out onUpdate) && onUpdate != null)
			{
				onUpdate(dt);
			}
		}
	}
}
