using UnityEngine;
using LitJson;
using GameDefines;

/// <summary>
/// The nine boosts: the player level that unlocks each, its unlock price in moolah, its upgrade
/// level and upgrade price in cow bells, and in a mission its use: a use costs cow bells (moolah
/// while it cools down), keeps it active for a while, then it cools down. The figures are read from
/// the Boosts resource; which boosts are unlocked and their levels are kept in the player's boost
/// inventory (playerProgressionFacade), where an unlocked boost holds its upgrade level.
/// </summary>
public class ManagerBoost : MonoBehaviour
{
	private const string LOG_TAG = "[ManagerBoost] ";
	private const string BOOSTS_RESOURCE = "Boosts";
	private const int NUM_BOOSTS = (int)EBoostType.NUM_BOOST_TYPES;
	private const int MAX_UPGRADE_LEVEL = 10;

	/// <summary>
	/// One boost's figures, as the Boosts resource gives them.
	/// </summary>
	private class BoostData
	{
		public int _levelRequired;
		public float _unlockCost;
		public float _upgradeCost;
		public float _upgradeCostPerLevel;
		public int _useCost;
		public int _useCostCoolingDown;
		public float _duration;
		public float _durationPerLevel;
		public float _coolDown;
		public float _vortexRadius;
		public float _topSpeed;
		public float _turnSpeed;
		public float _extraTime;
	}

	private static ManagerBoost _instance;

	private BoostData[] _boosts = new BoostData[NUM_BOOSTS];
	private bool[] _unlocked = new bool[NUM_BOOSTS];
	private int[] _upgradeLevels = new int[NUM_BOOSTS];
	private float[] _activeTimeLeft = new float[NUM_BOOSTS];
	private float[] _coolDownLeft = new float[NUM_BOOSTS];

	public event System.Action<EBoostType> _pOnBoostUnlocked;

	public static ManagerBoost _pInstance
	{
		get { return _instance; }
	}

	public static bool _pExists
	{
		get { return _instance != null; }
	}

	#region MonoBehaviour

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		ReadBoostData();
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Runs the active boosts and the cool-downs on the game's clock, so they stop while it is paused.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < NUM_BOOSTS; i++)
		{
			if (_activeTimeLeft[i] > 0.0f)
			{
				_activeTimeLeft[i] -= Time.deltaTime;
				if (_activeTimeLeft[i] <= 0.0f)
				{
					_activeTimeLeft[i] = 0.0f;
					_coolDownLeft[i] = _boosts[i]._coolDown;
					ApplyEffect((EBoostType)i, false);
				}
			}
			else if (_coolDownLeft[i] > 0.0f)
			{
				_coolDownLeft[i] = Mathf.Max(0.0f, _coolDownLeft[i] - Time.deltaTime);
			}
		}
	}

	#endregion

	#region Notifications

	/// <summary>
	/// A mission starts with no boost active or cooling down.
	/// </summary>
	public void OnLevelStart()
	{
		for (int i = 0; i < NUM_BOOSTS; i++)
		{
			_activeTimeLeft[i] = 0.0f;
			_coolDownLeft[i] = 0.0f;
		}
	}

	public void OnPlayerLevelChanged()
	{
		UnlockBoostsOfPlayerLevel(true);
	}

	/// <summary>
	/// Takes the unlocked boosts and their levels from the loaded boost inventory, then unlocks, quietly,
	/// those that the loaded player level has reached.
	/// </summary>
	public void OnPlayerDataLoaded()
	{
		playerProgressionFacade ppf = playerProgressionFacade.Instance;
		for (int i = 0; i < NUM_BOOSTS; i++)
		{
			int inventory = ppf.getBoostInventory(i);
			_unlocked[i] = inventory > 0;
			_upgradeLevels[i] = Mathf.Max(1, inventory);
		}
		UnlockBoostsOfPlayerLevel(false);
	}

	public void OnPlayerLevelsDataChanged()
	{
		UnlockBoostsOfPlayerLevel(true);
	}

	#endregion

	#region Upgrades

	/// <summary>
	/// An empty boost slot (NUM_BOOST_TYPES) has no level: it reads 0 and takes none.
	/// </summary>
	public int GetBoostUpgradeLevel(EBoostType bt)
	{
		return bt < EBoostType.NUM_BOOST_TYPES ? _upgradeLevels[(int)bt] : 0;
	}

	public void SetBoostUpgradeLevel(EBoostType bt, int level)
	{
		if (bt < EBoostType.NUM_BOOST_TYPES)
			_upgradeLevels[(int)bt] = Mathf.Clamp(level, 1, MAX_UPGRADE_LEVEL);
	}

	public void IncrementBoostUpgradeLevel(EBoostType bt)
	{
		SetBoostUpgradeLevel(bt, _upgradeLevels[(int)bt] + 1);
	}

	#endregion

	#region Unlocking

	public int GetLevelRequired(EBoostType bt)
	{
		return _boosts[(int)bt]._levelRequired;
	}

	public bool IsBoostUnlocked(EBoostType bt)
	{
		return _unlocked[(int)bt];
	}

	public void SetBoostUnlocked(EBoostType bt, bool unlocked)
	{
		_unlocked[(int)bt] = unlocked;
	}

	/// <summary>
	/// Unlocks the boost at upgrade level 1 or above and puts it in the player's boost inventory,
	/// marked as bought with moolah or not.
	/// </summary>
	public void UnlockBoost(EBoostType bt, bool isBoughtWithMoolah)
	{
		int i = (int)bt;
		_unlocked[i] = true;
		_upgradeLevels[i] = Mathf.Max(1, _upgradeLevels[i]);
		playerProgressionFacade.Instance.setBoostInventory(i, _upgradeLevels[i]);
		playerProgressionFacade.Instance.setBoostMoolahInventory(i, isBoughtWithMoolah);
		Debug.Log(LOG_TAG + "Unlocked " + bt);

		if (_pOnBoostUnlocked != null)
		{
			_pOnBoostUnlocked(bt);
		}
	}

	private void UnlockBoostsOfPlayerLevel(bool isTelling)
	{
		playerProgressionFacade ppf = playerProgressionFacade.Instance;
		for (int i = 0; ppf != null && i < NUM_BOOSTS; i++)
		{
			if (!_unlocked[i] && _boosts[i]._levelRequired <= ppf._pPlayerLevel)
			{
				if (isTelling)
				{
					UnlockBoost((EBoostType)i, false);
				}
				else
				{
					_unlocked[i] = true;
					ppf.setBoostInventory(i, _upgradeLevels[i]);
				}
			}
		}
	}

	#endregion

	#region Costs

	public float GetBoostCostUnlockPremiumCurrency(EBoostType bt)
	{
		return _boosts[(int)bt]._unlockCost;
	}

	/// <summary>
	/// The price of the next upgrade: the first one's, and a step more for each level above 1.
	/// </summary>
	public float GetBoostCostUpgradeGameCurrency(EBoostType bt)
	{
		BoostData data = _boosts[(int)bt];
		return data._upgradeCost + data._upgradeCostPerLevel * (_upgradeLevels[(int)bt] - 1);
	}

	/// <summary>
	/// A use costs cow bells, or moolah if the boost is still cooling down; true when the player has
	/// that much.
	/// </summary>
	public bool CanAffordBoostUsage(EBoostType bt, bool wasCoolingDown, out bool isPremium, out int cost)
	{
		BoostData data = _boosts[(int)bt];
		isPremium = wasCoolingDown;
		cost = wasCoolingDown ? data._useCostCoolingDown : data._useCost;
		playerProgressionFacade ppf = playerProgressionFacade.Instance;
		return cost <= (isPremium ? ppf._pPlayerPremiumCurrency : ppf._pPlayerCowBells);
	}

	public bool CanAffordBoostUsage(EBoostType bt, out bool isPremium, out int cost)
	{
		return CanAffordBoostUsage(bt, IsBoostCoolingDown(bt), out isPremium, out cost);
	}

	#endregion

	#region Use

	public bool IsBoostActive(EBoostType bt)
	{
		return bt < EBoostType.NUM_BOOST_TYPES && _activeTimeLeft[(int)bt] > 0.0f;
	}

	public bool IsBoostCoolingDown(EBoostType bt)
	{
		return bt < EBoostType.NUM_BOOST_TYPES && _coolDownLeft[(int)bt] > 0.0f;
	}

	public bool CanBoostBeActivated(EBoostType bt)
	{
		return bt < EBoostType.NUM_BOOST_TYPES && _unlocked[(int)bt] && !IsBoostActive(bt);
	}

	/// <summary>
	/// The part of the cool-down still to run, from 1 when it starts to 0.
	/// </summary>
	public float GetNormalizedCoolDownTimeRemaining(EBoostType bt)
	{
		float coolDown = _boosts[(int)bt]._coolDown;
		return coolDown > 0.0f ? Mathf.Clamp01(_coolDownLeft[(int)bt] / coolDown) : 0.0f;
	}

	/// <summary>
	/// Activates the boost for its time (longer at higher upgrade levels) and tells the game, which
	/// charges the use when it is paid with currency. False when it cannot be activated or afforded.
	/// </summary>
	public bool TriggerBoost(EBoostType bt, bool isUseCurrency)
	{
		if (!CanBoostBeActivated(bt))
		{
			return false;
		}

		bool isPremium;
		int cost;
		bool wasCoolingDown = IsBoostCoolingDown(bt);
		if (isUseCurrency && !CanAffordBoostUsage(bt, wasCoolingDown, out isPremium, out cost))
		{
			return false;
		}

		int i = (int)bt;
		_coolDownLeft[i] = 0.0f;
		_activeTimeLeft[i] = _boosts[i]._duration + _boosts[i]._durationPerLevel * (_upgradeLevels[i] - 1);
		ApplyEffect(bt, true);
		GameplayEvents._pBoostTriggered.OnEvent(bt, wasCoolingDown, isUseCurrency);
		return true;
	}

	/// <summary>
	/// Adds the boost's changes to the mower (vortex radius, top speed, turn speed) while it is active,
	/// and its extra time to the mission when it starts.
	/// </summary>
	private void ApplyEffect(EBoostType bt, bool isStarting)
	{
		BoostData data = _boosts[(int)bt];
		float sign = isStarting ? 1.0f : -1.0f;
		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null)
		{
			mower._pVortexRadius += sign * data._vortexRadius;

			float topSpeed, accelSpeed, turnSpeed, turnRadius;
			mower.GetMowerPerformance(out topSpeed, out accelSpeed, out turnSpeed);
			mower.SetMowerPerformance(topSpeed + sign * data._topSpeed, accelSpeed, turnSpeed);
			mower.GetMowerHandling(out turnSpeed, out turnRadius);
			mower.SetMowerHandling(turnSpeed + sign * data._turnSpeed, turnRadius);
		}

		MissionManager missions = MissionManager._pInstance;
		if (isStarting && missions != null && missions._pCurrentSession != null)
		{
			missions._pCurrentSession._pTimeRemaining += data._extraTime;
		}
	}

	#endregion

	#region Text

	public string GetBoostName(EBoostType bt)
	{
		return LocalisationFacade.Instance.GetString("Boosts." + bt + ".Name");
	}

	public string GetBoostDescription(EBoostType bt)
	{
		return LocalisationFacade.Instance.GetString("Boosts." + bt + ".Description");
	}

	#endregion

	private void ReadBoostData()
	{
		for (int i = 0; i < NUM_BOOSTS; i++)
		{
			_boosts[i] = new BoostData();
			_upgradeLevels[i] = 1;
		}

		JsonData boosts = JsonLoader.data(BOOSTS_RESOURCE).TryGet("boosts", JsonType.Array);
		for (int i = 0; boosts != null && i < boosts.Count; i++)
		{
			EBoostType bt = GlobalDefines.GetBoostTypeFromString(boosts[i].TryGetString("type", null));
			if (bt == EBoostType.NUM_BOOST_TYPES)
			{
				Debug.LogWarning(LOG_TAG + "Unknown boost in entry " + i);
				continue;
			}
			JsonData entry = boosts[i];
			BoostData data = _boosts[(int)bt];
			data._levelRequired = entry.TryGetInt("levelRequired", 0);
			data._unlockCost = (float)entry.TryGetDouble("unlockCost", 0.0);
			data._upgradeCost = (float)entry.TryGetDouble("upgradeCost", 0.0);
			data._upgradeCostPerLevel = (float)entry.TryGetDouble("upgradeCostPerLevel", 0.0);
			data._useCost = entry.TryGetInt("useCost", 0);
			data._useCostCoolingDown = entry.TryGetInt("useCostCoolingDown", 0);
			data._duration = (float)entry.TryGetDouble("duration", 0.0);
			data._durationPerLevel = (float)entry.TryGetDouble("durationPerLevel", 0.0);
			data._coolDown = (float)entry.TryGetDouble("coolDown", 0.0);
			data._vortexRadius = (float)entry.TryGetDouble("vortexRadius", 0.0);
			data._topSpeed = (float)entry.TryGetDouble("topSpeed", 0.0);
			data._turnSpeed = (float)entry.TryGetDouble("turnSpeed", 0.0);
			data._extraTime = (float)entry.TryGetDouble("extraTime", 0.0);
		}
	}
}
