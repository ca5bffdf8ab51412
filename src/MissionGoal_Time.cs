/*
 * A mission goal met by finishing the session with at least a configured number of seconds still
 * on the clock. Achievement is decided only once the session has finished, so progress jumps from
 * 0 straight to 1 rather than growing. Achievability, by contrast, compares the remaining time
 * with the target at any moment, so it turns false as soon as the clock drops below the target.
 * The brief shows the target, while the result and share text show the actual time left. The goal
 * never raises warnings, navigation positions or progression stats, and its target comes from the
 * "target" config path.
 */
using System;
using UnityEngine;

public class MissionGoal_Time : MissionGoal
{
    /// <summary>
    /// Read-only view of the configured seconds-remaining target.
    /// </summary>
    public float _pTimeRemainingTarget {
        get {
            return _timeRemainingTarget;
        }
    }

    public override EMissionGoal _pType
    {
        get { return EMissionGoal.Time; }
    }

	protected override void OnPrepareGoal() {
    }

    protected override void OnUpdateGoal( float dt ) {
    }

    protected override float OnCheckProgress() {
        // Progress is binary: 0 until the session finishes with enough time left, then 1.
        return ( OnCheckAchieved() ? 1.0f : 0.0f );
    }

    protected override bool OnCheckAchieved() {
        // Example: with a target of 30, finishing with 42 seconds left is achieved and finishing
        // with 29.5 is not. Exactly 30 also counts, because the comparison is inclusive.
        return ( _pSession != null && _pSession._pIsFinished && _pSession._pTimeRemaining >= _timeRemainingTarget );
    }
	
	protected override bool OnCheckAchievable () {
		// Unlike OnCheckAchieved, this ignores whether the session has finished and checks only
		// the current clock against the target.
		return ( _pSession._pTimeRemaining >= _timeRemainingTarget );
	}
	
	protected override void OnCleanUpGoal() {
	}
	
	protected override void OnGetTitleText(out string text) {
        text = LocalisationFacade.Instance.GetString("Goals.DefaultTimeTitle");
	}
	
	protected override void OnGetBriefText(out string text) {
        string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultTimeBrief");
        string timeStr = _timeRemainingTarget.ToString("F0");
        locStr = locStr.Replace("[TIME]", timeStr);
		text = locStr;
	}
	
	protected override void OnGetResultText(out string text) {
        // The remaining time is read once, so every branch reports the same value.
        float timeRemaining = _pSession._pTimeRemaining;

        if ( _pIsAchieved ) {
            // Achieved
            string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultTimeAchieved");
            string timeStr = timeRemaining.ToString("F0");
            locStr = locStr.Replace("[TIME]", timeStr);
            text = locStr;
        }
        else {
            // Failed
            if ( timeRemaining > 0.0f ) {
                string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultTimePartialFail");
                string timeStr = timeRemaining.ToString("F0");
                locStr = locStr.Replace("[TIME]", timeStr);
                text = locStr;
            }
            else {
                text = LocalisationFacade.Instance.GetString("Goals.DefaultTimeFullFail");
            }
        }
    }

    protected override void OnGetShareMesssage ( out string text ) {
        // The share text reports the seconds actually left, not the target. A goal that was not
        // achieved gives null, meaning there is no share message.
        float timeRemaining = _pSession._pTimeRemaining;

        if ( _pIsAchieved ) {
            // Achieved
            string locStr = LocalisationFacade.Instance.GetString("Share.Message.TimeGoal");
            string timeStr = timeRemaining.ToString("F0");
            locStr = locStr.Replace("[TIME]", timeStr);
            text = locStr;
        }
        else {
            // Failed
            text = null;
        }
    }

    protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos) {
        navPos = Vector3.zero;
        return false;
    }

    protected override void OnGetMessageText( EMessageType type, out string text ) {
        // Always empty, since OnCheckWarning never reports a warning for this goal.
        text = String.Empty;
    }

    protected override bool OnCheckWarning() {
        return false;
    }
	
	protected override void OnMessageShown() {
	}

	protected override void OnUpdateProgressionStats() {
		// Time goals are not mission-relevant
	}

    protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData) {
        bool isValueSet = true;
        switch ( path._pFullPath ) {
            case "target": {
                // If the value cannot be read, the warning is logged and the previous target is
                // kept, but the path still counts as handled.
                ConfigData.ReadFloat(valueData,
                                     delegate(float value) {
                                         _timeRemainingTarget = value;
                                     },
                                     delegate(string msg) {
                                         Debug.LogWarning("Failed to read time-remaining target: " + msg);
                                     });
                break;
            }
            default: {
                isValueSet = false;
                break;
            }
        }

        // Paths other than "target" are passed to the base class.
        if ( !isValueSet ) {
            isValueSet = base.SetConfigValue(path, valueData);
        }

        return isValueSet;
    }

    protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path) {
        LitJson.JsonData valueData = null;
        switch ( path._pFullPath ) {
            case "target": {
                valueData = new LitJson.JsonData(_timeRemainingTarget);
                break;
            }
            default: {
                break;
            }
        }

        // A null result means the path is not handled here, so the base class answers instead.
        if ( valueData == null ) {
            valueData = base.GetConfigValue(path);
        }

        return valueData;
    }

    protected override void OnCreateGoal() {
    }

    /// <summary>
    /// Serialized for the inspector; a "target" config value overwrites it.
    /// </summary>
    [SerializeField] private float _timeRemainingTarget;
}
