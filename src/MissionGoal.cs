using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// One goal of a mission, read from the mission's config. The session prepares it, activates it once
/// the goal it depends on is achieved, updates it while it is active until it is achieved (a timed
/// goal also runs down its own clock), and checks it once more when the session finishes; the
/// subclass supplies the goal's rule, texts and progress through the hooks.
/// </summary>
public abstract class MissionGoal : ScriptableObject, ConfigData.ITarget
{
	private const string LOG_TAG = "[MissionGoal] ";

	[SerializeField] private int _uid = -1;
	[SerializeField] private int _score;
	[SerializeField] private int _xpWorth;
	[SerializeField] private bool _isRequiredForWin = true;
	[SerializeField] private bool _isShowResult = true;
	[SerializeField] private bool _isShowBrief = true;
	[SerializeField] private int _dependsOnUid = -1;
	[SerializeField] private float _timeLimit;
	[SerializeField] private string _guiIconName;
	[SerializeField] private Color _guiColour = Color.white;

	private MissionDefinition _missionDef;
	private MissionSession _session;
	private bool _isAchieved;
	private bool _isAchievable = true;
	private bool _isActive;
	private bool _isWantNavigation;
	private float _currentProgress;
	private float _goalTimer;
	private int _messageId = -1;

	#region Properties

	public abstract EMissionGoal _pType { get; }

	public MissionSession _pSession { get { return _session; } }
	public MissionDefinition _pMissionDef { get { return _missionDef; } }

	public int _pUid { get { return _uid; } }
	public int _pScore { get { return _score; } }
	public int _pXpWorth { get { return _xpWorth; } }
	public bool _pIsRequiredForWin { get { return _isRequiredForWin; } }
	public bool _pIsShowResult { get { return _isShowResult; } }
	public bool _pIsShowBrief { get { return _isShowBrief; } }
	public bool _pHasDependencies { get { return _dependsOnUid >= 0; } }
	public bool _pIsTimedGoal { get { return _timeLimit > 0.0f; } }
	public string _pGuiIconName { get { return _guiIconName; } }
	public Color _pGuiColour { get { return _guiColour; } }

	public bool _pIsAchieved { get { return _isAchieved; } }
	public bool _pIsAchievable { get { return _isAchievable; } }
	public bool _pIsActive { get { return _isActive; } }
	public float _pCurrentProgress { get { return _currentProgress; } }

	/// <summary>
	/// The goal it depends on is achieved (or it depends on none).
	/// </summary>
	public bool _pIsAttemptable
	{
		get
		{
			if (!_pHasDependencies)
			{
				return true;
			}
			MissionGoal dependency = _missionDef != null ? _missionDef.FindGoal(_dependsOnUid) : null;
			return dependency != null && dependency._pIsAchieved;
		}
	}

	public bool _pIsWantNavigation
	{
		get { return _isWantNavigation; }
		set { _isWantNavigation = value; }
	}

	/// <summary>
	/// Seconds left on a timed goal's own clock.
	/// </summary>
	public float _pGoalTimer { get { return _goalTimer; } }

	/// <summary>
	/// Seconds left to achieve the goal: its own clock for a timed goal, else the session's.
	/// </summary>
	public float _pTimeRemaining
	{
		get
		{
			if (_pIsTimedGoal)
			{
				return _goalTimer;
			}
			return _session != null ? _session._pTimeRemaining : 0.0f;
		}
	}

	#endregion

	#region Hooks

	protected abstract void OnCreateGoal();
	protected abstract void OnPrepareGoal();
	protected abstract void OnUpdateGoal(float dt);
	protected abstract void OnCleanUpGoal();
	protected abstract float OnCheckProgress();
	protected abstract bool OnCheckAchieved();
	protected abstract bool OnCheckAchievable();
	protected abstract bool OnCheckWarning();
	protected abstract void OnGetTitleText(out string text);
	protected abstract void OnGetBriefText(out string text);
	protected abstract void OnGetResultText(out string text);
	protected abstract void OnGetShareMesssage(out string text);
	protected abstract void OnGetMessageText(EMessageType type, out string text);
	protected abstract bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos);
	protected abstract void OnMessageShown();
	protected abstract void OnUpdateProgressionStats();

	protected virtual void OnPostConfig()
	{
	}

	/// <summary>
	/// The settings every goal has: uid, score, xpWorth, requiredForWin, showResult, showBrief,
	/// dependsOn (the uid of the goal that must be achieved first), timeLimit (its own clock, in
	/// seconds) and guiIcon.
	/// </summary>
	protected virtual bool SetConfigValue(ConfigData.IPath path, JsonData valueData)
	{
		Action<string> onError = delegate(string msg) { Debug.LogWarning(LOG_TAG + "Failed to read " + path._pFullPath + ": " + msg); };
		switch (path._pFullPath)
		{
			case "uid":
				ConfigData.ReadInt(valueData, delegate(int value) { _uid = value; }, onError);
				return true;
			case "score":
				ConfigData.ReadInt(valueData, delegate(int value) { _score = value; }, onError);
				return true;
			case "xpWorth":
				ConfigData.ReadInt(valueData, delegate(int value) { _xpWorth = value; }, onError);
				return true;
			case "requiredForWin":
				ConfigData.ReadBool(valueData, delegate(bool value) { _isRequiredForWin = value; }, onError);
				return true;
			case "showResult":
				ConfigData.ReadBool(valueData, delegate(bool value) { _isShowResult = value; }, onError);
				return true;
			case "showBrief":
				ConfigData.ReadBool(valueData, delegate(bool value) { _isShowBrief = value; }, onError);
				return true;
			case "dependsOn":
				ConfigData.ReadInt(valueData, delegate(int value) { _dependsOnUid = value; }, onError);
				return true;
			case "timeLimit":
				ConfigData.ReadFloat(valueData, delegate(float value) { _timeLimit = value; }, onError);
				return true;
			case "guiIcon":
				ConfigData.ReadString(valueData, delegate(string value) { _guiIconName = value; }, onError);
				return true;
		}
		return false;
	}

	protected virtual JsonData GetConfigValue(ConfigData.IPath path)
	{
		switch (path._pFullPath)
		{
			case "uid": return new JsonData(_uid);
			case "score": return new JsonData(_score);
			case "xpWorth": return new JsonData(_xpWorth);
			case "requiredForWin": return new JsonData(_isRequiredForWin);
			case "showResult": return new JsonData(_isShowResult);
			case "showBrief": return new JsonData(_isShowBrief);
			case "dependsOn": return new JsonData(_dependsOnUid);
			case "timeLimit": return new JsonData(_timeLimit);
			case "guiIcon": return new JsonData(_guiIconName);
		}
		return null;
	}

	#endregion

	#region ConfigData.ITarget

	void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData)
	{
		if (!SetConfigValue(path, valueData))
		{
			Debug.LogWarning(LOG_TAG + _pType + " goal: unexpected config data: " + path._pFullPath);
		}
	}

	JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		return GetConfigValue(path);
	}

	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
	{
	}

	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		return 0;
	}

	void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
	{
	}

	void ConfigData.ITarget.EndRead(ConfigData.IPath path)
	{
	}

	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		return this;
	}

	#endregion

	#region Life cycle

	public static T CreateInstance<T>(MissionDefinition missionDef) where T : MissionGoal
	{
		T goal = ScriptableObject.CreateInstance<T>();
		goal._missionDef = missionDef;
		goal.OnCreateGoal();
		return goal;
	}

	public void PostConfig()
	{
		OnPostConfig();
	}

	/// <summary>
	/// Called by the session that plays the goal, before the mission prepares its goals.
	/// </summary>
	public void SetSession(MissionSession session)
	{
		_session = session;
	}

	/// <summary>
	/// Starts the goal afresh for a new session; it becomes active in CheckActivateGoal.
	/// </summary>
	public void InitializeGoal()
	{
		_isAchieved = false;
		_isAchievable = true;
		_isActive = false;
		_isWantNavigation = false;
		_currentProgress = 0.0f;
		_goalTimer = _timeLimit;
		_messageId = Screen_HUD.InitMessageData(string.Empty, OnMessageShown);
		OnPrepareGoal();
	}

	/// <summary>
	/// Activates the goal once it can be attempted; with isAnnounce the HUD shows its title.
	/// </summary>
	public void CheckActivateGoal(bool isAnnounce)
	{
		if (_isActive || _isAchieved || !_pIsAttemptable)
		{
			return;
		}
		_isActive = true;
		if (isAnnounce)
		{
			string title;
			OnGetTitleText(out title);
			Screen_HUD.ShowMessageData(_messageId, title, Screen_HUD.EMessageType.SUPPORT);
		}
	}

	/// <summary>
	/// Runs an active goal for a step: its own update and clock, then its progress, whether it can
	/// still be achieved, whether it is achieved, and whether the player should be warned. Returns
	/// true on the step the goal is achieved.
	/// </summary>
	public bool UpdateGoal(float dt)
	{
		if (!_isActive || _isAchieved)
		{
			return false;
		}

		OnUpdateGoal(dt);
		if (_pIsTimedGoal)
		{
			_goalTimer = Mathf.Max(0.0f, _goalTimer - dt);
		}

		_currentProgress = OnCheckProgress();
		if (OnCheckAchieved())
		{
			SetAchieved();
			return true;
		}

		_isAchievable = OnCheckAchievable() && (!_pIsTimedGoal || _goalTimer > 0.0f);
		if (_isAchievable && OnCheckWarning())
		{
			string text;
			OnGetMessageText(EMessageType.WARNING, out text);
			Screen_HUD.ShowMessageData(_messageId, text, _isRequiredForWin ? Screen_HUD.EMessageType.WARNING1 : Screen_HUD.EMessageType.WARNING2);
		}
		return false;
	}

	/// <summary>
	/// The last check, when the session finishes: goals judged only at the end (time, health) are
	/// achieved here, and the goal's figures go to the player's progression.
	/// </summary>
	public void FinalizeGoal()
	{
		if (_isActive && !_isAchieved && (!_pIsTimedGoal || _goalTimer > 0.0f) && OnCheckAchieved())
		{
			SetAchieved();
		}
		if (_isActive || _isAchieved)
		{
			_currentProgress = OnCheckProgress();
		}
		OnUpdateProgressionStats();
	}

	public void CleanUpGoal()
	{
		OnCleanUpGoal();
		Screen_HUD.CancelMessage(_messageId);
		_isActive = false;
	}

	private void SetAchieved()
	{
		_isAchieved = true;
		_isAchievable = true;
		_isWantNavigation = false;

		string text;
		OnGetResultText(out text);
		Screen_HUD.ShowMessageData(_messageId, text, Screen_HUD.EMessageType.RESULT);

		GameplayEvents._pMissionGoalAcheived.OnEvent(this);
	}

	#endregion

	#region Texts and navigation

	public string GetBriefText()
	{
		string text;
		OnGetBriefText(out text);
		return text;
	}

	public string GetResultText()
	{
		string text;
		OnGetResultText(out text);
		return text;
	}

	/// <summary>
	/// False when the goal has nothing to share.
	/// </summary>
	public bool GetShareMessage(out string message)
	{
		OnGetShareMesssage(out message);
		return !string.IsNullOrEmpty(message);
	}

	public bool GetNavigationPos(out Vector3 navPos)
	{
		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower == null)
		{
			navPos = Vector3.zero;
			return false;
		}
		return OnGetNavigationPos(mower._pMowerPosition, mower._pMowerVelocity, out navPos);
	}

	/// <summary>
	/// Fills in the tags every share message may carry: [PLAYERNAME], [MISSIONNAME] and [APPNAME].
	/// </summary>
	public static void ShareMessageReplaceStandardTags(ref string text, MissionDefinition missionDef)
	{
		if (text == null)
		{
			return;
		}
		string playerName = playerProgressionFacade.Instance != null ? playerProgressionFacade.Instance._pPlayerName : null;
		string appName = LocalisationFacade.Instance.GetString("App.Name");
		text = text.Replace("[PLAYERNAME]", playerName ?? string.Empty);
		text = text.Replace("[MISSIONNAME]", missionDef != null ? missionDef._pMissionName : string.Empty);
		text = text.Replace("[APPNAME]", appName ?? string.Empty);
	}

	#endregion

	#region Scene look-ups

	/// <summary>
	/// The T on the first object of the scene's object group with that id.
	/// </summary>
	protected T FindObject<T>(string id) where T : Component
	{
		List<T> found = new List<T>();
		FindObjects<T>(found, id, null);
		return found.Count > 0 ? found[0] : null;
	}

	protected void FindObjects<T>(List<T> found, string id, Predicate<T> filter) where T : Component
	{
		if (MissionManager._pInstance == null)
		{
			Debug.LogWarning(LOG_TAG + "No MissionManager, so can't find object group '" + id + "'");
			return;
		}
		MissionManager._pInstance.GetObjectGroupComponents<T>(found, id, filter);
	}

	protected T FindClosestObject<T>(List<T> objects, Vector3 pos, Predicate<T> filter) where T : Component
	{
		T closest = null;
		float closestDistance = float.MaxValue;
		if (objects == null)
		{
			return null;
		}
		foreach (T obj in objects)
		{
			if (obj == null || (filter != null && !filter(obj)))
			{
				continue;
			}
			float distance = (obj.transform.position - pos).sqrMagnitude;
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = obj;
			}
		}
		return closest;
	}

	#endregion
}
