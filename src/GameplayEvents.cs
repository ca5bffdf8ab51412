using System;
using GameDefines;

/// <summary>
/// Event channels of play: each has the listeners (_pCallbacks, added with +=) and OnEvent, which
/// calls them. The channels are made when the class is first used, before any listener subscribes.
/// </summary>
public static class GameplayEvents
{
	public class Channel
	{
		public Action _pCallbacks { get; set; }

		public void OnEvent()
		{
			if (_pCallbacks != null)
			{
				_pCallbacks();
			}
		}
	}

	public class Channel<T>
	{
		public Action<T> _pCallbacks { get; set; }

		public void OnEvent(T arg)
		{
			if (_pCallbacks != null)
			{
				_pCallbacks(arg);
			}
		}
	}

	public class Channel<T1, T2>
	{
		public Action<T1, T2> _pCallbacks { get; set; }

		public void OnEvent(T1 arg1, T2 arg2)
		{
			if (_pCallbacks != null)
			{
				_pCallbacks(arg1, arg2);
			}
		}
	}

	public class Channel<T1, T2, T3>
	{
		public Action<T1, T2, T3> _pCallbacks { get; set; }

		public void OnEvent(T1 arg1, T2 arg2, T3 arg3)
		{
			if (_pCallbacks != null)
			{
				_pCallbacks(arg1, arg2, arg3);
			}
		}
	}

	/// <summary>
	/// Grass cut in a step, and the step's length.
	/// </summary>
	public static readonly Channel<float, float> _pGrassCollected = new Channel<float, float>();
	public static readonly Channel<EGameChangerType> _pGameChangerActivated = new Channel<EGameChangerType>();
	public static readonly Channel<int> _pPremiumCurrencyAwarded = new Channel<int>();
	public static readonly Channel<int> _pGameCurrencyAwarded = new Channel<int>();
	/// <summary>
	/// The boost, whether it was cooling down, and whether currency paid for it.
	/// </summary>
	public static readonly Channel<EBoostType, bool, bool> _pBoostTriggered = new Channel<EBoostType, bool, bool>();
	public static readonly Channel _pMissionOnNewProMedal = new Channel();
	public static readonly Channel _pMissionHighScoreSaved = new Channel();
	public static readonly Channel<MissionGoal> _pMissionGoalAcheived = new Channel<MissionGoal>();
	/// <summary>
	/// The new score and the high score it beat.
	/// </summary>
	public static readonly Channel<float, float> _pMissionHighScoreAchieved = new Channel<float, float>();
	public static readonly Channel<MissionSession> _pMissionSessionEnded = new Channel<MissionSession>();
	public static readonly Channel<MissionSession> _pMissionSessionExtended = new Channel<MissionSession>();
}
