/*
 * Meets the goal when the best combo score held by ManagerPoints reaches a configured float
 * target. The goal keeps no state of its own and does nothing on prepare, update or clean-up. It
 * does not reset the score, so it uses whatever ManagerPoints holds. The config key "target" sets
 * the threshold, which also fills the [POINTS] tag in the texts.
 */
using UnityEngine;

/// <summary>
/// Goal is met when a single mowing combo scores at least _comboTarget points.
/// </summary>
public class MissionGoal_Combo : MissionGoal
{
	[SerializeField]
	private float _comboTarget;

	public override EMissionGoal _pType
	{
		get { return EMissionGoal.Combo; }
	}

	private float _pBestCombo
	{
		// Reads 0 when no ManagerPoints instance exists.
		get { return ManagerPoints._pInstance != null ? ManagerPoints._pInstance._pBestComboScore : 0.0f; }
	}

	protected override void OnCreateGoal()
	{
	}

	protected override void OnPrepareGoal()
	{
	}

	protected override void OnUpdateGoal(float dt)
	{
	}

	protected override void OnCleanUpGoal()
	{
	}

	protected override float OnCheckProgress()
	{
		// For example, a best combo of 1500 against 2000 gives 0.75. A target of 0 or less gives
		// 1.
		return _comboTarget > 0.0f ? _pBestCombo / _comboTarget : 1.0f;
	}

	protected override bool OnCheckAchieved()
	{
		// Needs a session. With a target of 0, any session meets the goal.
		return _pSession != null && _pBestCombo >= _comboTarget;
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
		text = LocalisationFacade.Instance.GetString("Goals.DefaultComboTitle");
	}

	protected override void OnGetBriefText(out string text)
	{
		text = LocalisationFacade.Instance.GetString("Goals.DefaultComboBrief").Replace("[POINTS]", _comboTarget.ToString("F0"));
	}

	protected override void OnGetResultText(out string text)
	{
		string key = _pIsAchieved ? "Goals.DefaultComboAchieved" : "Goals.DefaultComboFailed";
		// On success the message shows the target; on failure it shows the best combo reached. F0
		// rounds to whole points, so 1499.6 shows as 1500.
		text = LocalisationFacade.Instance.GetString(key).Replace("[POINTS]", (_pIsAchieved ? _comboTarget : _pBestCombo).ToString("F0"));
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
		// The cast truncates, so 1499.6 is stored as 1499.
		pProg.setCombo((int)_pBestCombo, _pIsAchieved, _pUid, _pIsTimedGoal, _pGoalTimer);
	}

	protected override bool SetConfigValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		if (path._pFullPath == "target")
		{
			ConfigData.ReadFloat(valueData, delegate(float value) { _comboTarget = value; }, delegate(string msg) { Debug.LogWarning("Failed to read combo target: " + msg); });
			return true;
		}
		return base.SetConfigValue(path, valueData);
	}

	protected override LitJson.JsonData GetConfigValue(ConfigData.IPath path)
	{
		return path._pFullPath == "target" ? new LitJson.JsonData(_comboTarget) : base.GetConfigValue(path);
	}
}
