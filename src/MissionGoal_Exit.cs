/*
 * Completes when the exit checkpoint reports a hit. OnPostConfig resolves the configured id to a
 * MowerCheckpoint, OnPrepareGoal activates and resets it, and OnCleanUpGoal deactivates it. Each
 * update estimates whether the mower, at maximum speed, can still reach the exit within the time
 * left minus a configured margin. OnCheckWarning returns that estimate. Once OnMessageShown is
 * called, the goal turns on navigation toward the exit.
 */
using UnityEngine;

public class MissionGoal_Exit : MissionGoal
{
	[SerializeField]
	private string _exitPointId;
	[SerializeField]
	private MowerCheckpoint _exitPoint;
	[SerializeField]
	private float _exitDistanceScale;
	[SerializeField]
	private float _exitWarningTime;

	private bool _isWantWarning;
	/// <summary>
	/// Latches true after the warning message has been shown. OnPrepareGoal clears it when an exit
	/// point exists.
	/// </summary>
	private bool _isMessageShown;

	/* implementing IGameplayGoal interface */

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Exit; }
	}
	
	protected override void OnPrepareGoal()
	{
		if (_exitPoint != null)
		{
			_exitPoint.gameObject.SetActive(true);
			_exitPoint.Reset();
			_isWantWarning = false;
			_isMessageShown = false;
		}
	}
	
	protected override void OnUpdateGoal(float dt)
	{
		UpdateWarning(dt);
		// Navigation stays off until the warning has been shown, and then stays on for the rest of
		// the goal.
		_pIsWantNavigation = _isMessageShown;
	}
	
	protected override float OnCheckProgress()
	{
		// Progress is binary: 0 until the checkpoint is hit, then 1.
		return OnCheckAchieved() ? 1.0f : 0.0f;
	}
	
	protected override bool OnCheckAchieved()
	{
		return _exitPoint != null && _exitPoint.IsHit;
	}

	protected override bool OnCheckAchievable()
	{
		return true;
	}

	protected override void OnCleanUpGoal()
	{
		if (_exitPoint != null)
		{
			_exitPoint.gameObject.SetActive(false);
		}
	}
	
	protected override void OnGetTitleText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultExitTitle");
	}

	protected override void OnGetBriefText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultExitBrief");
	}

	protected override void OnGetResultText(out string text)
	{
		if (_pIsAchieved)
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultExitAchieved");
		}
		else
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultExitFailed");
		}
	}

	protected override void OnGetShareMesssage(out string text)
	{
		text = null;
	}

	protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos)
	{
		if (_exitPoint != null)
		{
			navPos = _exitPoint.transform.position;
			return true;
		}
		else
		{
			navPos = Vector3.zero;
			return false;
		}
	}

	protected override void OnGetMessageText(EMessageType type, out string text)
	{
		if (type == EMessageType.WARNING)
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultExitMessage");
		}
		else
		{
			// Only warnings have exit text. Every other message type yields an empty string.
			text = string.Empty;
		}
	}

	protected override bool OnCheckWarning()
	{
		return _isWantWarning;
	}

	protected override void OnMessageShown()
	{
		_isMessageShown = true;
	}
	
	protected override void OnUpdateProgressionStats()
	{
	}
	
	/* implementing IConfigData interface */

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		bool isFound = true;

		switch (path._pFullPath)
		{
			case "exitPoint":
				ConfigData.ReadString(valueData,
					delegate(string value) { _exitPointId = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read game exit point: " + msg); }
				);
				break;
			case "exitDistanceScale":
				ConfigData.ReadFloat(valueData,
					delegate(float value) { _exitDistanceScale = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read game exit distance scale: " + msg); }
				);
				break;
			case "exitWarningTime":
				ConfigData.ReadFloat(valueData,
					delegate(float value) { _exitWarningTime = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read game exit warning time: " + msg); }
				);
				break;
			default:
				isFound = false;
				break;
		}

		if (!isFound)
		{
			isFound = base.SetConfigValue(path, valueData);
		}

		return isFound;
	}	

	protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path)
	{
		LitJson.JsonData valueData = null;

		switch (path._pFullPath)
		{
			case "exitPoint":
				valueData = new LitJson.JsonData(_exitPointId);
				break;
			case "exitDistanceScale":
				valueData = new LitJson.JsonData(_exitDistanceScale);
				break;
			case "exitWarningTime":
				valueData = new LitJson.JsonData(_exitWarningTime);
				break;
			default:
				break;
		}

		if (valueData == null)
		{
			valueData = base.GetConfigValue(path);
		}

		return valueData;
	}

	protected override void OnPostConfig()
	{
		base.OnPostConfig();

		// The checkpoint is looked up only when an id is configured and the mission is not out of
		// context. Otherwise _exitPoint keeps its serialized value.
		if (_exitPointId != null && _exitPointId.Length > 0 && !_pMissionDef._pIsOutOfContext)
		{
			_exitPoint = FindObject<MowerCheckpoint>(_exitPointId);
		}
	}

	/* MissionGoal_Exit interface */

	protected override void OnCreateGoal()
	{
		_exitPointId = null;
		_exitDistanceScale = 1.0f;
		_exitWarningTime = 0.0f;
	}

	private void UpdateWarning(float dt)
	{
		if (_exitPoint == null)
		{
			return;
		}

		if (Facades<MowerFacade>.Instance == null)
		{
			return;
		}

		// For example, a distance of 30 with a 1.5 scale gives 45, and a max speed of 9 gives a
		// travel time of 5. With 12 remaining and an 8 margin, 5 > 4, so a warning is wanted.
		float distance = _exitDistanceScale * (_exitPoint.transform.position - Facades<MowerFacade>.Instance._pMowerPosition).magnitude;
		float travelTime = distance / Facades<MowerFacade>.Instance._pMowerMaxSpeed;
		float timeRemaining = _pTimeRemaining - _exitWarningTime;

		_isWantWarning = travelTime > timeRemaining;
	}
}
