// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): the base of scripts. Its messages (Awake,
// Start, Update, ...) are found by name and called by StandInPlayer; coroutines and Invoke run on the
// stand-in's clock.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;
		internal bool _onEnableCalled;
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal readonly List<StandInPlayer.PendingInvoke> _invokes = new List<StandInPlayer.PendingInvoke>();

		public void Invoke(string methodName, float time)
		{
			_invokes.Add(new StandInPlayer.PendingInvoke(methodName, Time.time + time, -1.0f));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			_invokes.Add(new StandInPlayer.PendingInvoke(methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke()
		{
			_invokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			_invokes.RemoveAll(i => i._method == methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return _invokes.Exists(i => i._method == methodName);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(routine);
			_coroutines.Add(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)StandInPlayer.CallMessage(this, methodName, new object[0]));
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine._done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in _coroutines)
				c._done = true;
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A running routine: a stack of enumerators, resumed once a frame unless it waits for time or
	/// for another coroutine.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		float _waitUntil;
		Coroutine _waitFor;
		internal bool _done;

		internal Coroutine(IEnumerator routine)
		{
			if (routine != null)
				_stack.Push(routine);
			else
				_done = true;
		}

		internal void Advance()
		{
			if (_done || Time.time < _waitUntil || (_waitFor != null && !_waitFor._done))
				return;
			_waitFor = null;
			while (_stack.Count > 0)
			{
				IEnumerator top = _stack.Peek();
				if (!top.MoveNext())
				{
					_stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					_stack.Push((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds)
					_waitUntil = Time.time + ((WaitForSeconds)y)._seconds;
				else if (y is Coroutine)
					_waitFor = (Coroutine)y;
				// Any other yielded value resumes at the next Advance, a frame later; this
				// includes null and WaitForEndOfFrame. Unity resumes WaitForEndOfFrame at the end
				// of the same frame.
				return;
			}
			_done = true;
		}
	}
}
