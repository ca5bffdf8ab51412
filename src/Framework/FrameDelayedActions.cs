using System;
using System.Collections.Generic;

namespace MirevexEngine
{
	/// <summary>
	/// Runs actions a given number of frames later, counted by calls to OnFrame.
	/// </summary>
	public class FrameDelayedActions
	{
		private class DelayedAction
		{
			public Action _action;
			public int _framesLeft;
		}

		private readonly List<DelayedAction> _actions = new List<DelayedAction>();

		public void AddAction(Action action, int frames)
		{
			if (action != null)
			{
				_actions.Add(new DelayedAction { _action = action, _framesLeft = frames });
			}
		}

		/// <summary>
		/// Counts one frame and runs the actions whose delay has run out, in the order they were
		/// added. An action added while they run waits for a later frame.
		/// </summary>
		public void OnFrame()
		{
			DelayedAction[] pending = _actions.ToArray();
			foreach (DelayedAction delayed in pending)
			{
				if (--delayed._framesLeft > 0)
				{
					continue;
				}
				_actions.Remove(delayed);
				delayed._action();
			}
		}
	}
}
