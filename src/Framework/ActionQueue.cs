using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A queue of actions run in order a batch at a time, each batch stopping once it has used its
/// time, so long work is spread over frames. Counts what it has done for logging.
/// </summary>
public class ActionQueue
{
	private const string LOG_TAG = "[ActionQueue] ";

	private struct QueuedAction
	{
		public Action _action;
		public string _description;
	}

	private readonly string _name;
	private readonly Queue<QueuedAction> _actions = new Queue<QueuedAction>();
	private int _doneCount;
	private int _totalCount;
	private int _batchCount;

	public ActionQueue(string name)
	{
		_name = name;
	}

	public bool _pIsEmpty { get { return _actions.Count == 0; } }
	public int _pDoneCount { get { return _doneCount; } }
	public int _pTotalCount { get { return _totalCount; } }
	public int _pBatchCount { get { return _batchCount; } }

	public void AddAction(Action action)
	{
		AddAction(action, null);
	}

	public void AddAction(Action action, string description)
	{
		if (action == null)
		{
			Debug.LogWarning(LOG_TAG + _name + ": null action '" + description + "' not queued");
			return;
		}
		_actions.Enqueue(new QueuedAction { _action = action, _description = description });
		_totalCount++;
	}

	/// <summary>
	/// Runs queued actions, at least one, until maxSeconds have passed by getTime or the queue is
	/// empty. Actions queued meanwhile run in the same batch if there is time.
	/// </summary>
	public void DoActions(float maxSeconds, Func<float> getTime)
	{
		if (_actions.Count == 0)
		{
			return;
		}
		_batchCount++;
		float start = getTime();
		do
		{
			QueuedAction next = _actions.Dequeue();
			_doneCount++;
			next._action();
		}
		while (_actions.Count > 0 && getTime() - start < maxSeconds);
	}
}
