/*
 * Counts how many times one boost type is triggered while the goal is active and the session is
 * playing, and meets the goal once that count reaches the configured target. It subscribes to the
 * boost-triggered gameplay event in OnPrepareGoal and unsubscribes in OnCleanUpGoal. All counting
 * happens in that callback, so the goal does nothing per frame. The "boostType" and "target"
 * config keys set the type and target, and the same values fill the [BOOST] and [COUNT] tags in
 * the localised texts.
 */
using System;
using UnityEngine;
using GameDefines;

/// <summary>
/// Goal is met when the boost of _boostType has been triggered _useTarget times while the goal is
/// active.
/// </summary>
public class MissionGoal_Boost : MissionGoal
{
	[SerializeField]
	private EBoostType _boostType = EBoostType.POWER_PLAY;
	[SerializeField]
	private int _useTarget = 1;

	/// <summary>
	/// Triggers counted since the last OnPrepareGoal.
	/// </summary>
	private int _useCount;

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Boost; }
	}

	public EBoostType _pBoostType
	{
		get { return _boostType; }
	}

	public string getBoostType()
	{
		return _boostType.ToString();
	}

	public EBoostType getBoostTypeNumber()
	{
		return _boostType;
	}

	protected override void OnCreateGoal()
	{
	}

	protected override void OnPrepareGoal()
	{
		_useCount = 0;
		// Removing the handler before adding it means a prepare that runs again without a clean-up
		// still leaves one subscription, so each trigger is not counted twice.
		GameplayEvents._pBoostTriggered._pCallbacks -= OnBoostTriggered;
		GameplayEvents._pBoostTriggered._pCallbacks += OnBoostTriggered;
	}

	protected override void OnUpdateGoal(float dt)
	{
	}

	protected override void OnCleanUpGoal()
	{
		GameplayEvents._pBoostTriggered._pCallbacks -= OnBoostTriggered;
	}

	protected override float OnCheckProgress()
	{
		// A target of 0 or less reads as full progress. Progress is not clamped: 2 uses of 3 give
		// 0.67, and 5 of 3 give 1.67.
		return _useTarget > 0 ? (float)_useCount / _useTarget : 1.0f;
	}

	protected override bool OnCheckAchieved()
	{
		// With a target of 0 this holds straight after prepare, since 0 >= 0.
		return _useCount >= _useTarget;
	}

	protected override bool OnCheckAchievable()
	{
		return true;
	}

	protected override bool OnCheckWarning()
	{
		return false;
	}

	protected override void OnGetTitleText(out string text)
	{
		text = ReplaceTags(LocalisationFacade.Instance.GetString("Goals.DefaultBoostTitle"));
	}

	protected override void OnGetBriefText(out string text)
	{
		text = ReplaceTags(LocalisationFacade.Instance.GetString("Goals.DefaultBoostBrief"));
	}

	protected override void OnGetResultText(out string text)
	{
		text = ReplaceTags(LocalisationFacade.Instance.GetString(_pIsAchieved ? "Goals.DefaultBoostAchieved" : "Goals.DefaultBoostFailed"));
	}

	protected override void OnGetShareMesssage(out string text)
	{
		text = null;
	}

	protected override void OnGetMessageText(EMessageType type, out string text)
	{
		text = string.Empty;
	}

	protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos)
	{
		navPos = Vector3.zero;
		return false;
	}

	protected override void OnMessageShown()
	{
	}

	protected override void OnUpdateProgressionStats()
	{
		playerProgressionFacade pProg = playerProgressionFacade.Instance;
		if (pProg == null)
		{
			return;
		}
		// Reports whether the goal was achieved, not how many uses were counted.
		pProg.setBoost(_pIsAchieved, _pUid, _pIsTimedGoal, _pGoalTimer);
	}

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		switch (path._pFullPath)
		{
			case "boostType":
				// No failure callback is passed here, and true is returned whether or not the read
				// succeeded.
				ConfigData.ReadEnum<EBoostType>(valueData, delegate(EBoostType value) { _boostType = value; });
				return true;
			case "target":
				ConfigData.ReadInt(valueData, delegate(int value) { _useTarget = value; }, delegate(string msg) { Debug.LogWarning("Failed to read boost use target: " + msg); });
				return true;
		}
		return base.SetConfigValue(path, valueData);
	}

	protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path)
	{
		switch (path._pFullPath)
		{
			case "boostType": return new LitJson.JsonData(_boostType.ToString());
			case "target": return new LitJson.JsonData(_useTarget);
		}
		return base.GetConfigValue(path);
	}

	/// <summary>
	/// Uses count only while the goal is active and the mission plays.
	/// </summary>
	private void OnBoostTriggered(EBoostType boostType, bool wasCoolingDown, bool isUseCurrency)
	{
		// The cooldown and currency flags are ignored, so every trigger of the matching type
		// counts. _pIsPlaying is false while the session is paused, in its intro or finished, so
		// triggers then are dropped.
		if (boostType == _boostType && _pIsActive && _pSession != null && _pSession._pIsPlaying)
		{
			_useCount++;
		}
	}

	private string ReplaceTags(string text)
	{
		// The default type looks up "Goals.BoostName.POWER_PLAY". If the lookup gives null, the
		// enum name itself is shown.
		string boostName = LocalisationFacade.Instance.GetString("Goals.BoostName." + _boostType) ?? _boostType.ToString();
		return text.Replace("[BOOST]", boostName).Replace("[COUNT]", _useTarget.ToString());
	}
}
