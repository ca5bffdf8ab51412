/*
 * Tracks a set of CollectableItem objects found in the scene by a configured id, and meets the
 * goal when enough of them are collected. After config, OnPostConfig fills the list with the
 * matching items in the mission's area. OnPrepareGoal resets each item and registers a HUD
 * counter. Each OnUpdateGoal then recounts the collected items and pushes the new total to that
 * counter whenever it changes. Navigation leads the mower to the nearest uncollected item.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Goal is met when the mower has collected _collectTarget of the target items (all of them when
/// the target is 0).
/// </summary>
public class MissionGoal_Collect : MissionGoal
{
	[SerializeField]
	private int _collectTarget;
	[SerializeField]
	private string _targetName;
	[SerializeField]
	private string _targetItemsId;
	[SerializeField]
	private List<CollectableItem> _targetItems;

	private int _collected;
	/// <summary>
	/// Stays -1 until OnPrepareGoal registers the HUD counter, and is then passed to every
	/// SetDynamicCounter call.
	/// </summary>
	private int _progressGuiId = -1;

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Collect; }
	}

	private int _pTargetCount
	{
		// A positive configured target wins, whatever the list size. With a target of 0 and 5
		// items found, 5 are needed. With a target of 0 and no list, the count is 0, and
		// OnCheckAchieved then never succeeds.
		get { return _collectTarget > 0 ? _collectTarget : (_targetItems != null ? _targetItems.Count : 0); }
	}

	protected override void OnCreateGoal()
	{
		// Used both as a localisation key and, in OnPrepareGoal, as the counter's label.
		_targetName = "items";
	}

	protected override void OnPrepareGoal()
	{
		if (_targetItems != null)
		{
			foreach (CollectableItem item in _targetItems)
			{
				if (item != null)
				{
					item.Reset();
				}
			}
		}
		_collected = 0;
		// The counter runs from 0 to the target count as a plain number, not a percent.
		_progressGuiId = _pSession.RegisterDynamicCounter(_targetName, _pGuiIconName, _pGuiColour, 0.0f, _pTargetCount, false);
	}

	protected override void OnUpdateGoal(float dt)
	{
		// Collection is polled by counting items every frame rather than signalled. The HUD is
		// only touched when the total changes.
		int collected = CountCollected();
		if (collected != _collected)
		{
			_collected = collected;
			_pSession.SetDynamicCounter(_progressGuiId, _collected);
		}
	}

	protected override void OnCleanUpGoal()
	{
	}

	protected override float OnCheckProgress()
	{
		// With no target the progress is 0, whereas the boost goal reports 1 in that case.
		return _pTargetCount > 0 ? (float)_collected / _pTargetCount : 0.0f;
	}

	protected override bool OnCheckAchieved()
	{
		// For example, with 3 of 5 collected the progress is 0.6 and the goal is not met; with 5
		// of 5 it is met.
		return _pTargetCount > 0 && _collected >= _pTargetCount;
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
		text = ReplaceTags(LocalisationFacade.Instance.GetString("Goals.DefaultCollectTitle"));
	}

	protected override void OnGetBriefText(out string text)
	{
		text = ReplaceTags(LocalisationFacade.Instance.GetString("Goals.DefaultCollectBrief"));
	}

	protected override void OnGetResultText(out string text)
	{
		text = ReplaceTags(LocalisationFacade.Instance.GetString(_pIsAchieved ? "Goals.DefaultCollectAchieved" : "Goals.DefaultCollectFailed"));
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
		// Only uncollected items are candidates. When all are collected or the list is empty, the
		// result is null, navPos is zero and false is returned.
		CollectableItem item = FindClosestObject<CollectableItem>(_targetItems, mowerPos, delegate(CollectableItem o) { return !o._pIsCollected; });
		navPos = item != null ? item.transform.position : Vector3.zero;
		return item != null;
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
		pProg.setCurrentCollected(_collected, _pUid, _pIsAchieved, _pIsTimedGoal, _pGoalTimer);
	}

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		switch (path._pFullPath)
		{
			case "target":
				ConfigData.ReadInt(valueData, delegate(int value) { _collectTarget = value; }, delegate(string msg) { Debug.LogWarning("Failed to read collect target: " + msg); });
				return true;
			case "targetItemsName":
				ConfigData.ReadString(valueData, delegate(string value) { _targetName = value; }, delegate(string msg) { Debug.LogWarning("Failed to read target items name: " + msg); });
				return true;
			case "targetItems":
				ConfigData.ReadString(valueData, delegate(string value) { _targetItemsId = value; }, delegate(string msg) { Debug.LogWarning("Failed to read target items id: " + msg); });
				return true;
		}
		return base.SetConfigValue(path, valueData);
	}

	protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path)
	{
		switch (path._pFullPath)
		{
			case "target": return new LitJson.JsonData(_collectTarget);
			case "targetItemsName": return new LitJson.JsonData(_targetName);
			case "targetItems": return new LitJson.JsonData(_targetItemsId);
		}
		return base.GetConfigValue(path);
	}

	/// <summary>
	/// The items are looked up in the scene only for a mission played in its garden, and only those
	/// in the mission's area.
	/// </summary>
	protected override void OnPostConfig()
	{
		base.OnPostConfig();

		// For a mission out of context, the list keeps whatever it held before.
		if (!_pMissionDef._pIsOutOfContext)
		{
			// A new list replaces the old one, so items from an earlier config are dropped. An
			// empty id leaves the list empty.
			_targetItems = new List<CollectableItem>();
			if (!string.IsNullOrEmpty(_targetItemsId))
			{
				// Keeps only the matching items that the mission definition counts as objects of
				// its local area.
				FindObjects<CollectableItem>(_targetItems, _targetItemsId, delegate(CollectableItem item) { return _pMissionDef.IsLocalAreaObject(item.gameObject); });
			}
		}
	}

	private int CountCollected()
	{
		int collected = 0;
		if (_targetItems != null)
		{
			foreach (CollectableItem item in _targetItems)
			{
				// Null entries in the list are skipped, so they never count as collected.
				if (item != null && item._pIsCollected)
				{
					collected++;
				}
			}
		}
		return collected;
	}

	private string ReplaceTags(string text)
	{
		// If _targetName has no localised string, the raw name is shown instead.
		string target = LocalisationFacade.Instance.GetString(_targetName) ?? _targetName;
		return text.Replace("[TARGET]", target).Replace("[COUNT]", _pTargetCount.ToString());
	}
}
