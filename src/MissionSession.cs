using System;
using UnityEngine;

/// <summary>
/// One play of a mission: it starts the mission's goals, the mower and the HUD, runs the clock and
/// the goals while playing, counts the grass cut, and finishes when time runs out, the mower is
/// wrecked, a required goal can no longer be achieved, or the goals are done. The flow sets its state
/// (INTRO, PLAYING, PAUSED); the game changers already taken apply as play starts, and playing again
/// after finishing extends it.
/// </summary>
public class MissionSession
{
	private const string LOG_TAG = "[MissionSession] ";
	private const float DEFAULT_MOWER_HEALTH = 100.0f;

	public const string STATE_INTRO = "INTRO";
	public const string STATE_PLAYING = "PLAYING";
	public const string STATE_PAUSED = "PAUSED";

	private MissionDefinition _missionDef;
	private string _state = STATE_INTRO;
	private bool _isFinished;
	private bool _hasWon;
	private bool _hasStarted;
	private float _timeLimit;
	private float _timeRemaining;
	private float _grassCollected;
	private float _totalCollectableGrass;

	public MissionSession(MissionDefinition missionDef)
	{
		_missionDef = missionDef;
		_timeLimit = missionDef._pTimeLimit;
		_timeRemaining = _timeLimit;
		_totalCollectableGrass = GrassManager.Instance != null ? GrassManager.Instance._pTotalGrass : 0.0f;

		Screen_HUD.ResetDynamicData();
		Screen_HUD.ResetMessageData();
		Screen_HUD._pMaxTime = _timeLimit;
		Screen_HUD._pTimer = _timeLimit;
		Screen_HUD._pGrass = 0.0f;

		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null)
		{
			mower.ResetMower(missionDef._pStartMarker, missionDef._pIsHealthEnabled ? missionDef._pStartHealth : DEFAULT_MOWER_HEALTH);
			Screen_HUD._pMaxHealth = mower._pMowerHealth;
			Screen_HUD._pHealth = mower._pMowerHealth;
		}

		missionDef.ForEachGoal(delegate(MissionGoal goal) { goal.SetSession(this); });
		missionDef.OnPrepareMission();
		ApplyState();
	}

	#region Properties

	public MissionDefinition _pMissionDef { get { return _missionDef; } }
	public bool _pIsPlaying { get { return _state == STATE_PLAYING && !_isFinished; } }
	public bool _pIsFinished { get { return _isFinished; } }
	public bool _pHasWon { get { return _hasWon; } }

	public float _pTimeLimit
	{
		get { return _timeLimit; }
		set
		{
			_timeLimit = value;
			Screen_HUD._pMaxTime = _timeLimit;
		}
	}

	public float _pTimeRemaining
	{
		get { return _timeRemaining; }
		set
		{
			_timeRemaining = value;
			Screen_HUD._pTimer = Mathf.Max(0.0f, _timeRemaining);
		}
	}

	public float _pGrassCollected { get { return _grassCollected; } }
	public float _pTotalCollectableGrass { get { return _totalCollectableGrass; } }

	/// <summary>
	/// Percent (0 to 100) of the collectable grass that has been cut.
	/// </summary>
	public float _pGrassCollectedPercent
	{
		get { return _totalCollectableGrass > 0.0f ? 100.0f * _grassCollected / _totalCollectableGrass : 0.0f; }
	}

	#endregion

	#region States

	/// <summary>
	/// INTRO: the mission waits to start; PLAYING: the clock, the goals and the mower run; PAUSED:
	/// the game's time stands still. Playing again after the session finished extends it.
	/// </summary>
	public void SetState(string state)
	{
		if (state != STATE_INTRO && state != STATE_PLAYING && state != STATE_PAUSED)
		{
			Debug.LogWarning(LOG_TAG + "Unexpected state: " + state);
			return;
		}
		if (state == STATE_PLAYING && _isFinished)
		{
			Extend();
		}
		bool isPauseChange = _state == STATE_PAUSED || state == STATE_PAUSED;
		_state = state;
		ApplyState(isPauseChange);
		if (state == STATE_PLAYING && !_hasStarted)
		{
			_hasStarted = true;
			ApplyActiveGameChangers();
		}
	}

	/// <summary>
	/// Game changers taken before the mission (on the brief) take effect as play starts.
	/// </summary>
	private void ApplyActiveGameChangers()
	{
		if (GameChangers._pGameChangerGrass)
		{
			GameplayEvents._pGameChangerActivated.OnEvent(GameDefines.EGameChangerType.GRASS);
		}
		if (GameChangers._pGameChangerTime)
		{
			GameplayEvents._pGameChangerActivated.OnEvent(GameDefines.EGameChangerType.TIME);
		}
		if (GameChangers._pGameChangerScore)
		{
			GameplayEvents._pGameChangerActivated.OnEvent(GameDefines.EGameChangerType.SCORE);
		}
	}

	/// <summary>
	/// The mower drives itself, as its mission says, from the start of play to its end; a pause and
	/// its resume leave that as it is.
	/// </summary>
	private void ApplyState(bool isPauseChange = false)
	{
		bool isPlaying = _pIsPlaying;
		Time.timeScale = (_state == STATE_PAUSED) ? 0.0f : 1.0f;

		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null && !isPauseChange)
		{
			mower._pIsMowerAutoDriveEnabled = isPlaying && _missionDef._pIsAutoDrive;
		}

		if (Screen_HUD.Instance != null)
		{
			if (isPlaying)
			{
				Screen_HUD.Instance.EnableAllButtons(MissionManager._pStaticContext);
			}
			else
			{
				Screen_HUD.Instance.DisableAllButtons(MissionManager._pStaticContext, true);
			}
		}

		if (MissionManager._pInstance != null)
		{
			if (isPlaying && _missionDef._pIsHealthEnabled)
			{
				MissionManager._pInstance.EnableDamage();
			}
			else
			{
				MissionManager._pInstance.DisableDamage();
			}
		}
	}

	private void Extend()
	{
		Debug.Log(LOG_TAG + "Extended with " + _timeRemaining + " s left");
		_isFinished = false;
		_hasWon = false;
		GameplayEvents._pMissionSessionExtended.OnEvent(this);
	}

	#endregion

	#region Play

	public void Update(float dt)
	{
		if (!_pIsPlaying)
		{
			return;
		}

		if (_missionDef._pIsTimerEnabled)
		{
			_pTimeRemaining = _timeRemaining - dt;
		}

		bool isAnyAchieved = false;
		ForEachGoal(delegate(MissionGoal goal) { isAnyAchieved |= goal.UpdateGoal(dt); }, true);
		if (isAnyAchieved)
		{
			ForEachGoal(delegate(MissionGoal goal) { goal.CheckActivateGoal(true); }, false);
		}

		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null)
		{
			Screen_HUD._pHealth = mower._pMowerHealth;
		}

		string reason = GetFinishReason(mower);
		if (reason != null)
		{
			Debug.Log(LOG_TAG + "Finished: " + reason);
			Finish();
		}
	}

	/// <summary>
	/// Why the session should finish now, or null while it plays on.
	/// </summary>
	private string GetFinishReason(MowerFacade mower)
	{
		if (_missionDef._pIsTimerEnabled && _timeRemaining <= 0.0f)
		{
			return "out of time";
		}
		if (_missionDef._pIsHealthEnabled && mower != null && mower._pMowerHealth <= 0.0f)
		{
			return "mower wrecked";
		}

		bool isRequiredLost = false;
		bool isAllRequiredAchieved = true;
		bool isAllAchieved = true;
		ForEachGoal(delegate(MissionGoal goal)
		{
			isAllAchieved &= goal._pIsAchieved;
			if (goal._pIsRequiredForWin)
			{
				isAllRequiredAchieved &= goal._pIsAchieved;
				isRequiredLost |= !goal._pIsAchieved && !goal._pIsAchievable;
			}
		}, false);

		if (isRequiredLost)
		{
			return "a required goal can no longer be achieved";
		}
		if (isAllAchieved || (isAllRequiredAchieved && _missionDef._pIsEndAsap))
		{
			return "goals achieved";
		}
		return null;
	}

	private void Finish()
	{
		_isFinished = true;
		ApplyState();
		EvaluateResult();
		GameplayEvents._pMissionSessionEnded.OnEvent(this);
	}

	/// <summary>
	/// Checks every goal a last time and decides the win: every required goal achieved.
	/// </summary>
	private void EvaluateResult()
	{
		ForEachGoal(delegate(MissionGoal goal) { goal.FinalizeGoal(); }, false);

		bool hasWon = true;
		ForEachGoal(delegate(MissionGoal goal)
		{
			if (goal._pIsRequiredForWin && !goal._pIsAchieved)
			{
				hasWon = false;
			}
		}, false);
		_hasWon = hasWon;
	}

	/// <summary>
	/// Judges a finished session again, after a game changer has changed its figures.
	/// </summary>
	public void RefinalizeSession()
	{
		if (!_isFinished)
		{
			return;
		}
		EvaluateResult();
		GameplayEvents._pMissionSessionEnded.OnEvent(this);
		InitGameResultScreen();
	}

	public void OnGrassCollected(float grass)
	{
		_grassCollected += grass;
		Screen_HUD._pGrass = _grassCollected;
	}

	public void ForEachGoal(Action<MissionGoal> action, bool isActiveOnly)
	{
		_missionDef.ForEachGoal(delegate(MissionGoal goal)
		{
			if (!isActiveOnly || goal._pIsActive)
			{
				action(goal);
			}
		});
	}

	public void CleanUp()
	{
		_state = STATE_INTRO;
		ApplyState();
		_missionDef.OnCleanUpMission();
	}

	#endregion

	#region Screens

	/// <summary>
	/// The in-game brief shows the mission's name and brief.
	/// </summary>
	public void InitGameBriefScreen()
	{
		GameDefines.GlobalDefines._pBriefGameName = _missionDef._pMissionName;
		GameDefines.GlobalDefines._pBriefGoalDest = _missionDef._pMissionBrief;
	}

	/// <summary>
	/// The results screen gets a report of each goal and the line that sums up the result.
	/// </summary>
	public void InitGameResultScreen()
	{
		Screen_GameOver.Reset();
		_missionDef.ReportGoalsOnMissionEnd();
		Screen_GameOver.Subtitle = _missionDef.GetMissionResultMessage(this);
	}

	/// <summary>
	/// A counter shown on the HUD's goal panel; returns its id for SetDynamicCounter.
	/// </summary>
	public int RegisterDynamicCounter(string name, string icon, Color colour, float min, float max, bool isPercent)
	{
		return Screen_HUD.InitDynamicData(name, icon, colour, min, max, isPercent);
	}

	public void SetDynamicCounter(int id, float value)
	{
		Screen_HUD.SetDynamicValue(id, value, false);
	}

	#endregion
}
