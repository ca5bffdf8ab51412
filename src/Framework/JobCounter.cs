using System;

namespace MirevexEngine
{
	/// <summary>
	/// Counts jobs begun and ended, and calls its action when the count comes back to zero.
	/// </summary>
	public class JobCounter
	{
		private const string LOG_TAG = "[JobCounter] ";

		private readonly Action _onAllDone;
		private int _count;

		public JobCounter(Action onAllDone)
		{
			_onAllDone = onAllDone;
		}

		public void BeginJob()
		{
			_count++;
		}

		public void EndJob()
		{
			if (_count <= 0)
			{
				UnityEngine.Debug.LogError(LOG_TAG + "More jobs ended than begun");
				return;
			}
			if (--_count == 0 && _onAllDone != null)
			{
				_onAllDone();
			}
		}
	}
}
