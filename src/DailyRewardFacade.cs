using System;
using UnityEngine;
using LitJson;

/// <summary>
/// The daily reward: one reward a calendar day (the device's clock), the streak of days counted by
/// the rewards collected. The reward screen starts the streak again when two days or more have
/// passed since the last reward. Saved in the player prefs, and online with the player's data.
/// </summary>
public class DailyRewardFacade : MonoBehaviour
{
	private const string LOG_TAG = "[DailyRewardFacade] ";
	private const string DAILY_REWARD_KEY = "drkey";
	private const string REWARD_DAY = "day";
	private const string LAST_COLLECTED = "last";

	private static DailyRewardFacade _instance;

	private int _rewardDay;

	/// <summary>
	/// When the last reward was collected, in UTC ticks; 0 before the first.
	/// </summary>
	private long _lastCollected;

	public static DailyRewardFacade Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// True before the first reward, and on any calendar day after the one of the last reward.
	/// </summary>
	public bool canCollectReward()
	{
		return _lastCollected == 0 || DateTime.Now.Date > new DateTime(_lastCollected, DateTimeKind.Utc).ToLocalTime().Date;
	}

	/// <summary>
	/// The time since the last reward; none before the first.
	/// </summary>
	public TimeSpan getElaspedTime()
	{
		return _lastCollected == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _lastCollected);
	}

	/// <summary>
	/// The rewards collected in the streak.
	/// </summary>
	public int getRewardDay()
	{
		return _rewardDay;
	}

	/// <summary>
	/// Starts the streak again; saved (online too) when doSave is set.
	/// </summary>
	public void resetRewards(bool doSave)
	{
		_rewardDay = 0;
		if (doSave)
		{
			saveDailyRewardStatus(DAILY_REWARD_KEY, true);
		}
	}

	public void rewardCollected()
	{
		_rewardDay++;
		_lastCollected = DateTime.UtcNow.Ticks;
		Debug.Log(LOG_TAG + "Reward of day " + _rewardDay + " collected");
		saveDailyRewardStatus(DAILY_REWARD_KEY, false);
	}

	#region Save and load

	public string serializeRewardsData()
	{
		JsonWriter writer = Extensions.BeginJson(true, true);
		Extensions.WriteValue(writer, REWARD_DAY, _rewardDay);
		writer.WritePropertyName(LAST_COLLECTED);
		writer.Write(_lastCollected);
		return Extensions.EndJson();
	}

	public void parseSerialisedRewardData(JsonData data)
	{
		_rewardDay = data.TryGetInt(REWARD_DAY, 0);
		JsonData lastCollected = data.TryGet(LAST_COLLECTED);
		_lastCollected = lastCollected == null ? 0 : (lastCollected.IsLong ? (long)lastCollected : (lastCollected.IsInt ? (int)lastCollected : 0));
	}

	public void saveDailyRewardStatus(string key, bool saveOnline)
	{
		PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + key, serializeRewardsData());
		if (saveOnline && playerProgressionFacade.Instance != null)
		{
			playerProgressionFacade.Instance.SavePlayerDataOnline();
		}
	}

	/// <summary>
	/// Reads the saved streak; with no save, none has begun.
	/// </summary>
	public void loadDailyRewardStatus(string key)
	{
		_rewardDay = 0;
		_lastCollected = 0;
		string saved = PlayerPrefsFacade.GetString(GameDefines.GlobalDefines._prePend + key);
		if (saved != string.Empty)
		{
			parseSerialisedRewardData(Extensions.LoadJson(saved));
		}
	}

	#endregion
}
