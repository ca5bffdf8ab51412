/*
 * Requires the mower to finish the session with at least a configured amount of health.
 * Achievement is decided only once the session has finished, while OnCheckAchievable fails as soon
 * as current health drops below the target. The goal has no per-frame work, warning, navigation or
 * share message. Its brief and result texts express health as a percentage.
 */
using UnityEngine;

public class MissionGoal_Health : MissionGoal
{
	[SerializeField]
	private float _healthRemainingTarget;

	/* implementing IGameplayGoal interface */

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Health; }
	}

	protected override void OnPrepareGoal()
	{
	}

	protected override void OnUpdateGoal(float dt)
	{
	}

	protected override float OnCheckProgress()
	{
		// Progress is binary because achievement can only become true at session end.
		return OnCheckAchieved() ? 1.0f : 0.0f;
	}

	protected override bool OnCheckAchieved()
	{
		// Requires a finished session, so an unfinished session reports not achieved even when
		// health is above the target.
		return _pSession != null && _pSession._pIsFinished && Facades<MowerFacade>.Instance._pMowerHealth >= _healthRemainingTarget;
	}

	protected override bool OnCheckAchievable()
	{
		// Achievable while current health is at or above the target.
		return Facades<MowerFacade>.Instance._pMowerHealth >= _healthRemainingTarget;
	}

	protected override void OnCleanUpGoal()
	{
	}

	protected override void OnGetTitleText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultHealthTitle");
	}

	protected override void OnGetBriefText(out string text)
	{
		// The target is shown as a share of the mission's start health. For example, 40 of 100
		// becomes "40".
		float healthPercent = 100.0f * _healthRemainingTarget / _pMissionDef._pStartHealth;
		string health = healthPercent.ToString("F0");
		string brief = LocalisationFacade.Instance.GetString("Goals.DefaultHealthBrief");
		brief = brief.Replace("[HEALTH]", health);

		text = brief;
	}

	protected override void OnGetResultText(out string text)
	{
		// Current normalized health scaled to a percentage. Zero selects the full-fail text, which
		// has no health value.
		float healthPercent = 100.0f * Facades<MowerFacade>.Instance._pMowerHealthNormalized;
		if (_pIsAchieved)
		{
			string health = healthPercent.ToString("F0");
			string achieved = LocalisationFacade.Instance.GetString("Goals.DefaultHealthAchieved");
			achieved = achieved.Replace("[HEALTH]", health);
			
			text = achieved;
		}
		else if (healthPercent > 0.0f)
		{
			string health = healthPercent.ToString("F0");
			string partialFail = LocalisationFacade.Instance.GetString("Goals.DefaultHealthPartialFail");
			partialFail = partialFail.Replace("[HEALTH]", health);

			text = partialFail;
		}
		else
		{
			text = LocalisationFacade.Instance.GetString("Goals.DefaultHealthFullFail");
		}
	}

	protected override void OnGetShareMesssage(out string text)
	{
		text = null;
	}

	protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos)
	{
		navPos = Vector3.zero;
		return false;
	}

	protected override void OnGetMessageText(EMessageType type, out string text)
	{
		text = string.Empty;
	}

	protected override bool OnCheckWarning()
	{
		return false;
	}

	protected override void OnMessageShown()
	{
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
			// "target" is the only key handled here. Other keys go to the base class.
			case "target":
				ConfigData.ReadFloat(valueData,
					delegate(float value) { _healthRemainingTarget = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read collection target: " + msg); }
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
				valueData = new LitJson.JsonData(_healthRemainingTarget);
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
	
	/* MissionGoal_Health interface */

	public float getHealthAmount()
	{
		return _healthRemainingTarget;
	}

	protected override void OnCreateGoal()
	{
	}	
}
