/*
 * Tracks a mission goal of reaching a points target. Progress is the total gameplay score from
 * ManagerPoints divided by a configured target, and the goal is achieved once the score reaches
 * that target. Each goal update feeds UpdateScoringRate, which samples the score every ten seconds
 * to estimate points per second. OnCheckWarning then uses that estimate once per sample to judge
 * whether the time left is enough. Localised title, brief, result and share strings put the target
 * or the score into placeholders, and the target is read and written through the "target" config
 * path, with all other paths passed to the base class.
 */
using System;
using UnityEngine;

public class MissionGoal_Points : MissionGoal
{
    public override EMissionGoal _pType
    {
        get { return EMissionGoal.Points; }
    }

	protected override void OnPrepareGoal() {
    }

    protected override void OnUpdateGoal( float dt ) {
        UpdateScoringRate(dt);
    }

    protected override float OnCheckProgress() {
        // Progress is a plain ratio: 1500 scored against a 3000 target gives 0.5. It is not
        // clamped, so a score above the target gives more than 1. With no session the progress is
        // 0.
        return ( _pSession != null ? ManagerPoints._pInstance._pTotalGameplayScore / _pointsTarget : 0.0f );
    }

    protected override bool OnCheckAchieved() {
        return ( _pSession != null && ManagerPoints._pInstance._pTotalGameplayScore >= _pointsTarget );
    }
	
	protected override bool OnCheckAchievable () {
		return true;
	}
	
	protected override void OnCleanUpGoal() {
	}
	
	protected override void OnGetTitleText(out string text) {
        text = LocalisationFacade.Instance.GetString("Goals.DefaultPointsTitle");
	}
	
	protected override void OnGetBriefText(out string text) {
        string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultPointsBrief");
        // "F0" formats with no decimals, so a target of 2500.6 shows as 2501.
        string pointsStr = _pointsTarget.ToString("F0");
        locStr = locStr.Replace("[POINTS]", pointsStr);
		text = locStr;
	}
	
	protected override void OnGetResultText(out string text) {
        if (_pIsAchieved) {
            // Achieved
            string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultPointsAchieved");
            string pointsStr = _pointsTarget.ToString("F0");
            locStr = locStr.Replace("[POINTS]", pointsStr);
            text = locStr;
        }
        else {
            // Failed
            string locStr = LocalisationFacade.Instance.GetString("Goals.DefaultPointsFailed");
            // On failure the message shows the score actually reached instead of the target.
            string score = ManagerPoints._pInstance._pTotalGameplayScore.ToString("F0");
            locStr = locStr.Replace("[POINTS]", score);
            text = locStr;
        }
    }

    protected override void OnGetShareMesssage (out string text) {
        if (_pIsAchieved) {
            // Achieved
            float score = ManagerPoints._pInstance._pTotalGameplayScore;
            string locStr = LocalisationFacade.Instance.GetString("Share.Message.PointsGoal");
            string scoreStr = score.ToString("F0");
            locStr = locStr.Replace("[SCORE]", scoreStr);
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
        // A positive sampled rate means points are still coming in, only too slowly. A rate of
        // zero or less, or any message type other than WARNING, selects the "stopped" text
        // instead.
        if ( type == EMessageType.WARNING && _scoringRate > 0.0f ) {
            text = LocalisationFacade.Instance.GetString("Goals.DefaultScoreSlowMessage");
        }
        else {
           text = LocalisationFacade.Instance.GetString("Goals.DefaultScoreStopMessage");
        }
    }

    protected override bool OnCheckWarning() {
        bool check = false;

        // The dirty flag allows one evaluation per completed sample. Between samples this returns
        // false, even if the previous sample raised a warning.
        if ( _isScoringRateDirty ) {
            if ( _scoringRate > 0.0f ) {
                // Is our scoring rate going to be fast enough to achieve the goal given the time remaining?
                float score = ManagerPoints._pInstance._pTotalGameplayScore;
                // Example: target 1000, score 400 and a rate of 20 points per second give 30
                // seconds required. With 25 seconds remaining, the warning fires.
                float timeRequired = ( _pointsTarget - score ) / _scoringRate;
                float timeAvailable = _pTimeRemaining;

                if ( timeRequired > timeAvailable ) {
                    check = true;
                }
            }
            else {
                // Gaining no points, or losing points, over a whole sample period always counts as
                // a warning.
                check = true;
            }

            // Clearing the flag here means one sample never raises a second warning.
            _isScoringRateDirty = false;
        }

        return check;
    }
	
	protected override void OnMessageShown() {
	}

	protected override void OnUpdateProgressionStats() {
		playerProgressionFacade progStats = playerProgressionFacade.Instance;
		if (progStats == null)
			return;
		
		// The score is truncated to int. Achievement is re-evaluated at this point instead of
		// being read from _pIsAchieved.
		progStats.setPoints((int)ManagerPoints._pInstance._pTotalGameplayScore, OnCheckAchieved(), _pUid, _pIsTimedGoal, _pGoalTimer);
	}

    protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData) {
        bool isValueSet = true;
        switch ( path._pFullPath ) {
            case "target": {
                // ReadFloat reports through one of the two callbacks. If reading fails, the target
                // keeps its previous value, but the path still counts as handled and is not passed
                // to the base class.
                ConfigData.ReadFloat(valueData,
                                     delegate(float value) {
                                         _pointsTarget = value;
                                     },
                                     delegate(string msg) {
                                         Debug.LogWarning("Failed to read game scoring target: " + msg);
                                     });
                break;
            }
            default: {
                isValueSet = false;
                break;
            }
        }

        // Paths this goal does not own fall through to the base class, so shared goal settings
        // still get applied.
        if ( !isValueSet ) {
            isValueSet = base.SetConfigValue(path, valueData);
        }

        return isValueSet;
    }

    protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path) {
        LitJson.JsonData valueData = null;
        switch ( path._pFullPath ) {
            case "target": {
                valueData = new LitJson.JsonData(_pointsTarget);
                break;
            }
            default: {
                break;
            }
        }

        // A null result means the path is not one this goal handles, so the base class answers
        // instead.
        if ( valueData == null ) {
            valueData = base.GetConfigValue(path);
        }

        return valueData;
    }

	public float getPointsAmount () {
		return _pointsTarget;
	}

    protected override void OnCreateGoal() {
    }

    private void UpdateScoringRate( float dt ) {
        _sampleTimer += dt;
        // Example: with a 10 second period, frame times add up until the timer reaches 10. If the
        // score went from 200 to 500 over 10.2 seconds, the rate becomes about 29.4 points per
        // second. Dividing by the accumulated timer instead of the fixed period keeps the rate
        // accurate when a frame overshoots the threshold.
        if ( _sampleTimer >= _samplePeriod ) {
            float score = ManagerPoints._pInstance._pTotalGameplayScore;

            _scoringRate = ( score - _sampleScored ) / _sampleTimer;
            _isScoringRateDirty = true;

            _sampleTimer = 0.0f;
            // The score at the end of this sample becomes the baseline for the next one.
            _sampleScored = score;
        }
    }

    /// <summary>
    /// Serialized for editing in the inspector; a "target" config value overwrites it.
    /// </summary>
    [SerializeField] private float _pointsTarget;

    private float _samplePeriod = 10.0f; // seconds
    private float _scoringRate;
    private bool _isScoringRateDirty;
    private float _sampleTimer;
    private float _sampleScored;
}
