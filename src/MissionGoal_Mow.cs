/*
 * Requires a configured percentage of the session's collectable grass to be mowed. Progress and
 * achievement compare the session's collected percentage against that target. OnPrepareGoal
 * converts the target into an absolute grass amount for the HUD. Each update accumulates time, and
 * every sample period it recomputes the collection rate in percent per unit of dt. OnCheckWarning
 * reads that rate once per sample to decide whether the target can still be met in the time left.
 */
using UnityEngine;

public class MissionGoal_Mow : MissionGoal
{
	[SerializeField]
	private float _grassCollectedTarget;

	private float _samplePeriod = 10.0f;
	private float _collectionRate;
	private bool _isCollectionRateDirty;
	private float _sampleTimer;
	private float _sampleCollected;

	/* implementing IGameplayGoal interface */

	public float _pGrassCollectedTarget
	{
		// Converts the percentage into a grass amount. For example, 80 with 500 collectable gives
		// 400.
		get { return 0.01f * _grassCollectedTarget * _pSession._pTotalCollectableGrass; }
	}

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Mow; }
	}

	protected override void OnPrepareGoal()
	{
		Screen_HUD._pMaxGrass = _pGrassCollectedTarget;
	}

	protected override void OnUpdateGoal(float dt)
	{
		UpdateCollectionRate(dt);
	}

	protected override float OnCheckProgress()
	{
		// Both values are percentages. With 40 collected and an 80 target, progress is 0.5.
		return _pSession != null ? _pSession._pGrassCollectedPercent / _grassCollectedTarget : 0.0f;
	}

	protected override bool OnCheckAchieved()
	{
		return _pSession != null && _pSession._pGrassCollectedPercent >= _grassCollectedTarget;
	}

	protected override bool OnCheckAchievable()
	{
		return true;
	}

	protected override void OnCleanUpGoal()
	{
	}

	protected override void OnGetTitleText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultMowTitle");
	}

	protected override void OnGetBriefText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultMowBrief");
	}

	protected override void OnGetResultText(out string text)
	{
		if (_pIsAchieved)
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultMowAchieved");
		}
		else if (_pSession != null)
		{
			// Shown when the goal was not met. For example, 60 collected of an 80 target gives 75,
			// displayed as "75%" after truncation.
			float percent = 100.0f * (_pSession._pGrassCollectedPercent / _grassCollectedTarget);
			text = ((int)percent).ToString() + "%";
		}
		else
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultMowFailed");
		}
	}

	protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos)
	{
		navPos = Vector3.zero;
		return false;
	}

	protected override void OnGetShareMesssage(out string text)
	{
		if (_pIsAchieved)
		{
			text = LocalisationFacade.Instance.GetString("Share.Message.MowGoal");
		}
		else
		{
			text = null;
		}
	}

	protected override void OnGetMessageText(EMessageType type, out string text)
	{
		// A positive rate means grass is being collected, though too slowly, so the slow message
		// is used. Any other case uses the stop message.
		if (type == EMessageType.WARNING && _collectionRate > 0.0f)
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultMowSlowMessage");
		}
		else
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultMowStopMessage");
		}
	}

	protected override bool OnCheckWarning()
	{
		bool isWarning = false;

		if (_isCollectionRateDirty)
		{
			if (_collectionRate > 0.0f)
			{
				float collected = _pSession._pGrassCollectedPercent;
				// Time needed at the current rate. For example, target 80, collected 40 and rate 2
				// give 20, and the goal warns if less than 20 remains.
				float rateTime = (_grassCollectedTarget - collected) / _collectionRate;
				float timeRemaining = _pTimeRemaining;
				if (rateTime > timeRemaining)
				{
					isWarning = true;
				}
			}
			else
			{
				// A rate of zero or below means nothing was collected during the last sample, so
				// the goal always warns.
				isWarning = true;
			}
			
			_isCollectionRateDirty = false;
		}

		return isWarning;
	}

	protected override void OnMessageShown()
	{
	}

	protected override void OnUpdateProgressionStats()
	{
        playerProgressionFacade pProg = playerProgressionFacade.Instance;
        if( pProg == null )
        {
            return;
        }

		// The collected percentage is truncated to an integer before being reported.
		pProg.setMowedGoal( (int) _pSession._pGrassCollectedPercent , OnCheckAchieved(), _pUid, _pIsTimedGoal, _pGoalTimer);
	}

	/* implementing ConfigData interface */

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		bool isFound = true;

		switch (path._pFullPath)
		{
		case "target":
			ConfigData.ReadFloat(valueData,
			                     delegate(float value) { _grassCollectedTarget = value; },
			                     delegate(string msg) { Debug.LogWarning("Failed to read game collection target: " + msg); }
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
		case "target":
			valueData = new LitJson.JsonData(_grassCollectedTarget);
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

	/* MissionGoal_Mow interface */

	protected override void OnCreateGoal()
	{
	}

	private void UpdateCollectionRate(float dt)
	{
		_sampleTimer += dt;
		if (_sampleTimer >= _samplePeriod)
		{
			float collected = _pSession._pGrassCollectedPercent;
			// For example, going from 30 to 45 percent over a 10-unit sample gives 1.5 per unit.
			// The baseline then becomes 45.
			_collectionRate = (collected - _sampleCollected) / _sampleTimer;
			_isCollectionRateDirty = true;
			_sampleTimer = 0.0f;
			_sampleCollected = collected;
		}
	}
}
