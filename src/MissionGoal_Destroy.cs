/*
 * Tracks how much of a configured set of garden items gets destroyed, measured as a percentage of
 * their combined maximum health. After configuration, OnPostConfig resolves the items id into the
 * item list. OnPrepareGoal then resets and activates the items, sums their maximum health, and
 * turns the destruction target into a health threshold. Each update re-sums current item health
 * and pushes the destruction percentage to a session counter. Every sample period it also
 * recomputes a health-change rate, which OnCheckWarning reads once through a dirty flag. The goal
 * is achieved when the summed health falls to or below the threshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionGoal_Destroy : MissionGoal
{
	[SerializeField]
	private float _destructionTarget;
	[SerializeField]
	private string _targetName;
	[SerializeField]
	private string _targetItemsId;
	[SerializeField]
	private List<GardenItem> _targetItems;

	/// <summary>
	/// Sum of _pHealthMax over the valid items at preparation time. All percentage and health
	/// conversions scale against this total.
	/// </summary>
	private float _totalInitHealth;
	private float _targetHealth;
	private float _currHealth;
	private float _samplePeriod = 10.0f;
	/// <summary>
	/// Health change per unit of dt over the last sample period. It is negative while the items are
	/// losing health.
	/// </summary>
	private float _destructionRate;
	/// <summary>
	/// Set by each new sample and cleared by OnCheckWarning, so each sample is judged for a warning
	/// at most once.
	/// </summary>
	private bool _isDestructionRateDirty;
	private float _sampleTimer;
	private float _sampleHealth;
	/// <summary>
	/// Handle returned by RegisterDynamicCounter. UpdateItemHealth writes to the counter only when
	/// this is zero or greater.
	/// </summary>
	private int _progressGuiId;

	/* implementing goal interface */

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Destroy; }
	}

	protected override void OnPrepareGoal()
	{
		_totalInitHealth = 0.0f;

		if (_targetItems != null)
		{
			for (int i = 0; i < _targetItems.Count; ++i)
			{
				// Null entries are logged and skipped, so the thresholds are computed from the
				// valid items alone.
				if (_targetItems[i] == null || _targetItems[i].gameObject == null)
				{
					Debug.LogError("[GameplayGoal] null item in target items");
					continue;
				}

				_targetItems[i].Reset();
				_targetItems[i].gameObject.SetActive(true);
				_totalInitHealth += _targetItems[i]._pHealthMax;
			}
		}

		// With a 75 target and a 200 total, the threshold is (100 - 75) / 100 * 200 = 50 health.
		_targetHealth = DestructionToHealth(_destructionTarget);
		_currHealth = _totalInitHealth;
		// The rate sampler restarts from the full starting health, so the first rate measures
		// change since preparation.
		_sampleTimer = 0.0f;
		_sampleHealth = _currHealth;
		// The counter runs from 0 to the destruction target, in the same percentage units that
		// UpdateItemHealth sends.
		_progressGuiId = _pSession.RegisterDynamicCounter(_targetName, _pGuiIconName, _pGuiColour, 0.0f, _destructionTarget, true);
	}

	protected override void OnUpdateGoal(float dt)
	{
		UpdateItemHealth();
		UpdateDestructionRate(dt);
	}

	protected override float OnCheckProgress()
	{
		// Measures the fraction of the required health drop already removed. With init 200,
		// threshold 50 and current 125, progress is (125 - 200) / (50 - 200) = 0.5.
		return _pSession != null ? (_currHealth - _totalInitHealth) / (_targetHealth - _totalInitHealth) : 0.0f;
	}

	protected override bool OnCheckAchieved()
	{
		return _currHealth <= _targetHealth;
	}

	protected override bool OnCheckAchievable()
	{
		return true;
	}

	protected override void OnCleanUpGoal()
	{
		if (_targetItems != null)
		{
			for (int i = 0; i < _targetItems.Count; ++i)
			{
				if (_targetItems[i] == null)
				{
					continue;
				}

				_targetItems[i].Reset();
			}
		}
	}

	protected override void OnGetTitleText(out string text)
	{
		string title = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyTitle");
		string target = LocalisationFacade.Instance.GetString(_targetName);
		title = title.Replace("[TARGET]", target);

		text = title;
	}

	protected override void OnGetBriefText(out string text)
	{
		string brief = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyBrief");
		string target = LocalisationFacade.Instance.GetString(_targetName);
		brief = brief.Replace("[TARGET]", target);

		text = brief;
	}

	protected override void OnGetResultText(out string text)
	{
		// A positive percentage here means some damage was done, which selects the partial-fail
		// text over the full-fail text.
		float currDestruction = HealthToDestruction(_currHealth);
		if (_pIsAchieved)
		{
			string achieved = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyAchieved");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			achieved = achieved.Replace("[TARGET]", target);

			text = achieved;
		}
		else if (currDestruction > 0.0f)
		{
			string partialFail = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyPartialFail");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			partialFail = partialFail.Replace("[TARGET]", target);

			text = partialFail;
		}
		else
		{
			string fullFail = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyPartialFullFail");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			fullFail = fullFail.Replace("[TARGET]", target);

			text = fullFail;
		}
	}

	protected override void OnGetShareMesssage(out string text)
	{
		if (_pIsAchieved)
		{
			string shareMessage = LocalisationFacade.Instance.GetString("Share.Message.DestroyGoal");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			shareMessage = shareMessage.Replace("[TARGETNAME]", target);

			text = shareMessage;
		}
		else
		{
			text = null;
		}
	}

	protected override bool OnGetNavigationPos(Vector3 mowerPos, Vector3 mowerVel, out Vector3 navPos)
	{
		// Navigates to the nearest target item that still has health. It returns false once every
		// item is at zero.
		GardenItem item = FindClosestObject<GardenItem>(_targetItems, mowerPos, delegate(GardenItem o){ return o._pHealth > 0.0f; });

		if (item != null)
		{
			navPos = item.transform.position;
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
		// A negative rate means items are losing health, though not fast enough, so the slow
		// message is used. Any other case uses the stop message.
		if (type == EMessageType.WARNING && _destructionRate < 0.0f)
		{
			string slowMessage = LocalisationFacade.Instance.GetString("Goals.DefaultDestroySlowMessage");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			slowMessage = slowMessage.Replace("[TARGET]", target);

			text = slowMessage;
		}
		else
		{
			string stopMessage = LocalisationFacade.Instance.GetString("Goals.DefaultDestroyStopMessage");
			string target = LocalisationFacade.Instance.GetString(_targetName);
			stopMessage = stopMessage.Replace("[TARGET]", target);

			text = stopMessage;
		}
	}

	protected override bool OnCheckWarning()
	{
		bool isWarning = false;

		if (_isDestructionRateDirty)
		{
			if (_destructionRate < 0.0f)
			{
				// Both operands are negative while damage is being done, so the result is a
				// positive time. For example, threshold 50, current 125 and rate -5 give (50 -
				// 125) / -5 = 15, and the goal warns if fewer than 15 remain.
				float rateTime = (_targetHealth - _currHealth) / _destructionRate;
				float timeRemaining = _pTimeRemaining;
				if (rateTime > timeRemaining)
				{
					isWarning = true;
				}
			}
			else
			{
				// A zero or positive rate means no health was lost during the last sample, so the
				// goal always warns.
				isWarning = true;
			}
			
			_isDestructionRateDirty = false;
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

		// Reports the destruction percentage rather than raw health, together with the current
		// achievement state.
		pProg.setCurrentDestroyed( HealthToDestruction( _currHealth ), _pUid, OnCheckAchieved(), _pIsTimedGoal, _pGoalTimer );
		
	}

	/* implementing ConfigData interface */

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		bool isFound = true;

		switch (path._pFullPath)
		{
			// These three keys are handled here. Any other key falls through to the base class.
			case "destructionTarget":
				ConfigData.ReadFloat(valueData,
					delegate(float value) { _destructionTarget = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read destruction target: " + msg); }
				);
				break;
			case "targetItemsName":
				ConfigData.ReadString(valueData,
					delegate(string value) { _targetName = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read target items name: " + msg); }
				);
				break;
			case "targetItems":
				ConfigData.ReadString(valueData,
					delegate(string value) { _targetItemsId = value; },
					delegate(string msg) { Debug.LogWarning("Failed to read target items id: " + msg); }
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
			case "destructionTarget":
				valueData = new LitJson.JsonData(_destructionTarget);
				break;
			case "targetItemsName":
				valueData = new LitJson.JsonData(_targetName);
				break;
			case "targetItems":
				valueData = new LitJson.JsonData(_targetItemsId);
				break;
			default:
				break;
		}

		// A null result means the key is not one of this goal's, so the base class is asked
		// instead.
		if (valueData == null)
		{
			valueData = base.GetConfigValue(path);
		}

		return valueData;
	}

	protected override void OnPostConfig()
	{
		base.OnPostConfig();

		// For missions flagged out of context, the list is not rebuilt. Otherwise the search keeps
		// items that lie in the mission's local area when a mission definition exists.
		if (!_pMissionDef._pIsOutOfContext)
		{
			_targetItems = new List<GardenItem>();
			if (_targetItemsId != null && _targetItemsId.Length > 0)
			{
				FindObjects<GardenItem>(_targetItems, _targetItemsId, delegate(GardenItem item) { return _pMissionDef == null || _pMissionDef.IsLocalAreaObject(item.gameObject); });
			}
		}
	}

	public string getItemName()
	{
		return _targetName;
	}

	protected override void OnCreateGoal()
	{
		// Defaults apply until configuration overwrites _targetName.
		_targetName = "items";
		_samplePeriod = 10.0f;
	}

	private float DestructionToHealth(float destruction)
	{
		// Converts a destruction percentage to remaining health. For example, 40 with a 200 total
		// gives 60 / 100 * 200 = 120.
		return (100.0f - destruction) / 100.0f * _totalInitHealth;
	}

	private float HealthToDestruction(float health)
	{
		// Inverse of DestructionToHealth. For example, 125 health of a 200 total gives 100 - 62.5
		// = 37.5.
		return 100.0f - (100.0f * health / _totalInitHealth);
	}

	private void UpdateItemHealth()
	{
		float currHealth = ComputeItemHealth();
		// The counter is written only on a change, and not after achievement, so it holds its
		// value once the goal is met.
		if (_currHealth != currHealth)
		{
			_currHealth = currHealth;
			if (_progressGuiId >= 0 && !_pIsAchieved)
			{
				_pSession.SetDynamicCounter(_progressGuiId, HealthToDestruction(_currHealth));
			}
		}
	}

	private float ComputeItemHealth()
	{
		// With no list, total health reads as zero. Null entries contribute nothing.
		if (_targetItems == null)
		{
			return 0.0f;
		}

		float health = 0.0f;
		for (int i = 0; i < _targetItems.Count; ++i)
		{
			if (_targetItems[i] == null)
			{
				continue;
			}
			health += _targetItems[i]._pHealth;
		}

		return health;
	}

	private void UpdateDestructionRate(float dt)
	{
		_sampleTimer += dt;
		if (_sampleTimer >= _samplePeriod)
		{
			// For example, health dropping from 200 to 160 over a 10-unit sample gives (160 - 200)
			// / 10 = -4. The baseline then moves to 160 for the next sample.
			_destructionRate = (_currHealth - _sampleHealth) / _sampleTimer;
			_isDestructionRateDirty = true;
			_sampleTimer = 0.0f;
			_sampleHealth = _currHealth;
		}
	}
}
