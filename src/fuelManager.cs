using System;
using UnityEngine;
using LitJson;

/// <summary>
/// The player's fuel (milk): maxFuel slots, one used by each mission lost after the tutorial. An
/// empty slot fills again on the device clock, one slot at a time, _minutesPerFuel after the one
/// before it, so the refills go on while the game is closed. Saved in the player prefs (and online
/// with the player's data) as the time at which each slot is full again.
/// </summary>
public class fuelManager : MonoBehaviour
{
	private const string LOG_TAG = "[fuelManager] ";
	private const string REFILL_TIMES = "refill";

	public int maxFuel = 5;
	public float _minutesPerFuel = 30.0f;

	private static fuelManager _instance;

	/// <summary>
	/// When each slot is full again, in UTC ticks; 0 for a full slot.
	/// </summary>
	private long[] _refillTimes;
	private string _saveKey = "fuelinventory";

	public static fuelManager Instance
	{
		get { return _instance; }
	}

	public int _pMaxFuel
	{
		get { return maxFuel; }
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_refillTimes = new long[maxFuel];
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		updateFuelInventory(true);
	}

	#region Fuel

	public int getFuelCount()
	{
		RefillDueSlots();
		return Array.FindAll(_refillTimes, t => t == 0).Length;
	}

	public bool hasFuel()
	{
		return getFuelCount() > 0;
	}

	public bool isRegenerating(int slot)
	{
		RefillDueSlots();
		return _refillTimes[slot] != 0;
	}

	/// <summary>
	/// Empties a full slot, which fills again one refill time after the last slot that is refilling.
	/// </summary>
	public void fuelConsumed()
	{
		if (!hasFuel())
		{
			Debug.LogWarning(LOG_TAG + "No fuel to use");
			return;
		}
		long latest = Math.Max(DateTime.UtcNow.Ticks, MaxRefillTime());
		_refillTimes[Array.IndexOf(_refillTimes, 0L)] = latest + TimeSpan.FromMinutes(_minutesPerFuel).Ticks;
		OnSlotsChanged();
	}

	/// <summary>
	/// Fills the slot that is nearest to full; nothing happens when every slot is full.
	/// </summary>
	public void addFuel()
	{
		int slot = findLeastTimeLeftSlot();
		if (slot < 0)
		{
			return;
		}
		_refillTimes[slot] = 0;
		OnSlotsChanged();
	}

	/// <summary>
	/// The refilling slot that is nearest to full, or -1 when none is refilling.
	/// </summary>
	public int findLeastTimeLeftSlot()
	{
		RefillDueSlots();
		int found = -1;
		for (int i = 0; i < _refillTimes.Length; i++)
		{
			if (_refillTimes[i] != 0 && (found < 0 || _refillTimes[i] < _refillTimes[found]))
			{
				found = i;
			}
		}
		return found;
	}

	/// <summary>
	/// The time until the slot is full: x hours and y minutes, the minutes rounded up.
	/// </summary>
	public Vector2 getFuelTime(int slot)
	{
		if (slot < 0 || slot >= _refillTimes.Length || _refillTimes[slot] == 0)
		{
			return Vector2.zero;
		}
		int minutes = (int)Math.Ceiling(TimeSpan.FromTicks(_refillTimes[slot] - DateTime.UtcNow.Ticks).TotalMinutes);
		minutes = Math.Max(0, minutes);
		return new Vector2(minutes / 60, minutes % 60);
	}

	#endregion

	#region Save and load

	public string serializeFuelInventory()
	{
		JsonWriter writer = Extensions.BeginJson(true, true);
		writer.WritePropertyName(REFILL_TIMES);
		writer.WriteArrayStart();
		foreach (long refillTime in _refillTimes)
		{
			writer.Write(refillTime);
		}
		writer.WriteArrayEnd();
		return Extensions.EndJson();
	}

	/// <summary>
	/// Takes the slots' refill times from saved data; slots that it does not name are full.
	/// </summary>
	public void parseSerialisedFuelInventory(JsonData data)
	{
		JsonData refillTimes = data.TryGet(REFILL_TIMES, JsonType.Array);
		for (int i = 0; i < _refillTimes.Length; i++)
		{
			JsonData refillTime = refillTimes != null && i < refillTimes.Count ? refillTimes[i] : null;
			_refillTimes[i] = refillTime == null ? 0 : (refillTime.IsLong ? (long)refillTime : (refillTime.IsInt ? (int)refillTime : 0));
		}
	}

	/// <summary>
	/// Fills the slots whose time has come; when some did, they are saved if doSave is set.
	/// </summary>
	public void updateFuelInventory(bool doSave)
	{
		if (RefillDueSlots() && doSave)
		{
			saveFuelInventory(_saveKey, false);
		}
	}

	public void saveFuelInventory(string key, bool saveOnline)
	{
		_saveKey = key;
		PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + key, serializeFuelInventory());
		if (saveOnline && playerProgressionFacade.Instance != null)
		{
			playerProgressionFacade.Instance.SavePlayerDataOnline();
		}
	}

	/// <summary>
	/// Reads the saved slots; with no save every slot is full.
	/// </summary>
	public void loadFuelInventory(string key)
	{
		_saveKey = key;
		Array.Clear(_refillTimes, 0, _refillTimes.Length);
		string saved = PlayerPrefsFacade.GetString(GameDefines.GlobalDefines._prePend + key);
		if (saved != string.Empty)
		{
			parseSerialisedFuelInventory(Extensions.LoadJson(saved));
		}
		updateFuelInventory(false);
	}

	#endregion

	/// <summary>
	/// Empties the slots whose refill time has passed; true when any did.
	/// </summary>
	private bool RefillDueSlots()
	{
		long now = DateTime.UtcNow.Ticks;
		bool isChanged = false;
		for (int i = 0; i < _refillTimes.Length; i++)
		{
			if (_refillTimes[i] != 0 && _refillTimes[i] <= now)
			{
				_refillTimes[i] = 0;
				isChanged = true;
			}
		}
		if (isChanged)
		{
			NotifySlotsChanged();
		}
		return isChanged;
	}

	private long MaxRefillTime()
	{
		long latest = 0;
		foreach (long refillTime in _refillTimes)
		{
			latest = Math.Max(latest, refillTime);
		}
		return latest;
	}

	private void OnSlotsChanged()
	{
		saveFuelInventory(_saveKey, true);
		NotifySlotsChanged();
	}

	private void NotifySlotsChanged()
	{
		if (Screen_FuelInventory.Instance != null)
		{
			Screen_FuelInventory.Instance.OnFuelSlotsChanged();
		}
		if (Screen_ResourceBar.Instance != null)
		{
			Screen_ResourceBar.Instance.Refresh();
		}
	}
}
