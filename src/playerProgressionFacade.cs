using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using LitJson;

/// <summary>
/// Serves IPlayerLevelSource by forwarding to _pPlayerLevel and _pPlayerXP; the nested classes
/// below are the in-memory shapes of what is saved and loaded.
/// </summary>
public class playerProgressionFacade : InitialisationObject, IPlayerLevelSource
{
	#region Data Structs
	/// <summary>
	/// Consumable inventory owned by this facade: loaded in LoadLocalPlayerData, embedded as
	/// "gameChangers" in the database blob, restored from it in parseSerializedDataBaseData and
	/// emptied by ClearInternalData.
	/// </summary>
	public consumableInventory _ci = new consumableInventory();
	
	public class playerAccountInfo
	{
		public string _playerName;
		public string _faceBookID;
	}
	public class playerFriends
	{
		playerAccountInfo[] _playerFriends;
		
	}
	
	/// <summary>
	/// _totalXP grows only in playerGainXP, by the XP threshold of each level gained, not by every
	/// point earned.
	/// </summary>
	public class playerLifeTimeInfo
	{
		public int _totalXP;
		public int _totalPlays;
		public TimeSpan _totalTime;
	}
	
	/// <summary>
	/// Per-goal record for a boost goal; _uid matches MissionGoal._pUid and is how every setter and
	/// getter finds the entry. Unlike the other goal records it carries no count.
	/// </summary>
	public class boostStats
	{
		public int _uid;
		public string _boostType;
		public bool _achieved;
		public bool _timedGoal;
		public bool _Rewarded;
		
		public boostStats (string bType, int uid)
		{
			_uid = uid;
			_achieved = false;
			_timedGoal = false;
			_Rewarded = false;
			_boostType = bType;
		}
		
		/// <summary>
		/// Field-by-field copy so a cloned MissionStats never shares goal objects with its source;
		/// a change to the copy leaves the original untouched.
		/// </summary>
		public boostStats Clone ()
		{
			var clone = new boostStats (_boostType, _uid);
			clone._achieved = _achieved;
			clone._timedGoal = _timedGoal;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	public class comboStats
	{
		public int _uid;
		public int _comboAmount;
		public bool _achieved;
		public bool _timedGoal;
		public bool _Rewarded;
		
		public comboStats (int uid)
		{
			_uid = uid;
			_comboAmount = 0;
			_achieved = false;
			_timedGoal = false;
			_Rewarded = false;
		}
		
		public comboStats Clone ()
		{
			var clone = new comboStats (_uid);
			clone._comboAmount = _comboAmount;
			clone._achieved = _achieved;
			clone._timedGoal = _timedGoal;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	public class collectStats
	{
		public int _uid;
		public int _collectedAmount;
		public bool _achieved;
		public bool _timedGoal;
		public bool _Rewarded;

		public collectStats (int uid)
		{
			_uid = uid;
			_collectedAmount = 0;
			_achieved = false;
			_timedGoal = false;
			_Rewarded = false;
		}
		
		public collectStats Clone ()
		{
			var clone = new collectStats (_uid);
			clone._collectedAmount = _collectedAmount;
			clone._achieved = _achieved;
			clone._timedGoal = _timedGoal;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	public class destroyStats
	{
		public int _uid;
		public string _destroyedType;
		public int _destroyedAmount;
		public bool _achieved;
		public bool _timedGoal;
		public bool _Rewarded;
		public destroyStats (string dType, int uid)
		{
			_uid = uid;
			_destroyedType = dType;
			_destroyedAmount = 0;
			_achieved = false;
			_timedGoal = false;
			_Rewarded = false;
		}
		
		public destroyStats Clone ()
		{
			var clone = new destroyStats (_destroyedType, _uid);
			clone._destroyedAmount = _destroyedAmount;
			clone._achieved = _achieved;
			clone._timedGoal = _timedGoal;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	public class pointsStats
	{
		public int _uid;
		public int _points;
		public bool _achieved;
		public bool _timedGoal;
		public bool _Rewarded;
		
		public pointsStats (int uid)
		{
			_uid = uid;
			_points = 0;
			_achieved = false;
			_timedGoal = false;
			_Rewarded = false;
		}
		
		public pointsStats Clone ()
		{
			var clone = new pointsStats (_uid);
			clone._points = _points;
			clone._achieved = _achieved;
			clone._timedGoal = _timedGoal;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	/// <summary>
	/// The only goal record without _timedGoal, so setMowedGoal has nowhere to store its timedGoal
	/// argument.
	/// </summary>
	public class mowStats
	{
		public int _uid;
		public int _mowedAmount;
		public bool _achieved;
		public bool _Rewarded;
		
		public mowStats (int uid)
		{
			_uid = uid;
			_mowedAmount = 0;
			_achieved = false;
			_Rewarded = false;
		}
		
		public mowStats Clone ()
		{
			var clone = new mowStats (_uid);
			clone._mowedAmount = _mowedAmount;
			clone._achieved = _achieved;
			clone._Rewarded = _Rewarded;
			return clone;
		}
	}
	
	/// <summary>
	/// Progress for one mission in progression order. Each goal-type list takes its order and
	/// length from InitMissionStats, and ApplySessionToExistingStats and LoadMissionData pair
	/// entries by list position, so session, saved and loaded data for one mission must keep the
	/// same shape.
	/// </summary>
	public class MissionStats
	{
		public int _missionIndex;
		public string _missionName;
		public List<collectStats> _collectedGoals;
		public List<destroyStats> _destroyedGoals;
		public List<mowStats> _mowGoals;
		public List<pointsStats> _pointGoals;
		public List<comboStats> _comboGoals;
		public List<boostStats> _boostGoals;
		public bool _mainGoal;
		public bool _Rewarded;
		public float _highScore;
		public bool _unlocked;
		public bool _proMedal;
		
		public MissionStats ()
		{
			_collectedGoals = new List<collectStats> ();
			_destroyedGoals = new List<destroyStats> ();
			_mowGoals = new List<mowStats> ();
			_pointGoals = new List<pointsStats> ();
			_comboGoals = new List<comboStats> ();
			_boostGoals = new List<boostStats> ();
			_mainGoal = false;
			_highScore = 0;
			_Rewarded = false;
			_unlocked = false;
			_proMedal = false;
		}
		
		/// <summary>
		/// Deep copy that chains to the default constructor for empty lists, then clones every
		/// goal. Among the mission-level fields only index and name are copied; _mainGoal,
		/// _highScore, _Rewarded, _unlocked and _proMedal keep the defaults set there.
		/// </summary>
		public MissionStats (MissionStats m) : this ()
		{
			_missionIndex = m._missionIndex;
			_missionName = m._missionName;
			foreach (var c in m._collectedGoals) {
				_collectedGoals.Add (c.Clone ());
			}
			foreach (var c in m._destroyedGoals) {
				_destroyedGoals.Add (c.Clone ());
			}
			foreach (var c in m._mowGoals) {
				_mowGoals.Add (c.Clone ());
			}
			foreach (var c in m._pointGoals) {
				_pointGoals.Add (c.Clone ());
			}
			foreach (var c in m._comboGoals) {
				_comboGoals.Add (c.Clone ());
			}
			foreach (var c in m._boostGoals) {
				_boostGoals.Add (c.Clone ());
			}
		}

		/// <summary>
		/// Builds a same-shaped MissionStats whose goals keep only uid, plus destroyed or boost
		/// type, with zero amounts and all flags false. Example: saved stats with two mow goals and
		/// one points goal yield two zeroed mowStats and one zeroed pointsStats in the same order,
		/// so a new attempt starts blank but still lines up index by index with the saved copy.
		/// </summary>
		public MissionStats CreateEmpty()
		{
			var clone = new MissionStats();
			clone._missionIndex = this._missionIndex;
			clone._missionName = this._missionName;
			foreach (collectStats goal in _collectedGoals)
			{
				clone._collectedGoals.Add(new collectStats(goal._uid));
			}
			foreach (destroyStats goal in _destroyedGoals)
			{
				clone._destroyedGoals.Add(new destroyStats(goal._destroyedType, goal._uid));
			}
			foreach (mowStats goal in _mowGoals)
			{
				clone._mowGoals.Add(new mowStats(goal._uid));
			}
			foreach (pointsStats goal in _pointGoals)
			{
				clone._pointGoals.Add(new pointsStats(goal._uid));
			}
			foreach (comboStats goal in _comboGoals)
			{
				clone._comboGoals.Add(new comboStats(goal._uid));
			}
			foreach (boostStats goal in _boostGoals)
			{
				clone._boostGoals.Add(new boostStats(goal._boostType, goal._uid));
			}
			return clone;
		}

		public override string ToString()
		{
			return base.ToString();
		}
	}
	
	public class playerDLC
	{
	}
	
	/// <summary>
	/// Root of the in-memory save. The mission list is private so it can only grow one index at a
	/// time through AddMissionStats.
	/// </summary>
	public class progressData
	{
		//meta
		public playerAccountInfo _accountInfo;
		public playerLifeTimeInfo _lifeTimeStats;
		
		//progress - used to get from PP
		public playerGameInfo _playerStats;
		
		//session
		public MissionStats _currentMissionStats;
		private List<MissionStats> _missionStats = new List<MissionStats>();

		public void AddMissionStats(int missionIndex, MissionStats missionStats)
		{
			// Keeps list position equal to mission index: with 3 entries only missionIndex 3 is
			// accepted. If one index is never added (InitMissionStats(3) returning early, say),
			// Count stays 3 and every later index is rejected as well, so GetMissionStats returns
			// null from 3 onward.
			if (_missionStats.Count != missionIndex)
			{
				Debug.LogError("[progressData.AddMissionStats] Unexpected missions index '" + missionIndex + "'; "
					           + "expected '" + _missionStats.Count + "'");
				return;
			}
			_missionStats.Add(missionStats);
		}

		public MissionStats GetMissionStats(int missionIndex)
		{
			// Out-of-range and negative indexes give null instead of throwing.
			return (0 <= missionIndex && missionIndex < _missionStats.Count ? _missionStats[missionIndex] : null);
		}

		public void clearMissionStatsList()
		{
			_missionStats.Clear();
		}
	}

	/// <summary>
	/// A struct held by value inside progressData; code writes through
	/// _playerProgress._playerStats.field, which changes the stored copy because progressData is a
	/// class. Copying the struct to a local and changing it would leave the stored values alone,
	/// though the two arrays are still shared references.
	/// </summary>
	public struct playerGameInfo
	{
		public int _playerLevel;
		public int _playerXP;
		public int _inGameCurrency;
		public int _progressionCurrency;
		
		public int _premiumCurrency;
		public int _inviteCount;
		public int _shareCount;
		public int _purchaseCount;
		public int _tutorialLevel;
		public int[] _boostInventory;
		public bool _hasLiked;
		public bool _hasFollowed;
		public bool _hasRemovedAds;
		public bool[] _boostInventoryMoolah;
	}
	#endregion
	
	#region init
	/// <summary>
	/// Set by the first Awake and cleared in OnDestroy only by the instance that holds it.
	/// </summary>
	static playerProgressionFacade _instance = null;
	
	public static playerProgressionFacade Instance {
		get { return _instance; }
	}

	/// <summary>
	/// Explicit interface members forward to the public properties, so the interface sees the same
	/// values as other callers.
	/// </summary>
	int IPlayerLevelSource._pPlayerLevel {
		get { return _pPlayerLevel; }
	}

	int IPlayerLevelSource._pPlayerXP {
		get { return _pPlayerXP; }
	}
	
	[SerializeField]
	public string debugString;

	/// <summary>
	/// Only the first instance becomes the singleton. Every instance still resets its data and
	/// subscribes to the global events, until it is destroyed.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		
		// Later instances do not replace the singleton but still run the rest of Awake and get
		// their own subscriptions.
		if (_instance == null) {
			_instance = this;
			this._initialised = false;
		}
		
		// Runs before the subscriptions below, so the currency and boost callbacks always find
		// _playerProgress and its boost arrays allocated for this instance.
		resetPlayerData ();
		
		_runSessionFacebookShareCowbellRewardCounter = 0;
		_runSessionFacebookInviteCowbellRewardCounter = 0;
		_currentState = InitialisationState.INITIALISING;
		// Each += here has a matching -= in OnDestroy; a subscription added here without its
		// removal there would keep a destroyed instance receiving events.
		GameplayEvents._pPremiumCurrencyAwarded._pCallbacks += awardPremiumCurrencyCallBack;
		GameplayEvents._pGameCurrencyAwarded._pCallbacks += awardInGameCurrencyCallBack;
		GameplayEvents._pBoostTriggered._pCallbacks += OnBoostTriggered;
		DatabaseManager._pOnLoginStatusChanged += OnLoginStatusChanged;
		DatabaseManager._pOnFailedLoggedInRequest += OnFailedLoggedInDatabaseRequest;
		// Each change of current mission rebuilds the blank session copy through
		// RefreshCurrentMissionStats.
		GameDefines.GlobalDefines._pOnSetCurrentMission += RefreshCurrentMissionStats;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		if (_instance == this) {
			_instance = null;
		}
		GameplayEvents._pPremiumCurrencyAwarded._pCallbacks -= awardPremiumCurrencyCallBack;
		GameplayEvents._pGameCurrencyAwarded._pCallbacks -= awardInGameCurrencyCallBack;
		GameplayEvents._pBoostTriggered._pCallbacks -= OnBoostTriggered;
		DatabaseManager._pOnLoginStatusChanged -= OnLoginStatusChanged;
		DatabaseManager._pOnFailedLoggedInRequest -= OnFailedLoggedInDatabaseRequest;
		GameDefines.GlobalDefines._pOnSetCurrentMission -= RefreshCurrentMissionStats;
	}
	
	/// <summary>
	/// Zone data is set up before LoadLocalData because InitMissionStats reads mission definitions
	/// and progression order from GameDefines.GlobalDefines. The state is set to FINISHED
	/// synchronously once loading returns.
	/// </summary>
	public override void startInitialising ()
	{
		GameDefines.GlobalDefines.SetUpZoneData ();
		
		LoadLocalData ();
		
		_currentState = InitialisationState.FINISHED;
	}
	
	/// <summary>
	/// Replaces the whole progressData, which also discards every MissionStats and the session
	/// copy. Boost arrays are sized NUM_BOOST_TYPES so both boost inventories can be indexed
	/// directly by (int)EBoostType.
	/// </summary>
	public void resetPlayerData ()
	{
		_playerProgress = new progressData ();
		
		_playerProgress._accountInfo = new playerAccountInfo ();
		_playerProgress._playerStats = new playerGameInfo ();
		_playerProgress._playerStats._boostInventory = new int[(int)GameDefines.EBoostType.NUM_BOOST_TYPES];
		_playerProgress._playerStats._boostInventoryMoolah = new bool[(int)GameDefines.EBoostType.NUM_BOOST_TYPES];
		
		_playerProgress._lifeTimeStats = new playerLifeTimeInfo ();

		_playerProgress._playerStats._playerLevel = 0;
		_playerProgress._playerStats._inGameCurrency = 0; // all new players will start with 0 cowbells or old game player stats
		
		_playerProgress._playerStats._playerXP = 0;
		_playerProgress._playerStats._premiumCurrency = 0; // all new players will start with 0 premium currency
		_playerProgress._playerStats._progressionCurrency = 0; // all new players will start with 0 keys or old game player stats
		_playerProgress._playerStats._inviteCount = 0;
		_playerProgress._playerStats._shareCount = 0;
		_playerProgress._playerStats._purchaseCount = 0;
		_playerProgress._playerStats._hasLiked = false;
		_playerProgress._playerStats._hasFollowed = false;
		// These go through property setters, so a reset also calls AdFacade.SetAdsDisabled(false)
		// and pushes TUTORIAL_LEVEL 0 to FlowFacade.
		_pHasRemovedAds = false;
		_pTutorialLevel = 0;
		
		_playerProgress._accountInfo._playerName="defaultPlayer";
		_playerProgress._accountInfo._faceBookID="10101010";
		
		_playerProgress._lifeTimeStats._totalPlays = 1;
		_playerProgress._lifeTimeStats._totalTime = new TimeSpan (0, 0, 0, 0);
		_playerProgress._lifeTimeStats._totalXP = 0;
		
	}
	
	
	/// <summary>
	/// Writes each mission in progression order to its own PlayerPrefs key; a mission without stats
	/// is logged and skipped rather than written.
	/// </summary>
	public void saveAllLocalMissionData()
	{
		int maxMissionIndex = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i = 0; i < maxMissionIndex; i++)
		{
			MissionStats ms = getMissionStats(i);
			if (ms == null)
			{
				Debug.LogError("[PPF.LoadMissionSaveData] Null mission stats for mission index " + i);
				continue;
			}

			SaveMissionLocal(i);
		}
	}

	/// <summary>
	/// On a first run no player key exists, so the defaults from resetPlayerData are serialized and
	/// stored first; LoadLocalPlayerData then reads them back, giving new and returning players the
	/// same load path.
	/// </summary>
	public void LoadLocalData()
	{
		if (!PlayerPrefsFacade.HasKey(GameDefines.GlobalDefines._prePend + PLAYER_KEY))
		{
			PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + PLAYER_KEY, SerializePlayerData());
		}
		LoadLocalPlayerData();

		LoadLocalMissionData();
	}


	/// <summary>
	/// Rebuilds the mission list from definitions. The cache is cleared as well because it may
	/// still reference a MissionStats from the discarded list.
	/// </summary>
	private void InitMissionStats()
	{
		_playerProgress.clearMissionStatsList();
		ClearMissionStatsCache();
		int maxMissionIndex = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i = 0; i < maxMissionIndex; i++)
		{
			InitMissionStats(i);
		}
	}

	/// <summary>
	/// Builds blank stats for one progression index by following index to zone and mission id, then
	/// to that mission's position in the zone's mission JSON, then to a MissionDefinition. Any
	/// missing link logs an error and adds nothing, which also blocks all later indexes in
	/// AddMissionStats.
	/// </summary>
	private void InitMissionStats(int missionIndex)
	{
		var progressData = GameDefines.GlobalDefines.GetZoneAndMissionAtProgressionOrderIndex(missionIndex);
		if (progressData == null)
		{
			Debug.LogError("[PPF.InitMissionSaveData] No progress data for mission index '" + missionIndex + "'");
			return;
		}

		var zoneData = GameDefines.GlobalDefines.GetZoneData(progressData.zoneIndex);
		if (zoneData == null)
		{
			Debug.LogError("[PPF.InitMissionSaveData] No zone data for zone index '" + progressData.zoneIndex + "'");
			return;
		}

		int zoneMissionIndex = zoneData.GetMissionIndex(progressData.missionId);
		if (zoneMissionIndex < 0)
		{
			Debug.LogError("[PPF.InitMissionSaveData] No zone-mission data for mission id '" + progressData.missionId + "'");
			return;
		}

		JsonData jsonData = zoneData._missionJson;
		if (jsonData == null)
		{
			Debug.LogError("[PPF.InitMissionSaveData] No mission json data in zone data");
			return;
		}
		
		// A MissionDefinition is filled from the JSON element at zoneMissionIndex; only its name
		// and goal list are used here.
		var mDef = MissionDefinition.CreateInstance(null);
		ConfigData.ReadConfig(mDef, jsonData[zoneMissionIndex]);
		
		List<MissionGoal> goalList = mDef._pGoalList;
		
		MissionStats missStats = new MissionStats ();
		
		missStats._missionName = mDef._pMissionName;
		missStats._missionIndex = missionIndex;
		missStats._mainGoal = false;
		missStats._Rewarded = false;
		
		missStats._highScore = 0;
		missStats._unlocked = false;
		missStats._proMedal = false;
		
		// Each list follows the definition's goal order within its type: goals [Mow uid 4, Points
		// uid 7, Mow uid 9] give _mowGoals [4, 9] and _pointGoals [7]. Goal types not listed in
		// the switch add nothing.
		for (int i=0; i<goalList.Count; i++) {
			switch (goalList [i]._pType) {
			case EMissionGoal.Collect:
				{
					MissionGoal_Collect collect = ((MissionGoal_Collect)goalList [i]);
					missStats._collectedGoals.Add (new collectStats (collect._pUid));
				}
				break;
			case EMissionGoal.Destroy:
				{
					MissionGoal_Destroy destroy = ((MissionGoal_Destroy)goalList [i]);
					missStats._destroyedGoals.Add (new destroyStats (destroy.getItemName (), destroy._pUid));
				}
				break;
			case EMissionGoal.Mow:
				{
					MissionGoal_Mow mow = ((MissionGoal_Mow)goalList [i]);
					missStats._mowGoals.Add (new mowStats (mow._pUid));
				}
				break;
			case EMissionGoal.Points:
				{
					MissionGoal_Points points = ((MissionGoal_Points)goalList [i]);
					missStats._pointGoals.Add (new pointsStats (points._pUid));
				}
				break;
			case EMissionGoal.Combo:
				{
					MissionGoal_Combo combo = ((MissionGoal_Combo)goalList [i]);
					missStats._comboGoals.Add (new comboStats (combo._pUid));
				}
				break;
			case EMissionGoal.Boost:
				{
					MissionGoal_Boost boost = ((MissionGoal_Boost)goalList [i]);
					missStats._boostGoals.Add (new boostStats (boost.getBoostType (), boost._pUid));
				}
				break;
			default:
				break;
			}
		}
		
		_playerProgress.AddMissionStats(missionIndex, missStats);
	}

	/// <summary>
	/// Starts from fresh blank stats and overlays each mission's saved JSON. A missing key is
	/// created with an empty string, which LoadLocalMissionData(key, ms) later treats as no data,
	/// leaving the blank stats.
	/// </summary>
	private void LoadLocalMissionData()
	{
	
		InitMissionStats ();
		int maxMissionIndex = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i = 0; i < maxMissionIndex; i++)
		{
			MissionStats ms = getMissionStats(i);
			if (ms == null)
			{
				Debug.LogError("[PPF.LoadMissionSaveData] Null mission stats for mission index " + i);
				continue;
			}
			var playerPrefsKey = GetPlayerPrefsKeyForMission(i);

			if (!PlayerPrefsFacade.HasKey(GameDefines.GlobalDefines._prePend + playerPrefsKey))
			{
				PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + playerPrefsKey, string.Empty);
			}
			else
			{
				LoadLocalMissionData(playerPrefsKey, ms);
			}
		}
	}
	
	/// <summary>
	/// Adds xp and levels up while the total exceeds the current level's requirement, carrying the
	/// remainder. Example: requirement 100, XP 80, gain 50 gives 130 &gt; 100, so level +1,
	/// _totalXP +100 and XP 30; the recursive call with 0 then tests 30 against the new level's
	/// requirement. Reaching exactly the requirement does not level up because the test is strictly
	/// greater. Returns true when at least one level was gained; Screen_ResourceBar.Instance must
	/// exist on both paths.
	/// </summary>
	public bool playerGainXP (int xp)
	{
		int nextLevelXP = xpForNextLevel ();
		
		int currXP = _playerProgress._playerStats._playerXP;
		currXP += xp;
		if (currXP>nextLevelXP) {
			_playerProgress._lifeTimeStats._totalXP += nextLevelXP;
			_pPlayerLevel++;
			currXP -= nextLevelXP;
			
			_playerProgress._playerStats._playerXP = currXP;
			
			Screen_ResourceBar.Instance.Refresh ();
			
			playerGainXP (0);	//; check if another levelup is still needed.
			
			return true;
		} else {
			_playerProgress._playerStats._playerXP = currXP;
			Screen_ResourceBar.Instance.Refresh ();
			return false;
		}
	}

	/// <summary>
	/// Clamps the result to 0..25 and sets it through the property so level listeners run. Example:
	/// level 24 with delta +5 becomes 25; level 2 with delta -5 becomes 0.
	/// </summary>
	public void DebugChangePlayerLevel(int delta)
	{
		_pPlayerLevel = Mathf.Clamp(_pPlayerLevel + delta, 0, 25);
	}

	/// <summary>
	/// Called only from the _pPlayerLevel setter after the value actually changes; each listener is
	/// notified only if it currently exists.
	/// </summary>
	private void OnPlayerLevelChanged()
	{
		if (ManagerBoost._pExists)
		{
			ManagerBoost._pInstance.OnPlayerLevelChanged();
		}
		if (Screen_BoostSelect.Instance != null)
		{
			Screen_BoostSelect.Instance.OnPlayerLevelChanged();
		}
	}
	
	/// <summary>
	/// Every assignment also sets flow condition WAS_REWARDED_FOR_LOGIN: true for any positive
	/// amount, false for zero or below.
	/// </summary>
	public int _pMoolahRewardedForLogin { get { return _moolahRewardedForLogin; } private set { _moolahRewardedForLogin = value; if (_moolahRewardedForLogin > 0) { FlowFacade.SetFlowCondition("WAS_REWARDED_FOR_LOGIN", true); } else { FlowFacade.SetFlowCondition("WAS_REWARDED_FOR_LOGIN", false); } } }
	#endregion
	
	#region getters

	/// <summary>
	/// Null when no MissionManager instance exists, so SaveCurrentMission can test both in sequence
	/// without throwing.
	/// </summary>
	public MissionSession _pSession
	{
		get
		{
			if (_pMissionManager == null)
			{
				return null;
			}
			return _pMissionManager._pCurrentSession;
		}
	}

	public MissionManager _pMissionManager
	{
		get { return MissionManager._pInstance; }
	}
	
	/// <summary>
	/// Static so any level can be shown. Example: 50 XP of a 200 requirement gives 0.25, and 250 of
	/// 200 clamps to 1.
	/// </summary>
	public static float GetPlayerXPFraction (int playerLevel, int playerXP)
	{
		//start with just level 1 xp values
		return Mathf.Clamp01 ((float) playerXP / (float) xpForNextLevel (playerLevel));
	}
	
	#endregion
	
	#region mission progress
	/// <summary>
	/// Merges a finished session into the saved stats only when the session's main goal is set;
	/// otherwise nothing changes and false tells SaveCurrentMission to write nothing. Flags only
	/// ever turn on and amounts keep the larger value. Goal lists are walked by the saved list's
	/// count and read from the session list at the same position, so both must have the same shape,
	/// which CreateEmpty provides for the session copy.
	/// </summary>
	private bool ApplySessionToExistingStats (MissionStats sessionStats, MissionStats existingStats)
	{
		//need to make sure that any existing high values are carried over
		
		if (sessionStats._mainGoal) {
			existingStats._mainGoal = sessionStats._mainGoal;
			existingStats._missionIndex = sessionStats._missionIndex;
			existingStats._missionName = sessionStats._missionName;
			if (sessionStats._Rewarded) {
				existingStats._Rewarded = true;
			}
			if (sessionStats._unlocked){
				existingStats._unlocked = true;
			}
			// Fires the new-medal event only on the first change to true; later PRO results see
			// the saved flag already set and stay silent.
			if (sessionStats._proMedal && !existingStats._proMedal) {
				// detect first time PRO medal earned
				GameplayEvents._pMissionOnNewProMedal.OnEvent();
				existingStats._proMedal = true;
			}
			// Strictly greater, so an equal score keeps the old value and raises no event.
			// Example: saved 1200 and session 1500 stores 1500 and raises the event; session 1200
			// does nothing.
			if (sessionStats._highScore>existingStats._highScore){
				existingStats._highScore = sessionStats._highScore;
				GameplayEvents._pMissionHighScoreSaved.OnEvent();
			}
			
			//points goals
			for (int i = 0; i < existingStats._pointGoals.Count; i++) {
				// An achieved goal stays achieved even when this session missed it; only an
				// unachieved saved goal takes the session's value.
				if (!existingStats._pointGoals [i]._achieved) {
					existingStats._pointGoals [i]._achieved = sessionStats._pointGoals [i]._achieved;
				}
				existingStats._pointGoals [i]._uid = sessionStats._pointGoals [i]._uid;
				if (sessionStats._pointGoals [i]._Rewarded) {
					existingStats._pointGoals [i]._Rewarded = true;
				}
				if (existingStats._pointGoals [i]._points < sessionStats._pointGoals [i]._points) {
					existingStats._pointGoals [i]._points = sessionStats._pointGoals [i]._points;
				}
			}
			//mow goals
			for (int i = 0; i < existingStats._mowGoals.Count; i++) {
				if (!existingStats._mowGoals [i]._achieved){
					existingStats._mowGoals [i]._achieved = sessionStats._mowGoals [i]._achieved;
				}
				existingStats._mowGoals [i]._uid = sessionStats._mowGoals [i]._uid;
				if (sessionStats._mowGoals [i]._Rewarded) {
					existingStats._mowGoals [i]._Rewarded = true;
				}
				if (existingStats._mowGoals [i]._mowedAmount < sessionStats._mowGoals [i]._mowedAmount) {
					existingStats._mowGoals [i]._mowedAmount = sessionStats._mowGoals [i]._mowedAmount;
				}
			}
			//collect goals
			for (int i = 0; i < existingStats._collectedGoals.Count; i++) {
				if (!existingStats._collectedGoals [i]._achieved) {
					existingStats._collectedGoals [i]._achieved = sessionStats._collectedGoals [i]._achieved;
				}
				existingStats._collectedGoals [i]._uid = sessionStats._collectedGoals [i]._uid;
				if (sessionStats._collectedGoals [i]._Rewarded) {
					existingStats._collectedGoals [i]._Rewarded = true;
				}
				if (existingStats._collectedGoals [i]._collectedAmount < sessionStats._collectedGoals [i]._collectedAmount) {
					existingStats._collectedGoals [i]._collectedAmount = sessionStats._collectedGoals [i]._collectedAmount;
				}
			}
			//destroy goals
			for (int i = 0; i < existingStats._destroyedGoals.Count; i++) {
				if (!existingStats._destroyedGoals [i]._achieved) {
					existingStats._destroyedGoals [i]._achieved = sessionStats._destroyedGoals [i]._achieved;
				}
				existingStats._destroyedGoals [i]._uid = sessionStats._destroyedGoals [i]._uid;
				// Uid and destroyed type are copied from the session each time, so the saved entry
				// follows the current definition at that position.
				existingStats._destroyedGoals [i]._destroyedType = sessionStats._destroyedGoals [i]._destroyedType;
				if (sessionStats._destroyedGoals [i]._Rewarded) {
					existingStats._destroyedGoals [i]._Rewarded = true;
				}
				if (existingStats._destroyedGoals [i]._destroyedAmount < sessionStats._destroyedGoals [i]._destroyedAmount) {
					existingStats._destroyedGoals [i]._destroyedAmount = sessionStats._destroyedGoals [i]._destroyedAmount;
				}
			}
			//combo goals
			for (int i = 0; i < existingStats._comboGoals.Count; i++) {
				if (!existingStats._comboGoals [i]._achieved) {
					existingStats._comboGoals [i]._achieved = sessionStats._comboGoals [i]._achieved;
				}
				existingStats._comboGoals [i]._uid = sessionStats._comboGoals [i]._uid;
				if (sessionStats._comboGoals [i]._Rewarded) {
					existingStats._comboGoals [i]._Rewarded = true;
				}
				if (existingStats._comboGoals [i]._comboAmount < sessionStats._comboGoals [i]._comboAmount) {
					existingStats._comboGoals [i]._comboAmount = sessionStats._comboGoals [i]._comboAmount;
				}
			}
			//boost goals
			for (int i = 0; i < existingStats._boostGoals.Count; i++) {
				if (!existingStats._boostGoals [i]._achieved) {
					existingStats._boostGoals [i]._achieved = sessionStats._boostGoals [i]._achieved;
				}
				existingStats._boostGoals [i]._uid = sessionStats._boostGoals [i]._uid;
				existingStats._boostGoals [i]._boostType = sessionStats._boostGoals [i]._boostType;
				if (sessionStats._boostGoals [i]._Rewarded) {
					existingStats._boostGoals [i]._Rewarded = true;
				}
			}
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Uses the safe lookup so an out-of-range current index only logs. The session copy is shaped
	/// from the saved stats but starts blank, so an earlier attempt's amounts and flags never carry
	/// into the new one.
	/// </summary>
	private void RefreshCurrentMissionStats ()
	{
		MissionStats existing = getSavedMissionSessionStats (GameDefines.GlobalDefines._pCurrentMissionIndex, true);
		if (existing == null)
		{
			Debug.LogError("No missionstats progress data for index " + GameDefines.GlobalDefines._pCurrentMissionIndex);
			return;
		}
		_playerProgress._currentMissionStats = existing.CreateEmpty();
	}
	
	/// <summary>
	/// Null until RefreshCurrentMissionStats has run; the goal setters and setMainRewarded
	/// dereference it.
	/// </summary>
	public MissionStats getCurrentMissionSessionStats ()
	{
		
		return _playerProgress._currentMissionStats;
	}

	public MissionStats getSavedMissionSessionStats()
	{
		return getSavedMissionSessionStats(GameDefines.GlobalDefines._pCurrentMissionIndex);
	}

	/// <summary>
	/// One-entry cache of the last lookup, empty when null with index -1. It holds a reference into
	/// progressData's list, and InitMissionStats clears it when that list is rebuilt.
	/// </summary>
	private playerProgressionFacade.MissionStats _cachedMissionStats = null;
	private int _cachedMissionIndex = -1;

	/// <summary>
	/// The cache is consulted before the safe bounds checks, so a cached index returns at once.
	/// With safe false no checks run here, but GetMissionStats still returns null out of range. A
	/// null result is cached too, yet IsCachedMission treats a null entry as a miss, so the next
	/// call looks it up again.
	/// </summary>
	public MissionStats getSavedMissionSessionStats(int missionIndex, bool safe = false)
	{
		if (IsCachedMission(missionIndex))
		{
			return _cachedMissionStats;
		}

		if (safe)
		{
			if (_playerProgress == null)
			{
				return null;
			}
			if (missionIndex < 0)
			{
				return null;
			}
			if (missionIndex >= GameDefines.GlobalDefines._pNumElementsInProgressionOrder)
			{
				return null;
			}
		}

		var missionStats = _playerProgress.GetMissionStats(missionIndex);
		CacheMissionStats(missionStats, missionIndex);

		return missionStats;
	}

	/// <summary>
	/// Safe lookup: null player data, a negative index or one past the progression count gives null
	/// instead of reaching the list.
	/// </summary>
	public MissionStats getMissionStats(int missionIndex)
	{
		return getSavedMissionSessionStats(missionIndex, true);
	}
	
	#endregion
	
	#region misc / clear data	
	/// <summary>
	/// Clears all PlayerPrefs through the facade, then also runs the individual key deletes in
	/// clearPublicPrefs.
	/// </summary>
	public void clearPlayerData ()
	{
		PlayerPrefsFacade.DeleteAll ();
		clearPublicPrefs ();
	}
	
	/// <summary>
	/// Deletes the public (non-"lin_") entries: the player record, FUEL_KEY, the tutorial level,
	/// the other named entries and one key per mission in progression order.
	/// </summary>
	public void clearPublicPrefs ()
	{
		PlayerPrefsFacade.DeleteKey (PLAYER_KEY);
       

		PlayerPrefsFacade.DeleteKey (FUEL_KEY);
		PlayerPrefsFacade.DeleteKey ("drkey");
		PlayerPrefsFacade.DeleteKey ("bslots");
		PlayerPrefsFacade.DeleteKey ("coninv");
		PlayerPrefsFacade.DeleteKey (TUTORIAL_LEVEL);
		PlayerPrefsFacade.DeleteKey ("t3b1");
		PlayerPrefsFacade.DeleteKey ("t3shop");
		
		int maxCareer = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i=0; i<maxCareer; i++) {
			string missionKey = GetPlayerPrefsKeyForMission(i);
			PlayerPrefsFacade.DeleteKey (missionKey);
		}
	}
	
	/// <summary>
	/// Counterpart of clearPublicPrefs for the "lin_" copies made by copyPublicToLoggedinPrefs;
	/// "lin_tutlev" is "lin_" plus TUTORIAL_LEVEL.
	/// </summary>
	public void clearLoggedInPrefs ()
	{
		PlayerPrefsFacade.DeleteKey ("lin_" + PLAYER_KEY);
		PlayerPrefsFacade.DeleteKey ("lin_" + FUEL_KEY);
		PlayerPrefsFacade.DeleteKey ("lin_drkey");
		PlayerPrefsFacade.DeleteKey ("lin_bslots");
		PlayerPrefsFacade.DeleteKey ("lin_coninv");
		PlayerPrefsFacade.DeleteKey ("lin_tutlev");
		PlayerPrefsFacade.DeleteKey ("lin_t3b1");
		PlayerPrefsFacade.DeleteKey ("lin_t3shop");
		
		int maxCareer = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i=0; i<maxCareer; i++) {
			string missionKey = GetPlayerPrefsKeyForMission(i);
			PlayerPrefsFacade.DeleteKey ("lin_" + missionKey);
		}
		
	}
	
	/// <summary>
	/// Copies the public entries to "lin_"-prefixed keys. On a new-user login this runs after the
	/// online saves and right before clearPublicPrefs, so the public values must still be present
	/// when it runs. Mission entries are copied only when non-empty, so a mission never saved gets
	/// no "lin_" key.
	/// </summary>
	public void copyPublicToLoggedinPrefs ()
	{
		string playerSave = PlayerPrefsFacade.GetString (PLAYER_KEY);
		string fuelSave = PlayerPrefsFacade.GetString (FUEL_KEY);
		string drkeySave = PlayerPrefsFacade.GetString ("drkey");
		string bslotsSave = PlayerPrefsFacade.GetString ("bslots");
		string coninvSave = PlayerPrefsFacade.GetString ("coninv");
		
		PlayerPrefsFacade.SetString ("lin_" + PLAYER_KEY, playerSave);
		PlayerPrefsFacade.SetString ("lin_" + FUEL_KEY, fuelSave);
		PlayerPrefsFacade.SetString ("lin_drkey", drkeySave);
		PlayerPrefsFacade.SetString ("lin_bslots", bslotsSave);
		PlayerPrefsFacade.SetString ("lin_coninv", coninvSave);
		//tutorial(s)
		int tSave = PlayerPrefsFacade.GetInt (TUTORIAL_LEVEL);
		int t3Save1 = PlayerPrefsFacade.GetInt ("t3b1");
		int t3Save2 = PlayerPrefsFacade.GetInt ("t3shop");
		
		PlayerPrefsFacade.SetInt ("lin_tutlev", tSave);
		PlayerPrefsFacade.SetInt ("lin_t3b1", t3Save1);
		PlayerPrefsFacade.SetInt ("lin_t3shop", t3Save2);
		
		int maxCareer = GameDefines.GlobalDefines._pNumElementsInProgressionOrder;
		for (int i=0; i<maxCareer; i++) {
			string missionKey = GetPlayerPrefsKeyForMission(i);
			string missionSave = PlayerPrefsFacade.GetString (missionKey);
			if (missionSave != null && missionSave != string.Empty) {
				PlayerPrefsFacade.SetString ("lin_" + missionKey, missionSave);
			}
		}
		
	}
	
	#endregion
	
	#region Player Stats
	
	#region local currency management
	
	/// <summary>
	/// Adds through setCurrency, so a negative amount used as a cost cannot take a balance below
	/// zero: 30 cowbells with -50 leaves 0. Any currency other than the two handled is ignored.
	/// </summary>
	public void awardCurrency (int amount, Currencies currency)
	{
		if (currency == Currencies.POUND_NOTES)
			setCurrency (_playerProgress._playerStats._premiumCurrency + amount, Currencies.POUND_NOTES);
		else if (currency == Currencies.COW_BELLS)
			setCurrency (_playerProgress._playerStats._inGameCurrency + amount, Currencies.COW_BELLS);
	}
	
	public void setCurrency (int amount, Currencies currency)
	{
		if (amount < 0)
			amount = 0;
		
		if (currency == Currencies.POUND_NOTES)
			_playerProgress._playerStats._premiumCurrency = amount;
		else if (currency == Currencies.COW_BELLS)
			_playerProgress._playerStats._inGameCurrency = amount;
		
	}
	#endregion
	
	#region local boost inventory management
	
	/// <summary>
	/// Indexed by (int)EBoostType; valid indexes are 0 to NUM_BOOST_TYPES - 1, the length both
	/// arrays are allocated with in resetPlayerData and the loaders.
	/// </summary>
	public int getBoostInventory (int bt)
	{
		return _playerProgress._playerStats._boostInventory [bt];
	}
	
	public bool getBoostMoolahInventory (int bt)
	{
		return _playerProgress._playerStats._boostInventoryMoolah [bt];
	}
	
	public void setBoostInventory (int bt, int bLev)
	{
		_playerProgress._playerStats._boostInventory [bt] = bLev;
	}
	
	public void setBoostMoolahInventory (int bt, bool usedMoo)
	{
		_playerProgress._playerStats._boostInventoryMoolah [bt] = usedMoo;
	}
	#endregion
	
	#region other player stats getter/setters

	/// <summary>
	/// Requirement for the current level, looked up in GameDefines; the static overload below does
	/// the same for any level.
	/// </summary>
	private int xpForNextLevel ()
	{
		return GameDefines.GlobalDefines.GetXpRequiredForNextLevel(_playerProgress._playerStats._playerLevel);
	}

	private static int xpForNextLevel(int currLevel)
	{
		return GameDefines.GlobalDefines.GetXpRequiredForNextLevel(currLevel);
	}
	
	/// <summary>
	/// Event handlers add straight to the balance, without the clamp at zero that awardCurrency
	/// applies.
	/// </summary>
	private void awardPremiumCurrencyCallBack (int amount)
	{
		_playerProgress._playerStats._premiumCurrency += amount;
	}


	private void awardInGameCurrencyCallBack (int amount)
	{
		_playerProgress._playerStats._inGameCurrency += amount;
	}	

	/// <summary>
	/// Charges for a triggered boost. POWER_PLAY and triggers not flagged as using currency cost
	/// nothing; otherwise ManagerBoost decides price and currency, the cost is deducted as a
	/// negative award when affordable, and when not affordable only a warning is logged and nothing
	/// is charged.
	/// </summary>
	private void OnBoostTriggered(GameDefines.EBoostType boostType, bool wasCoolingDown, bool isUseCurrency)
	{
		if (boostType == GameDefines.EBoostType.POWER_PLAY)
		{
			// freebie
			return;
		}

		if (!isUseCurrency)
		{
			return;
		}

		bool isPremiumCost = false;
		int cost = 0;
		bool isOkay = ManagerBoost._pInstance.CanAffordBoostUsage(boostType, wasCoolingDown, out isPremiumCost, out cost);
		if (isOkay)
		{
			awardCurrency(-cost, isPremiumCost ? Currencies.POUND_NOTES : Currencies.COW_BELLS);
		}
		else
		{
			Debug.LogWarning("[playerProgressionFacade] Can't afford triggered boost!", gameObject);
		}
	}

	/// <summary>
	/// A hit needs both a non-null entry and the same index, so a cached null never counts as a
	/// hit.
	/// </summary>
	private bool IsCachedMission(int missionIndex)
	{
		return _cachedMissionStats != null && _cachedMissionIndex == missionIndex;
	}

	private void CacheMissionStats(MissionStats missionStats, int missionIndex)
	{
		_cachedMissionStats = missionStats;
		_cachedMissionIndex = missionIndex;
	}

	/// <summary>
	/// Resets to the empty state used by IsCachedMission.
	/// </summary>
	private void ClearMissionStatsCache()
	{
		_cachedMissionStats = null;
		_cachedMissionIndex = -1;
	}
	#endregion

	/// <summary>
	/// Returns false when no progress data exists instead of throwing; _pHasFollowed and
	/// _pHasRemovedAds follow the same rule.
	/// </summary>
	public bool _pHasLiked
	{
		get { return _playerProgress != null && _playerProgress._playerStats._hasLiked; }
	}

	public bool _pHasFollowed
	{
		get { return _playerProgress != null && _playerProgress._playerStats._hasFollowed; }
	}

	public bool _pHasRemovedAds
	{
		get { return _playerProgress != null && _playerProgress._playerStats._hasRemovedAds; }
		// Pushes the value to AdFacade every time, even when _playerProgress is null, so loading
		// or resetting the flag also switches ads on or off.
		private set{
			if (_playerProgress != null) {
				_playerProgress._playerStats._hasRemovedAds = value;
			}
			AdFacade.SetAdsDisabled(value);
		}
	}
	#endregion
	
	#region player stat wrappers & shortcuts
	
	public int _pTutorialLevel
	{
		get
		{
			return this._playerProgress._playerStats._tutorialLevel;
		}
		// Mirrors the value into flow variable TUTORIAL_LEVEL so flow conditions see the same
		// level as the saved stats.
		set
		{
			this._playerProgress._playerStats._tutorialLevel = value;
			FlowFacade.SetFlowVariable("TUTORIAL_LEVEL", new JsonData(value));
		}
	}

	public int _pPlayerLevel
	{
		get { return _playerProgress._playerStats._playerLevel; }
		// Assigning the same value does nothing; any change calls OnPlayerLevelChanged.
		// LoadPlayerData, DebugChangePlayerLevel, playerGainXP and ClearInternalData all set the
		// level through here, so they notify listeners as well.
		set {
			if (_playerProgress._playerStats._playerLevel != value)
			{
				_playerProgress._playerStats._playerLevel = value;
				OnPlayerLevelChanged();
			}
		}
	}

	public string _pPlayerName
	{
		get { return _playerProgress._accountInfo._playerName; }
	}

	public int _pPlayerPremiumCurrency
	{
		get { return _playerProgress._playerStats._premiumCurrency; }
		// Raw setter with no clamp, unlike setCurrency.
		set { _playerProgress._playerStats._premiumCurrency = value; }
	}

	public int _pPlayerCowBells
	{
		get { return _playerProgress._playerStats._inGameCurrency; }
		set { _playerProgress._playerStats._inGameCurrency = value; }
	}

	public int _pPlayerKeys
	{
		get { return _playerProgress._playerStats._progressionCurrency; }
	}

	public int _pPlayerXP
	{
		get { return _playerProgress._playerStats._playerXP; }
		set { _playerProgress._playerStats._playerXP = value; }
	}
	
	/// <summary>
	/// Same fraction as GetPlayerXPFraction, taken at the current level.
	/// </summary>
	public float _pPlayerDecimalProgressToLevel
	{
		get { return Mathf.Clamp01 ((float) _playerProgress._playerStats._playerXP / (float) xpForNextLevel ());}
	}

	public int _pPlayerHighestUnlockedIndex
	{
		get{
			// Walks progression indexes from 1 while a zone-mission pair exists, stopping at the
			// first mission whose stats say locked, and returns the last index passed. Index 0 is
			// never checked, and a mission with no stats does not stop the walk. Example: 1 and 2
			// unlocked, 3 locked gives 2; 1 locked gives 0. SavePlayerDataOnline sends this value
			// to the server.
			int missionIdx = 1;
			var pair = GameDefines.GlobalDefines.GetZoneAndMissionAtProgressionOrderIndex(missionIdx);
			while (pair != null)
			{
				var stats = getMissionStats(missionIdx);
				if (stats != null && !stats._unlocked)
				{
					break;
				}
				
				missionIdx++;
				pair = GameDefines.GlobalDefines.GetZoneAndMissionAtProgressionOrderIndex(missionIdx);
			}
			return missionIdx - 1;
		}
	}
	
	public float _pCurrentMissionHighScore
	{
		get
		{
			// Reads the saved stats for the current index, not the session copy; 0 when there are
			// none.
			MissionStats ms = getSavedMissionSessionStats (GameDefines.GlobalDefines._pCurrentMissionIndex, true);
			return ms == null ? 0 : ms._highScore;
		}
	}
	#endregion
	
	#region online incentives
	/// <summary>
	/// The reward is chosen before the share count is incremented, so the very first share (count
	/// 0) gets the premium reward. Example: first share ever gives 50 premium and count 1; the next
	/// share this run gives 100 cowbells and sets the run counter to 1; further shares this run
	/// give nothing. The metric is logged with the currency name even when the value is 0.
	/// </summary>
	public void OnFacebookShare ()
	{
		Currencies rewardCurrency;
		int rewardValue;
		GetFacebookShareReward (out rewardValue, out rewardCurrency);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add ("Reward", rewardCurrency.ToString ());
		Facades<TrackingFacade>.Instance.LogParameterMetric ("Facebook: Share", parameters);

		if (rewardValue > 0)
		{
			// Award share reward
			awardCurrency (rewardValue, rewardCurrency);
			// Only cowbell rewards use up the per-run allowance, so a premium first share leaves
			// that run's cowbell reward available.
			if (rewardCurrency == Currencies.COW_BELLS)
			{
				_runSessionFacebookShareCowbellRewardCounter++;
			}
		}
		
		// Increment and save share count
		if (_playerProgress != null)
		{
			_playerProgress._playerStats._shareCount++;
			SavePlayerData();
		}
	}
	
	/// <summary>
	/// Side-effect-free preview of the next share reward, so callers can show it before
	/// OnFacebookShare pays it out.
	/// </summary>
	public void GetFacebookShareReward (out int rewardValue, out Currencies rewardCurrency)
	{
		if (_playerProgress._playerStats._shareCount == 0)
		{
			rewardValue = 50;
			rewardCurrency = Currencies.POUND_NOTES;
		}
		else if (_runSessionFacebookShareCowbellRewardCounter == 0) //only once per run
		{
			rewardValue = 100;
			rewardCurrency = Currencies.COW_BELLS;
		}
		else
		{
			rewardValue = 0;
			rewardCurrency = Currencies.COW_BELLS;
		}
	}
	
	/// <summary>
	/// Same scheme as sharing with its own counters: first invite ever gives 10 premium, then 50
	/// cowbells once per run, then nothing.
	/// </summary>
	public void OnFacebookInvite ()
	{
		Currencies rewardCurrency;
		int rewardValue;
		GetFacebookInviteReward (out rewardValue, out rewardCurrency);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add ("Reward", rewardCurrency.ToString ());
		Facades<TrackingFacade>.Instance.LogParameterMetric ("Facebook: Invite", parameters);
		
		if (rewardValue > 0)
		{
			// Award invite reward
			awardCurrency (rewardValue, rewardCurrency);
			if (rewardCurrency == Currencies.COW_BELLS)
			{
				_runSessionFacebookInviteCowbellRewardCounter++;
			}
		}
		
		// Increment and save invite count
		if (_playerProgress != null)
		{
			_playerProgress._playerStats._inviteCount++;
			SavePlayerData();
		}
	}
	
	public void GetFacebookInviteReward (out int rewardValue, out Currencies rewardCurrency)
	{
		if (_playerProgress._playerStats._inviteCount == 0)
		{
			rewardValue = 10;
			rewardCurrency = Currencies.POUND_NOTES;
		}
		else if (_runSessionFacebookInviteCowbellRewardCounter == 0) //only once per run
		{
			rewardValue = 50;
			rewardCurrency = Currencies.COW_BELLS;
		}
		else
		{
			rewardValue = 0;
			rewardCurrency = Currencies.COW_BELLS;
		}
	}
	
	/// <summary>
	/// The bonus is paid before the flag is checked, so each call awards 30 premium; an earlier
	/// like only adds a warning. The flag and the new balance are then saved together.
	/// </summary>
	public void OnFacebookLike ()
	{
		// Award fixed-size premium currency bonus
		awardCurrency (30, (Currencies.POUND_NOTES));
		
		// Refresh UI resource bar
		if (Screen_ResourceBar.Instance != null)
		{
			Screen_ResourceBar.Instance.Refresh ();
		}
		
		// Set like flag
		if (_playerProgress != null)
		{
			if (_playerProgress._playerStats._hasLiked)
			{
				Debug.LogWarning("[PPF] Player has already liked!");
			}
			_playerProgress._playerStats._hasLiked = true;
			SavePlayerData();
		}
	}

	/// <summary>
	/// Same sequence as OnFacebookLike, using the followed flag.
	/// </summary>
	public void OnTwitterFollow ()
	{
		// Award fixed-size premium currency bonus
		awardCurrency (30, (Currencies.POUND_NOTES));

		// Refresh UI resource bar
		if (Screen_ResourceBar.Instance != null)
		{
			Screen_ResourceBar.Instance.Refresh ();
		}

		// Set followed flag
		if (_playerProgress != null)
		{
			if(_playerProgress._playerStats._hasFollowed)
			{
				Debug.LogWarning("[PPF] Player has already followed!");
			}
			_playerProgress._playerStats._hasFollowed = true;
			SavePlayerData();
		}
	}
	
	/// <summary>
	/// Nothing happens at all when _playerProgress is null. The count is incremented before the
	/// metrics, so count 1 logs "Purchase: First" and 2 logs "Purchase: Second"; later purchases
	/// log nothing here. Ad removal is decided by DoesPurchaseRemoveAds and stored in the same
	/// SavePlayerData call.
	/// </summary>
	public void OnSuccessfulPurchase (string purchaseId)
	{
		// Increment and save purchase count
		if (_playerProgress != null)
		{
			_playerProgress._playerStats._purchaseCount++;
			if (GameDefines.GlobalDefines.DoesPurchaseRemoveAds(purchaseId))
			{
				_pHasRemovedAds = true;
			}
			SavePlayerData();
			
			if (Facades<TrackingFacade>.Instance != null)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string> ();
				parameters.Add ("Item", purchaseId);
				if (_playerProgress._playerStats._purchaseCount == 1)
				{
					Facades<TrackingFacade>.Instance.LogParameterMetric ("Purchase: First", parameters);
				}
				else if (_playerProgress._playerStats._purchaseCount == 2)
				{
					Facades<TrackingFacade>.Instance.LogParameterMetric ("Purchase: Second", parameters);
				}
			}
		}
	}
	
	/// <summary>
	/// Zeroes the listed boost inventory entries by raw index, resets boost slots and consumables,
	/// zeroes currencies, level, XP and tutorial progress, then calls addFuel maxFuel times.
	/// Screen_BoostSelect, TutorialManager and fuelManager instances must exist.
	/// </summary>
	public void ClearInternalData ()
	{
		//boosts completely clear boost inventory
		setBoostInventory (6, 0);
		setBoostInventory (8, 0);
		setBoostInventory (0, 0);
		setBoostInventory (5, 0);
		setBoostInventory (2, 0);
		setBoostInventory (4, 0);
		Screen_BoostSelect.Instance.ResetBoostSlots ();
		_ci.clearSlots ();
		//clear player xp etc
		_pPlayerPremiumCurrency = 0;
		_pPlayerCowBells = 0;
		_pPlayerLevel = 0;
		_pPlayerXP = 0;
		_pTutorialLevel = 0;
		TutorialManager.Instance._tut3Boost1Done = 0;
		TutorialManager.Instance._tut3ShopDone = 0;
		//add max fuel
		for (int i = 0; i < fuelManager.Instance.maxFuel; i++) {
			fuelManager.Instance.addFuel ();
		}
	}
	
	#endregion
	
	#region save meta data - the user/player stuff
	
	/// <summary>
	/// Gathers the current state plus the three boost selections from GlobalDefines, cast to int,
	/// into the public overload.
	/// </summary>
	private string SerializePlayerData ()
	{
		return SerializePlayerData (
            _playerProgress._accountInfo._playerName, _playerProgress._accountInfo._faceBookID, 
            _playerProgress._playerStats._playerLevel, _playerProgress._playerStats._playerXP, 
            _playerProgress._playerStats._inGameCurrency, _playerProgress._playerStats._premiumCurrency, 
            _playerProgress._playerStats._boostInventory, _playerProgress._playerStats._boostInventoryMoolah, 
            _playerProgress._playerStats._inviteCount, _playerProgress._playerStats._shareCount,
			_playerProgress._playerStats._purchaseCount, _playerProgress._playerStats._hasLiked,
			_playerProgress._playerStats._hasFollowed, _pHasRemovedAds,
			(int)GameDefines.GlobalDefines._pBoostLeft, (int)GameDefines.GlobalDefines._pBoostRight, (int)GameDefines.GlobalDefines._pBoostRight2);
	}
	
	public string SerializePlayerData (string playerName,
                                       string facebookId, 
                                       int level,
                                       int xp, 
                                       int cowbells, 
                                       int premium, 
                                       int[] boostInventory, 
                                       bool[] boostMoolah, 
                                       int inviteCount, 
                                       int shareCount,
                                       int purchaseCount,
                                       bool hasLiked, 
		bool hasFollowed,
		bool hasRemovedAds,
		int boost1,
		int boost2,
		int boost3)
	{
		// Loaders look keys up by name with defaults, so field order here has no effect on loading
		// and a field absent from an older save loads as its default.
		JsonWriter j = Extensions.BeginJson (true, true);
		Extensions.WriteValue (j, PLAYER_NAME, playerName);
		Extensions.WriteValue (j, FACEBOOKID, facebookId);
		Extensions.WriteValue (j, PLAYER_LEVEL, level);
		Extensions.WriteValue (j, PLAYER_XP, xp);
		Extensions.WriteValue (j, COWBELLS, cowbells);
		Extensions.WriteValue (j, PREMIUM, premium);
		// Each boost count is keyed by its EBoostType name for index i, so renaming or reordering
		// that enum orphans saved counts. getBoostInventory reads exactly NUM_BOOST_TYPES entries.
		for (int i=0; i<boostInventory.Length; i++) {
			Extensions.WriteValue (j, ((GameDefines.EBoostType)i).ToString (), boostInventory [i]);
		}
		// Moolah flags use keys BOOST_MOOLAH + "_" + i, e.g. "boomoo_0"; this loop runs over
		// boostInventory.Length, so boostMoolah must be at least as long.
		for (int i=0; i<boostInventory.Length; i++) {
			Extensions.WriteValue (j, BOOST_MOOLAH + "_" + i, boostMoolah [i]);
		}
		Extensions.WriteValue (j, INVITE_COUNT, inviteCount);
		Extensions.WriteValue (j, SHARE_COUNT, shareCount);
		Extensions.WriteValue (j, PURCHASE_COUNT, purchaseCount);
		Extensions.WriteValue (j, LIKED, hasLiked);
		Extensions.WriteValue (j, FOLLOWED, hasFollowed);
		Extensions.WriteValue (j, REMOVED_ADS, hasRemovedAds);
		//atm these boosts are never reset for sesion, so we can save the queue
		//if changed we will need subtraction already used session lives
		Extensions.WriteValue (j, BOOST1, boost1);
		Extensions.WriteValue (j, BOOST2, boost2);
		Extensions.WriteValue (j, BOOST3, boost3);
		
		return Extensions.EndJson ();
	}
	
	//use this when it can be done online, is fallback to local save when needed
	public bool SavePlayerData (bool doOnlineSave = true, System.Action onComplete = null)
	{
		// The local write always happens first, so a skipped or failed online save still leaves a
		// local copy. The result is true only when the online save was handed to ServiceManager
		// and it returned true; onComplete runs immediately on the local-only paths.
		PlayerPrefsFacade.SetString (GameDefines.GlobalDefines._prePend + PLAYER_KEY, SerializePlayerData ());
		
		if (!doOnlineSave) {
			if (onComplete != null)
				onComplete ();
			return false;
		}
		return SavePlayerDataOnline (onComplete);
	}
	
	public bool SavePlayerDataOnline (System.Action onComplete = null)
	{
		// Without a DatabaseManager or a login, onComplete runs at once and false is returned,
		// which OnLoginNewUser checks after requesting its save.
		if (DatabaseManager.Instance == null || !DatabaseManager.Instance._pIsLoggedIn) {
			if (onComplete != null)
				onComplete ();
			return false;
		}
		Debug.Log("[ppf] SavePlayerDataOnline");
		
        return ServiceManager.Instance.SavePlayer(_playerProgress._playerStats._playerLevel,
                                                  _playerProgress._playerStats._playerXP, 
                                                  _playerProgress._playerStats._inGameCurrency, 
                                                  _playerProgress._playerStats._premiumCurrency, 
                                                  _pPlayerHighestUnlockedIndex,
												  serializeDataForDatabase(),
                                                  onComplete);
	}
	
    /// <summary>
    /// Builds one JSON object with six sections, each from its owner's serializer and re-parsed
    /// with LoadJson so it is embedded as JSON rather than as a quoted string.
    /// parseSerializedDataBaseData reads the same section names, so a renamed section needs the
    /// same change there. TutorialManager, fuelManager, Screen_BoostSelect and DailyRewardFacade
    /// instances must exist.
    /// </summary>
    public string serializeDataForDatabase()
    {
		string data = SerializePlayerData();
		string tutorial = TutorialManager.Instance.serializeTutorialData ();
		string fuel = fuelManager.Instance.serializeFuelInventory ();
		string slots = Screen_BoostSelect.Instance.serializeSlots ();
		string cons = _ci.serializeConsumableInventory ();
		string dailyReward = DailyRewardFacade.Instance.serializeRewardsData();
        
        StringBuilder sb = new StringBuilder();
        
        JsonWriter j = new JsonWriter(sb);
        j.WriteObjectStart();
        
        j.WritePropertyName("playerData");
        Extensions.WriteJsonData(j, Extensions.LoadJson(data), null);
        
        j.WritePropertyName("tutorial");
        Extensions.WriteJsonData(j, Extensions.LoadJson(tutorial), null);
        
        j.WritePropertyName("fuelInventory");
        Extensions.WriteJsonData(j, Extensions.LoadJson(fuel), null);
        
        j.WritePropertyName("boostSlots");
        Extensions.WriteJsonData(j, Extensions.LoadJson(slots), null);
        
        j.WritePropertyName("gameChangers");
        Extensions.WriteJsonData(j, Extensions.LoadJson(cons), null);
        
        j.WritePropertyName("dailyReward");
        Extensions.WriteJsonData(j, Extensions.LoadJson(dailyReward), null);
        
        j.WriteObjectEnd();
        
        return sb.ToString();
        
    }
    
    /// <summary>
    /// Restores sections in a fixed order and returns at the first missing one. Example: a blob
    /// without "fuelInventory" restores player and tutorial data, leaves boost slots, consumables
    /// and daily reward untouched, and skips the final SavePlayerData.
    /// </summary>
    public void parseSerializedDataBaseData(string pData)
    {
        
        JsonReader dataReader = new JsonReader(pData);
        
        JsonData dataToParse = JsonMapper.ToObject(dataReader);
        
        JsonData tierData;
        
        tierData = dataToParse.TryGet("playerData");
        if (tierData == null) {
            Debug.LogError("NO datbase PLAYER data found");
            return;
        }
        // Boost slots default to NUM_BOOST_TYPES when missing, and tutorial level is not restored from this
        // section.
        LoadPlayerData(tierData.TryGetString(PLAYER_NAME, ""), 
                       tierData.TryGetString(FACEBOOKID, ""), 
                       tierData.TryGetInt(PLAYER_LEVEL, 0), 
                       tierData.TryGetInt(PLAYER_XP, 0), 
                       tierData.TryGetInt(COWBELLS, 0), 
                       tierData.TryGetInt(PREMIUM, 0), 
                       getBoostInventory(tierData), 
                       tierData.TryGetInt(INVITE_COUNT, 0), 
                       tierData.TryGetInt(SHARE_COUNT, 0), 
                       tierData.TryGetInt(PURCHASE_COUNT, 0), 
                       tierData.TryGetBool(LIKED, false), 
                       tierData.TryGetBool(FOLLOWED, false), 
                       tierData.TryGetBool(REMOVED_ADS, false), 
                       tierData.TryGetInt(BOOST1, (int)GameDefines.EBoostType.NUM_BOOST_TYPES), 
                       tierData.TryGetInt(BOOST2, (int)GameDefines.EBoostType.NUM_BOOST_TYPES), 
                       tierData.TryGetInt(BOOST3, (int)GameDefines.EBoostType.NUM_BOOST_TYPES)
                       );
        // Moolah flags are set separately because LoadPlayerData has no parameter for them.
        _playerProgress._playerStats._boostInventoryMoolah = getBoostMoolahInventory(tierData);
        
        tierData = dataToParse.TryGet("tutorial");
        if (tierData == null) {
            Debug.LogError("NO datbase TUTORIAL data found");
            return;
        }
        // From here on each section is parsed into its owner and then saved through that owner
        // before the next section is read.
        TutorialManager.Instance.parseSerializedTutorialData(tierData);
        TutorialManager.Instance.saveTutorialProgress(false);
        
        tierData = dataToParse.TryGet("fuelInventory");
        if (tierData == null) {
			Debug.LogError ("NO datbase FUEL INVENTORY data found");
			return;
		}
		fuelManager.Instance.parseSerialisedFuelInventory (tierData);
		fuelManager.Instance.updateFuelInventory (false);
		fuelManager.Instance.saveFuelInventory (FUEL_KEY, false);
		
		tierData = dataToParse.TryGet ("boostSlots");
		if (tierData == null) {
			Debug.LogError ("NO datbase BOOST SLOTS data found");
			return;
		}
		Screen_BoostSelect.Instance.parseSerialisedSlots (tierData);
        Screen_BoostSelect.Instance.saveBoostsSlot(false);
		
		tierData = dataToParse.TryGet ("gameChangers");
		if (tierData == null) {
			Debug.LogError ("NO datbase GAME CHANGER data found");
			return;
		}
		_ci.parseSerialisedConsumableInventory(tierData);
		_ci.saveInventory (false);
		
		tierData = dataToParse.TryGet ("dailyReward");
		if (tierData == null) {
			Debug.LogError ("NO datbase DAILYREWARD data found");
			return;
		}
		DailyRewardFacade.Instance.parseSerialisedRewardData (tierData);
		DailyRewardFacade.Instance.saveDailyRewardStatus ("drkey", false);
        
        // Reached only when every section was present; stores the merged player record locally
        // and, if logged in, online.
        SavePlayerData();
    }
    
	private void LoadLocalPlayerData ()
	{
		// Reads the _prePend-prefixed record; a missing or empty one only logs, leaving the reset
		// defaults in place.
		string s = PlayerPrefsFacade.GetString (GameDefines.GlobalDefines._prePend + PLAYER_KEY);
		if (s == null || s == string.Empty) {
			Debug.LogError ("Cannot find local player data");
		} else {
			JsonData jd = Extensions.LoadJson (s);
			if (!jd.IsObject) {
				Debug.LogError ("Player data is in wrong format");
				return;
			}
			
			LoadPlayerData (jd.TryGetString(PLAYER_NAME, ""), 
                            jd.TryGetString(FACEBOOKID, ""), 
                            jd.TryGetInt(PLAYER_LEVEL, 0), 
                            jd.TryGetInt(PLAYER_XP, 0), 
                            jd.TryGetInt(COWBELLS, 0), 
                            jd.TryGetInt(PREMIUM, 0), 
                            getBoostInventory(jd), 
                            jd.TryGetInt(INVITE_COUNT, 0), 
                            jd.TryGetInt(SHARE_COUNT, 0), 
                            jd.TryGetInt(PURCHASE_COUNT, 0), 
                            jd.TryGetBool(LIKED, false), 
                            jd.TryGetBool(FOLLOWED, false), 
                            jd.TryGetBool(REMOVED_ADS, false), 
                            jd.TryGetInt(BOOST1, (int)GameDefines.EBoostType.NUM_BOOST_TYPES), 
                            jd.TryGetInt(BOOST2, (int)GameDefines.EBoostType.NUM_BOOST_TYPES), 
                            jd.TryGetInt(BOOST3, (int)GameDefines.EBoostType.NUM_BOOST_TYPES)
                            );
            _playerProgress._playerStats._boostInventoryMoolah = getBoostMoolahInventory(jd);
            
            // After the player fields, each other system loads its own local data, skipped if its
            // instance does not exist yet.
            if (TutorialManager.Instance != null) {
                TutorialManager.Instance.loadTutorialProgress ();
            }
			if (fuelManager.Instance != null) {
				fuelManager.Instance.loadFuelInventory (FUEL_KEY);
			}
			if (Screen_BoostSelect.Instance != null) {
				Screen_BoostSelect.Instance.loadBoostsSlots ();
			}
			if (_ci != null) {
				_ci.loadInventory ();
			}
			if (DailyRewardFacade.Instance != null) {
				DailyRewardFacade.Instance.loadDailyRewardStatus ("drkey");
			}
		}
	}
	
	/// <summary>
	/// Stores the boostInventory array as passed and casts b1 to b3 to EBoostType; the loaders
	/// default them to NUM_BOOST_TYPES when absent. Level is set through the property first, so
	/// level listeners run before XP and currencies are assigned, and ManagerBoost._pInstance must
	/// exist for the final notification.
	/// </summary>
	public void LoadPlayerData (string name, 
                                string facebookId, 
                                int level,
                                int xp,
                                int cowbells, 
                                int premium,
                                int[] boostInventory,
                                int inviteCount, 
                                int shareCount,
                                int purchaseCount, 
                                bool hasLiked,
		bool hasFollowed, 
		bool hasRemovedAds, 
		int b1,
		int b2,
		int b3)
	{
		_playerProgress._accountInfo._playerName = name;
		_playerProgress._accountInfo._faceBookID = facebookId;
		
		_pPlayerLevel = level;

		_playerProgress._playerStats._playerXP = xp;
		_playerProgress._playerStats._inGameCurrency = cowbells;
		_playerProgress._playerStats._premiumCurrency = premium;
		_playerProgress._playerStats._boostInventory = boostInventory;
		_playerProgress._playerStats._inviteCount = inviteCount;
		_playerProgress._playerStats._shareCount = shareCount;
		_playerProgress._playerStats._purchaseCount = purchaseCount;
		_playerProgress._playerStats._hasLiked = hasLiked;
		_playerProgress._playerStats._hasFollowed = hasFollowed;
		_pHasRemovedAds = hasRemovedAds;
		GameDefines.GlobalDefines._pBoostLeft = (GameDefines.EBoostType)b1;
		GameDefines.GlobalDefines._pBoostRight = (GameDefines.EBoostType)b2;
		GameDefines.GlobalDefines._pBoostRight2 = (GameDefines.EBoostType)b3;
		
		ManagerBoost._pInstance.OnPlayerDataLoaded ();
	}
    
    /// <summary>
    /// Used for a returning login: sets the top-level fields from the login response, then
    /// parseSerializedDataBaseData assigns them again from the blob's "playerData" section when
    /// that section exists.
    /// </summary>
    public void LoadPlayerData(string name,
                                string facebookId, 
                                int level, 
                                int xp,
                                int cowbells, 
                                int premium,
                                string data)
	{
		_playerProgress._accountInfo._playerName = name;
		_playerProgress._accountInfo._faceBookID = facebookId;
		
		_pPlayerLevel = level;
		_playerProgress._playerStats._playerXP = xp;
		_playerProgress._playerStats._inGameCurrency = cowbells;
		_playerProgress._playerStats._premiumCurrency = premium;
		
        parseSerializedDataBaseData(data);
	}
    
    
	/// <summary>
	/// Returns exactly NUM_BOOST_TYPES entries keyed by enum names; a missing key gives 0 and keys
	/// for names no longer in the enum are ignored.
	/// </summary>
	private int[] getBoostInventory (JsonData jData)
	{
		int[] temp = new int[(int)GameDefines.EBoostType.NUM_BOOST_TYPES];
		for (int i = 0; i < (int)GameDefines.EBoostType.NUM_BOOST_TYPES; i++) {
			temp [i] = jData.TryGetInt (((GameDefines.EBoostType)i).ToString (), 0);
		}
		return temp;
	}
	
	/// <summary>
	/// Same length rule as the counts, reading "boomoo_i" keys with false as the default.
	/// </summary>
	private bool[] getBoostMoolahInventory (JsonData jData)
	{
		bool[] temp = new bool[(int)GameDefines.EBoostType.NUM_BOOST_TYPES];
		for (int i = 0; i < (int)GameDefines.EBoostType.NUM_BOOST_TYPES; i++) {
			temp [i] = jData.TryGetBool (BOOST_MOOLAH + "_" + i, false);
		}
		return temp;
	}
	
	#endregion
	
	#region save progress data
	
    /*
	 * Serialisation classes - use these functions to convert progress struct data into serialized strings
	 **/
	private int boolToInt (bool b)
	{
		if (b) {
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Only 1 maps to true; 0, 2, -1 or any other value maps to false.
	/// </summary>
	private bool intToBool (int i)
	{
		if (i == 1) {
			return true;
		} else {
			return false;
		}
	}
	
	#region OPTI DATA STRINGS
	/// <summary>
	/// Every key property below has a long and a short form picked by _optiData. The serializer
	/// sets the flag true and writes short keys, while LoadMissionData tries one form and falls
	/// back to the other, so saves in either style can be loaded.
	/// </summary>
	private string MISSION_NAME {
		get {
			if (_optiData){
				return "mn";
			}else{
				return "missionname";
			}
		}
	}
	private string MISSION_IDX {
		get {
			if (_optiData){
				return "id";
			}else{
				return "idx";
			}
		}
	}
	private string MAIN_GOAL {
		get {
			if (_optiData){
				return "mg";
			}else{
				return "maingoal";
			}
		}
	}
	private string HIGHSCORE_ID {
		get {
			if (_optiData){
				return "hs";
			}else{
				return "highscore";
			}
		}
	}
	private string MAIN_REWARD {
		get {
			if (_optiData){
				return "mr";
			}else{
				return "mainreward";
			}
		}
	}
	private string UNLOCKED {
		get {
			if (_optiData){
				return "ul";
			}else{
				return "unlocked";
			}
		}
	}
	private string PRO_MEDAL {
		get {
			if (_optiData){
				return "pm";
			}else{
				return "promedal";
			}
		}
	}
	
	private string MOWED {
		get {
			if (_optiData){
				return "mw";
			}else{
				return "mowed";
			}
		}
	}
	
	private string MOW_ACHIEVED {
		get {
			if (_optiData){
				return "ma";
			}else{
				return "mowachieved";
			}
		}
	}
	private string MOW_UID {
		get {
			if (_optiData){
				return "mu";
			}else{
				return "mowuid";
			}
		}
	}
	private string MOW_REWARD {
		get {
			if (_optiData){
				return "mr";
			}else{
				return "mowreward";
			}
		}
	}
	private string COLLECT_ACHIEVED {
		get {
			if (_optiData){
				return "ca";
			}else{
				return "collectachieved";
			}
		}
	}
	private string COLLECT_UID {
		get {
			if (_optiData){
				return "cu";
			}else{
				return "coluid";
			}
		}
	}
	private string COLLECTED {
		get {
			if (_optiData){
				return "co";
			}else{
				return "collected";
			}
		}
	}
	private string COLLECT_REWARD {
		get {
			if (_optiData){
				return "cr";
			}else{
				return "colreward";
			}
		}
	}
	
	private string DESTROY_ACHIEVED {
		get {
			if (_optiData){
				return "da";
			}else{
				return "destroyachieved";
			}
		}
	}
	private string DESTROY_UID {
		get {
			if (_optiData){
				return "du";
			}else{
				return "desuid";
			}
		}
	}
	private string DESTROYED {
		get {
			if (_optiData){
				return "de";
			}else{
				return "destroyed";
			}
		}
	}
	private string DESTROY_REWARD {
		get {
			if (_optiData){
				return "dr";
			}else{
				return "desreward";
			}
		}
	}
	private string COMBO_ACHIEVED {
		get {
			if (_optiData){
				return "za";
			}else{
				return "comboachieved";
			}
		}
	}
	private string COMBO_UID {
		get {
			if (_optiData){
				return "zu";
			}else{
				return "comuid";
			}
		}
	}
	private string COMBO_REWARD {
		get {
			if (_optiData){
				return "zr";
			}else{
				return "comreward";
			}
		}
	}
	private string BOOST_ACHIEVED {
		get {
			if (_optiData){
				return "ba";
			}else{
				return "boostachieved";
			}
		}
	}
	private string BOOST_UID {
		get {
			if (_optiData){
				return "bu";
			}else{
				return "boostuid";
			}
		}
	}
	private string BOOST_REWARD {
		get {
			if (_optiData){
				return "br";
			}else{
				return "boostreward";
			}
		}
	}
	
	private string POINTS_GOAL {
		get {
			if (_optiData){
				return "pg";
			}else{
				return "pointsgoal";
			}
		}
	}
	private string POINTS_UID {
		get {
			if (_optiData){
				return "pu";
			}else{
				return "pointsuid";
			}
		}
	}
	private string POINTS_REWARD {
		get {
			if (_optiData){
				return "pr";
			}else{
				return "pointsreward";
			}
		}
	}
	
	private string GOALS {
		get {
			if (_optiData){
				return "gl";
			}else{
				return "goals";
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Writes the mission fields and a "goals" array of arrays: the mow array always, then collect,
	/// destroy, points, combo and boost arrays only when non-empty, so an array's position does not
	/// give its type. Booleans are written as 0 or 1, and goal amounts and types are not written.
	/// Given a caller's writer it only appends and returns null; otherwise it opens its own and
	/// returns the finished string.
	/// </summary>
	private string SerializeMissionData (MissionStats ms, JsonWriter j = null)
	{
		bool alreadyHasWriter = j != null;
		
		if (j == null) {
			
			j = Extensions.BeginJson (true, true);
		}
		// Forces short keys for the whole write; the flag is shared with the loader and left true
		// afterwards.
		_optiData = true;
		Extensions.WriteValue (j, MISSION_NAME, ms._missionName);
		Extensions.WriteValue (j, MISSION_IDX, ms._missionIndex);
		Extensions.WriteValue (j, MAIN_GOAL, boolToInt (ms._mainGoal));
		Extensions.WriteValue (j, HIGHSCORE_ID, ms._highScore);
		Extensions.WriteValue (j, MAIN_REWARD, boolToInt (ms._Rewarded));
		Extensions.WriteValue (j, UNLOCKED, boolToInt (ms._unlocked));
		Extensions.WriteValue (j, PRO_MEDAL, boolToInt (ms._proMedal));
		
		// The loader tells inner arrays apart by the uid key in their first object, which is why
		// each goal type has its own uid key.
		j.WritePropertyName (GOALS);
		j.WriteArrayStart ();
		//all goals
		_optiData = true;
		
		//always mow
		j.WriteArrayStart ();	//mow arrays
		// The mow array is written even when empty; an empty inner array is skipped by the loader
		// because it requires goal.Count > 0.
		foreach (mowStats mow in ms._mowGoals) {
			j.WriteObjectStart ();	//mow obj
			Extensions.WriteValue (j, MOW_ACHIEVED, boolToInt (mow._achieved));
			Extensions.WriteValue (j, MOW_UID, mow._uid);
			Extensions.WriteValue (j, MOW_REWARD, boolToInt (mow._Rewarded));
			j.WriteObjectEnd ();	//mow obj
		}
		j.WriteArrayEnd ();		//mow arrays
		
		//we don't always have collects
		if (ms._collectedGoals.Count > 0) {
			j.WriteArrayStart (); //collect arrays
			foreach (collectStats col in ms._collectedGoals) {
				j.WriteObjectStart (); //collect obj
				Extensions.WriteValue (j, COLLECT_ACHIEVED, boolToInt (col._achieved));
				Extensions.WriteValue (j, COLLECT_UID, col._uid);
				Extensions.WriteValue (j, COLLECT_REWARD, boolToInt (col._Rewarded));
				j.WriteObjectEnd (); //collect obj
			}
			j.WriteArrayEnd (); //collect arrays
		} else
			_optiData = true;
		
		//we don't always have destroy
		if (ms._destroyedGoals.Count > 0) {
			j.WriteArrayStart ();	//destroy arrays
			foreach (destroyStats des in ms._destroyedGoals) {
				j.WriteObjectStart ();	//destroy obj
				Extensions.WriteValue (j, DESTROY_ACHIEVED, boolToInt (des._achieved));
				Extensions.WriteValue (j, DESTROY_UID, des._uid);
				Extensions.WriteValue (j, DESTROY_REWARD, boolToInt (des._Rewarded));
				j.WriteObjectEnd ();	//destroy obj
			}
			j.WriteArrayEnd ();		//destroy arrays
		}
		_optiData = true;
		//we don't always have points
		if (ms._pointGoals.Count > 0) {
			j.WriteArrayStart (); //points arrays
			foreach (pointsStats point in ms._pointGoals) {
				j.WriteObjectStart (); //points obj
				Extensions.WriteValue (j, POINTS_GOAL, boolToInt (point._achieved));
				Extensions.WriteValue (j, POINTS_UID, point._uid);
				Extensions.WriteValue (j, POINTS_REWARD, boolToInt (point._Rewarded));
				j.WriteObjectEnd (); //points obj
			}
			j.WriteArrayEnd (); //points arrays
		}
		_optiData = true;
		//we don't always have combos
		if (ms._comboGoals.Count > 0) {
			j.WriteArrayStart ();	//combo arrays
			foreach (comboStats com in ms._comboGoals) {
				j.WriteObjectStart ();	//combo obj
				Extensions.WriteValue (j, COMBO_ACHIEVED, boolToInt (com._achieved));
				Extensions.WriteValue (j, COMBO_UID, com._uid);
				Extensions.WriteValue (j, COMBO_REWARD, boolToInt (com._Rewarded));
				j.WriteObjectEnd ();	//combo obj
			}
			j.WriteArrayEnd ();		//combo arrays
		}
		_optiData = true;
		//we don't always have boosts
		if (ms._boostGoals.Count > 0) {
			j.WriteArrayStart ();	//boost arrays
			foreach (boostStats boo in ms._boostGoals) {
				j.WriteObjectStart ();	//boost obj
				Extensions.WriteValue (j, BOOST_ACHIEVED, boolToInt (boo._achieved));
				Extensions.WriteValue (j, BOOST_UID, boo._uid);
				Extensions.WriteValue (j, BOOST_REWARD, boolToInt (boo._Rewarded));
				j.WriteObjectEnd ();	//boost obj
			}
			j.WriteArrayEnd ();		//boost arrays
		}
		
		j.WriteArrayEnd ();
		
		if (!alreadyHasWriter) {
			return Extensions.EndJson ();
		}
		return null;
	}
	
	/// <summary>
	/// Null for a missing or empty saved string, leaving ms at its blank values; otherwise overlays
	/// the JSON onto ms in place and returns it.
	/// </summary>
	public MissionStats LoadLocalMissionData (string playerPrefsKey, MissionStats ms)
	{
		string data = LoadMissionFromPlayerPrefs(playerPrefsKey);
		if (data == null || data == string.Empty)
		{
			return null;
		}
		return LoadMissionData(data, ms);
	}

	/// <summary>
	/// Rebuilds blank stats before the request, so until the callback runs every mission reads as
	/// locked and unachieved. Each returned mission is overlaid and then saved locally, keeping the
	/// local copy in step with the server; onResult gets the success flag on both outcomes.
	/// </summary>
	private void LoadOnlineMissionData(System.Action<bool> onResult = null)
	{
		InitMissionStats ();
		ServiceManager.Instance.LoadMissions(delegate(bool isSuccess, List<ServiceManager.MissionSaveData> missionSaveData)
		{
			if (isSuccess && missionSaveData != null)
			{
				foreach (var data in missionSaveData)
				{
					var ms = getMissionStats(data._missionIndex);
					if (ms == null)
					{
						Debug.LogWarning("LoadMissionDataOnline: Could not find mission data for mission ["
						                 + data._missionIndex + "]");
						continue;
					}
					LoadMissionData(data._json, ms);
					SaveMissionLocal (data._missionIndex);
				}
			}
			if (onResult != null)
			{
				onResult(isSuccess);
			}
		});
	}

	/// <summary>
	/// Accepts both 0/1 numbers and JSON booleans: a non-negative number goes through intToBool, so
	/// 1 is true and 0 or 2 false; anything else falls back to TryGetBool with false as the
	/// default.
	/// </summary>
	public bool handleBool (JsonData jd, string key)
	{
		int o = jd.TryGetInt (key, -1);
		if (o >= 0) {
			return intToBool (o);
		} else {
			return jd.TryGetBool (key, false);
		}
	}
	
	/// <summary>
	/// Mutates ms in place and returns it, or null when the JSON cannot be parsed. The key style is
	/// detected from the mission name, long form first and short form if the long one is absent. A
	/// name or index mismatch only warns and loading continues into ms.
	/// </summary>
	public MissionStats LoadMissionData (string missionJson, MissionStats ms)
	{
		JsonData jd = Extensions.LoadJson (missionJson);
		if (jd == null) {
			Debug.Log ("LoadMissionData: Could not load json");
			return null;
		}
		_optiData = false;
		string missionName = jd.TryGetString (MISSION_NAME, "invalid");
		if (missionName == "invalid") {
			_optiData = true;
			missionName = jd.TryGetString (MISSION_NAME, "invalid");
		}
		if (ms._missionName != missionName) {
			Debug.LogWarning ("Save data mission name wrong, not a problem");
		}
		int missionIdx = jd.TryGetInt (MISSION_IDX, 0);
		if (ms._missionIndex != missionIdx) {
			Debug.LogWarning ("Save data mission index wrong, not a problem???");
		}
		
		// These reads use whichever style the name probe left in _optiData, so one save must use
		// one key style throughout.
		ms._mainGoal = handleBool(jd, MAIN_GOAL);
		ms._highScore = (float) jd.TryGetDouble (HIGHSCORE_ID, 0.0);
		ms._Rewarded = handleBool (jd, MAIN_REWARD);
		ms._unlocked = handleBool (jd, UNLOCKED);
		ms._proMedal = handleBool (jd, PRO_MEDAL);
		
		_optiData = false;
		JsonData goals = jd.TryGet (GOALS);
		
		// Goals are probed the same way; when neither style yields an array, ms keeps the
		// mission-level values already read and its goals stay as they were.
		if (goals == null || !goals.IsArray) {
			_optiData = true;
			goals = jd.TryGet (GOALS);
			if (goals == null || !goals.IsArray) {
				Debug.Log ("LoadMissionData: Goals data incorrect format");
				return ms;
			}
		}
		
		// Each inner array's type is found by probing its first object for the mow, collect,
		// destroy, points, combo and boost uid keys, in that order and in both styles. Its entries
		// then overwrite the matching list by position j, so saved arrays and blank lists must
		// line up: two saved mow entries write _mowGoals[0] and [1]. Amounts are never touched.
		for (int i=0; i<goals.Count; i++) {
			JsonData goal = goals [i];
			int c = goal.Count;
			if (c > 0) {
				JsonData gStat = goal [0];
				_optiData = false;
				int uid = gStat.TryGetInt (MOW_UID, -1);
				if (uid < 0) {
					_optiData = true;
					uid = gStat.TryGetInt (MOW_UID, -1);
				}
				if (uid > -1) {
					for (int j=0; j<c; j++) {	//mow
						gStat = goal [j];
						ms._mowGoals [j]._achieved = handleBool(gStat, MOW_ACHIEVED);
						ms._mowGoals [j]._uid = gStat.TryGetInt (MOW_UID, 0);
						ms._mowGoals [j]._Rewarded = handleBool(gStat, MOW_REWARD);
					}
				} else {
					_optiData = false;
					uid = gStat.TryGetInt (COLLECT_UID, -1);
					if (uid < 0) {
						_optiData = true;
						uid = gStat.TryGetInt (COLLECT_UID, -1);
					}
					if (uid > -1) {
						for (int j=0; j<c; j++) {	//collect
							gStat = goal [j];
							ms._collectedGoals [j]._achieved = handleBool(gStat, COLLECT_ACHIEVED);
							ms._collectedGoals [j]._uid = gStat.TryGetInt (COLLECT_UID, 0);
							ms._collectedGoals [j]._Rewarded = handleBool(gStat, COLLECT_REWARD);
						}
					} else {
						_optiData = false;
						uid = gStat.TryGetInt (DESTROY_UID, -1);
						if (uid < 0) {
							_optiData = true;
							uid = gStat.TryGetInt (DESTROY_UID, -1);
						}
						if (uid > -1) {
							for (int j=0; j<c; j++) {	//destroy
								gStat = goal [j];
								ms._destroyedGoals [j]._achieved = handleBool(gStat, DESTROY_ACHIEVED);
								ms._destroyedGoals [j]._uid = gStat.TryGetInt (DESTROY_UID, 0);
								ms._destroyedGoals [j]._Rewarded = handleBool(gStat, DESTROY_REWARD);
							}
						} else {
							_optiData = false;
							uid = gStat.TryGetInt (POINTS_UID, -1);
							if (uid < 0) {
								_optiData = true;
								uid = gStat.TryGetInt (POINTS_UID, -1);
							}
							if (uid > -1) {
								for (int j=0; j<c; j++) {	//point
									gStat = goal [j];
									ms._pointGoals [j]._achieved = handleBool(gStat, POINTS_GOAL);
									ms._pointGoals [j]._uid = gStat.TryGetInt (POINTS_UID, 0);
									ms._pointGoals [j]._Rewarded = handleBool(gStat, POINTS_REWARD);
								}
							} else {
								_optiData = false;
								uid = gStat.TryGetInt (COMBO_UID, -1);
								if (uid < 0) {
									_optiData = true;
									uid = gStat.TryGetInt (COMBO_UID, -1);
								}
								if (uid > -1) {
									for (int j=0; j<c; j++) {	//combo
										gStat = goal [j];
										ms._comboGoals [j]._achieved = handleBool(gStat, COMBO_ACHIEVED);
										ms._comboGoals [j]._uid = gStat.TryGetInt (COMBO_UID, 0);
										ms._comboGoals [j]._Rewarded = handleBool(gStat, COMBO_REWARD);
									}
								} else {
									_optiData = false;
									uid = gStat.TryGetInt (BOOST_UID, -1);
									if (uid < 0) {
										_optiData = true;
										uid = gStat.TryGetInt (BOOST_UID, -1);
									}
									if (uid > -1) {
										for (int j=0; j<c; j++) {	//boost
											gStat = goal [j];
											ms._boostGoals [j]._achieved = handleBool(gStat, BOOST_ACHIEVED);
											ms._boostGoals [j]._uid = gStat.TryGetInt (BOOST_UID, 0);
											ms._boostGoals [j]._Rewarded = handleBool(gStat, BOOST_REWARD);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return ms;
	}
	
	/// <summary>
	/// Fills the session copy with win state, score and PRO medal from the live session and
	/// ManagerPoints, saves the player record whatever the result, then merges into the saved
	/// stats. Only a won mission is serialized, written to PlayerPrefs and sent as a high score
	/// with its mission JSON. RefreshCurrentMissionStats must have run for the current index so the
	/// session copy exists.
	/// </summary>
	public void SaveCurrentMission (bool allGoalsWon)
	{
		if (_pMissionManager == null) {
			Debug.LogWarning ("CANT FIND a MISSION MANAGER");
			return;
		}
		if (_pSession == null){
			Debug.LogWarning ("CANT FIND a SESSION MANAGER");
			return;
		}
		
		if (GameDefines.GlobalDefines._pCurrentMissionIndex < 0) {
			Debug.LogWarning ("INVALID MISSION INDEX:[" + GameDefines.GlobalDefines._pCurrentMissionIndex + "]");
			return;
		}
		
		MissionStats currentSaved = getSavedMissionSessionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		MissionStats sessionStats = _playerProgress._currentMissionStats;
		sessionStats._mainGoal = _pSession._pHasWon;
		sessionStats._highScore = ManagerPoints._pInstance._pTotalMissionScore;
		sessionStats._proMedal = allGoalsWon;
		
		SavePlayerData();
		
		if (ApplySessionToExistingStats (sessionStats, currentSaved)) {
			string o = SerializeMissionData (currentSaved);
			SaveMissionToPlayerPrefs(GetPlayerPrefsKeyForMission(GameDefines.GlobalDefines._pCurrentMissionIndex), o);
			// The score is truncated to int for the server: 1234.9 is sent as 1234.
			ServiceManager.Instance.SaveHiscore ((int)currentSaved._highScore, o);
		}
	}

	public void SaveAllMissionDataOnline(System.Action onComplete = null)
	{
		ServiceManager.Instance.SaveAllMissions(GetMissionSaveData, onComplete);
	}


	/// <summary>
	/// Callback for ServiceManager.SaveAllMissions; false marks an index past the last progression
	/// entry. Missions neither won nor unlocked return true with isWantSave false, so they are
	/// passed over. Otherwise the score is the high score truncated to int and the mission JSON is
	/// written with a writer this method opens and ends itself.
	/// </summary>
	private bool GetMissionSaveData(int missionIndex, out bool isWantSave, out int score, out string missionData)
	{
		if (missionIndex >= GameDefines.GlobalDefines._pNumElementsInProgressionOrder)
		{
			isWantSave = false;
			missionData = null;
			score = -1;
			return false; 
		}
		
		var currentSaved = getMissionStats(missionIndex);
		
		if (!currentSaved._mainGoal && !currentSaved._unlocked){
			isWantSave = false;
			missionData = null;
			score = -1;
			return true;
		}
		
		isWantSave = true;
		score = (int) currentSaved._highScore;
		
		JsonWriter j = Extensions.BeginJson (true, true);
		SerializeMissionData (currentSaved, j);
		missionData = Extensions.EndJson ();
		
		return true;
	}
	

	
	/// <summary>
	/// Serializes the saved stats for the index in short-key form and stores them under its mission
	/// key.
	/// </summary>
	public void SaveMissionLocal (int missionIndex)
	{
		string playerPrefsKey = GetPlayerPrefsKeyForMission(missionIndex);
		SaveMissionToPlayerPrefs(playerPrefsKey, SerializeMissionData(getMissionStats(missionIndex)));
	}

	private void SaveMissionToPlayerPrefs(string playerPrefsKey, string serializedData)
	{
		// A missing key only logs a warning; SetString then creates the entry, so the first save
		// of a mission works.
		bool hasKey = PlayerPrefsFacade.HasKey(GameDefines.GlobalDefines._prePend + playerPrefsKey);
		if (!hasKey)
		{
			Debug.LogWarning("mission save data key not found, creating entry");
		}
		PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + playerPrefsKey, serializedData);
	}
	
	/// <summary>
	/// Reads under _prePend + key; a missing entry logs and returns null, which
	/// LoadLocalMissionData treats as no saved data.
	/// </summary>
	private string LoadMissionFromPlayerPrefs (string playerPrefsKey)
	{
		if (!PlayerPrefsFacade.HasKey(GameDefines.GlobalDefines._prePend + playerPrefsKey)) {
			Debug.Log ("no save data for this mission:[" + GameDefines.GlobalDefines._prePend + playerPrefsKey + "]");
			return null;
			
		}
		return PlayerPrefsFacade.GetString (GameDefines.GlobalDefines._prePend + playerPrefsKey);
	}

	/// <summary>
	/// Zero-pads to at least three digits: index 7 gives MISSION_007, 123 gives MISSION_123, and
	/// 1000 gives MISSION_1000.
	/// </summary>
	private string GetPlayerPrefsKeyForMission(int missionIndex)
	{
		return PLAYER_PREFS_MISSION_KEY_PREFIX + missionIndex.ToString("D3");
	}
	
	/// <summary>
	/// Used to set mowed goals
	/// </summary>
	/// <param name="collected">Collected.</param>
	/// <param name="achieved">If set to <c>true</c> achieved.</param>
	/// <param name="uid">UID.</param>
	/// <param name="timedGoal">If set to <c>true</c> timed goal.</param>
	/// <param name="timeTaken">Time taken.</param>
	public void setMowedGoal (int collected, bool achieved, int uid, bool timedGoal, float timeTaken)
	{
		// Writes to the session copy, not the saved stats; the first goal with a matching uid is
		// updated and timedGoal and timeTaken are unused. The value reaches saved stats only
		// through a winning SaveCurrentMission.
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (mowStats m in ms._mowGoals) {
			if (m._uid == uid) {
				m._mowedAmount = collected;
				m._achieved = achieved;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public void setMowRewarded (int uid)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (mowStats m in ms._mowGoals) {
			if (m._uid == uid) {
				m._Rewarded = true;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public bool getMowRewarded (int uid)
	{
		// Reads the saved stats for the current index, not the session copy, so a reward set this
		// session by setMowRewarded shows here only after SaveCurrentMission has merged it. The
		// other get*Rewarded methods behave the same way.
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (mowStats m in ms._mowGoals) {
			if (m._uid == uid) {
				return m._Rewarded;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public void setCurrentCollected (int collected, int uid, bool achieved, bool timedGoal, float timeTaken)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (collectStats c in ms._collectedGoals) {
			if (c._uid == uid) {
				c._achieved = achieved;
				c._collectedAmount = collected;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public void setCollectRewarded (int uid)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (collectStats c in ms._collectedGoals) {
			if (c._uid == uid) {
				c._Rewarded = true;
				return;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public bool getCollectRewarded (int uid)
	{
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (collectStats c in ms._collectedGoals) {
			if (c._uid == uid) {
				return c._Rewarded;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public void setCurrentDestroyed (float destroyed, int uid, bool achieved, bool timedGoal, float timeTaken)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (destroyStats d in ms._destroyedGoals) {
			if (d._uid == uid) {
				d._achieved = achieved;
				// The cast truncates toward zero: 3.9 is stored as 3.
				d._destroyedAmount = (int)destroyed;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public void setDestroyRewarded (int uid)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (destroyStats d in ms._destroyedGoals) {
			if (d._uid == uid) {
				d._Rewarded = true;
				return;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public bool getDestroyRewarded (int uid)
	{
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (destroyStats d in ms._destroyedGoals) {
			if (d._uid == uid) {
				return d._Rewarded;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public void setCombo (int amount, bool achieved, int uid, bool timedGoal, float timeTaken)
	{
		// An unknown uid is silently ignored here and in setBoost, whereas the other setters log a
		// warning.
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (comboStats c in ms._comboGoals) {
			if (c._uid == uid) {
				c._achieved = achieved;
				c._comboAmount = amount;
				return;
			}
		}
	}
	
	public void setBoost (bool achieved, int uid, bool timedGoal, float timeTaken)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (boostStats b in ms._boostGoals) {
			if (b._uid == uid) {
				b._achieved = achieved;
				return;
			}
		}
	}
	
	public void setPoints (int points, bool achieved, int uid, bool timedGoal, float timeTaken)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (pointsStats p in ms._pointGoals) {
			if (p._uid == uid) {
				p._achieved = achieved;
				p._points = points;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public void setPointsRewarded (int uid)
	{
		MissionStats session = getCurrentMissionSessionStats ();
		foreach (pointsStats p in session._pointGoals) {
			if (p._uid == uid) {
				p._Rewarded = true;
				return;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + session._missionName);
	}
	
	public bool getPointsRewarded (int uid)
	{
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (pointsStats p in ms._pointGoals) {
			if (p._uid == uid) {
				return p._Rewarded;
			}
		}
		
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public void setComboRewarded (int uid)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (comboStats c in ms._comboGoals) {
			if (c._uid == uid) {
				c._Rewarded = true;
				return;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public bool getComboRewarded (int uid)
	{
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (comboStats c in ms._comboGoals) {
			if (c._uid == uid) {
				return c._Rewarded;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public void setBoostRewarded (int uid)
	{
		MissionStats ms = getCurrentMissionSessionStats ();
		foreach (boostStats b in ms._boostGoals) {
			if (b._uid == uid) {
				b._Rewarded = true;
				return;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
	}
	
	public bool getBoostRewarded (int uid)
	{
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		foreach (boostStats b in ms._boostGoals) {
			if (b._uid == uid) {
				return b._Rewarded;
			}
		}
		Debug.LogWarning (uid + "not found in " + ms._missionName);
		return false; //not found return false means NOT REWARDED
	}
	
	public bool getPointsAchieved (int missionIndex, int uid)
	{
		// Reads saved stats for any mission index; an unknown uid returns false, as do the other
		// get*Achieved methods below.
		MissionStats ms = getMissionStats (missionIndex);
		foreach (pointsStats p in ms._pointGoals) {
			if (p._uid == uid) {
				return p._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public bool getCollectedAchieved (int missionIndex, int uid)
	{
		MissionStats ms = getMissionStats (missionIndex);
		foreach (collectStats c in ms._collectedGoals) {
			if (c._uid == uid) {
				return c._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public bool getDestroyedAchieved (int missionIndex, int uid)
	{
		MissionStats ms = getMissionStats (missionIndex);
		foreach (destroyStats d in ms._destroyedGoals) {
			if (d._uid == uid) {
				return d._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public bool getMowAchieved (int missionIndex, int uid)
	{
		MissionStats ms = getMissionStats (missionIndex);
		foreach (mowStats m in ms._mowGoals) {
			if (m._uid == uid) {
				return m._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public bool getComboAchieved (int missionIndex, int uid)
	{
		MissionStats ms = getMissionStats (missionIndex);
		foreach (comboStats c in ms._comboGoals) {
			if (c._uid == uid) {
				return c._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public bool getBoostAchieved (int missionIndex, int uid)
	{
		MissionStats ms = getMissionStats (missionIndex);
		foreach (boostStats b in ms._boostGoals) {
			if (b._uid == uid) {
				return b._achieved;
			}
		}
		return false; //not found return false means NOT ACHIEVED
	}
	
	public void setMainRewarded ()
	{
		// Marks the session copy only; it reaches the saved stats when a winning
		// SaveCurrentMission merges it.
		MissionStats session = getCurrentMissionSessionStats();
		session._Rewarded = true;
	}
	
	public bool getMainRewarded ()
	{
		// Reads the saved flag for the current index, so it stays false this session until a
		// winning save merges it.
		MissionStats ms = getMissionStats (GameDefines.GlobalDefines._pCurrentMissionIndex);
		return ms._Rewarded;
	}
	
	
	public bool IsAchieved (MissionGoal goal, int missionIndex)
	{
		// Dispatches by goal type to the saved-stats lookups; an unhandled type returns false.
		switch (goal._pType) {
		case EMissionGoal.Collect:
			{
				return getCollectedAchieved (missionIndex, goal._pUid);
			}
		case EMissionGoal.Destroy:
			{
				return getDestroyedAchieved (missionIndex, goal._pUid);
			}
		case EMissionGoal.Mow:
			{
				return getMowAchieved (missionIndex, goal._pUid);
			}
		case EMissionGoal.Points:
			{
				return getPointsAchieved (missionIndex, goal._pUid);
			}
		case EMissionGoal.Combo:
			{
				return getComboAchieved (missionIndex, goal._pUid);
			}
		case EMissionGoal.Boost:
			{
				return getBoostAchieved (missionIndex, goal._pUid);
			}
		}
		return false;
    }
    
	/// <summary>
	/// A null goal counts as not rewarded.
	/// </summary>
	public bool GetRewarded (MissionGoal goal)
	{
		if (goal == null) {
			return false;
		}
		return GetRewarded (goal._pUid, goal._pType);
	}
	
	public bool GetRewarded (int uId, EMissionGoal goalType)
	{
		switch (goalType) {
		case EMissionGoal.Collect:
			{
				return getCollectRewarded (uId);
			}
		case EMissionGoal.Destroy:
			{
				return getDestroyRewarded (uId);
			}
		case EMissionGoal.Mow:
			{
				return getMowRewarded (uId);
			}
		case EMissionGoal.Points:
			{
				return getPointsRewarded (uId);
			}
		case EMissionGoal.Combo:
			{
				return getComboRewarded (uId);
			}
		case EMissionGoal.Boost:
			{
				return getBoostRewarded (uId);
			}
		}
		return false;
	}
	
	/// <summary>
	/// A null goal is ignored; otherwise the flag is set on the matching goal in the session copy.
	/// </summary>
	public void SetRewarded (MissionGoal goal)
	{
		if (goal == null) {
			return;
		}
		SetRewarded (goal._pUid, goal._pType);
	}
	
	public void SetRewarded (int uId, EMissionGoal goalType)
	{
		switch (goalType) {
		case EMissionGoal.Collect:
			{
				setCollectRewarded (uId);
				break;
			}
		case EMissionGoal.Destroy:
			{
				setDestroyRewarded (uId);
				break;
			}
		case EMissionGoal.Mow:
			{
				setMowRewarded (uId);
				break;
			}
		case EMissionGoal.Points:
			{
				setPointsRewarded (uId);
				break;
			}
		case EMissionGoal.Combo:
			{
				setComboRewarded (uId);
				break;
			}
		case EMissionGoal.Boost:
			{
				setBoostRewarded (uId);
				break;
			}
		}
	}
	
	void OnLoginStatusChanged (DatabaseManager.ELoginStatusChange changeType, DatabaseManager.LoginResponseData loginResponseData)
	{
		// LOGOUT_PRE_LOGIN and any unlisted value leave the data unchanged.
		switch (changeType) {
		case DatabaseManager.ELoginStatusChange.LOGIN_NEW:
			OnLoginNewUser ();
			break;
		case DatabaseManager.ELoginStatusChange.LOGIN_RETURNING:
			OnLoginExistingUser (loginResponseData);
			break;
		case DatabaseManager.ELoginStatusChange.LOGOUT_EXPLICIT:
			OnLogoutUser ();
			break;
		case DatabaseManager.ELoginStatusChange.LOGOUT_PRE_LOGIN:
			break;
		}
	}
	
	/// <summary>
	/// Grants 100 premium and records it so the login-reward flow condition turns on. The login is
	/// held open with ExtendLogin while a chain runs: player save, then every mission online, then
	/// copy public keys to "lin_" keys, clear the public ones and end the extension. Copying must
	/// come before clearing, or the "lin_" keys would receive empty values.
	/// </summary>
	private void OnLoginNewUser ()
	{
		// Send login event to metrics
		if (Facades<TrackingFacade>.Instance != null)
		{
			Facades<TrackingFacade>.Instance.LogMetric ("New user", "Register");
		}
		
		//DO NEW USER STUFF HERE
		awardCurrency(100, Currencies.POUND_NOTES);
		_pMoolahRewardedForLogin = 100;

		DatabaseManager.Instance.ExtendLogin ();
		bool saveRequested = SavePlayerData(doOnlineSave: true, onComplete: delegate
		{
			SaveAllMissionDataOnline(delegate
			{
				copyPublicToLoggedinPrefs ();
				clearPublicPrefs ();
				DatabaseManager.Instance.EndLoginExtension ();
			});
		});
		if (!saveRequested)
		{
			// If our request wasn't sent correctly we need to end the extension
			DatabaseManager.Instance.EndLoginExtension ();
		}
	}
	
	private void OnLoginExistingUser (DatabaseManager.LoginResponseData loginResponseData)
	{
		// A returning user gets no login reward; zero also clears the flow condition.
		_pMoolahRewardedForLogin = 0;
		LoadPlayerData (loginResponseData._name, 
                        loginResponseData._facebookID, 
                        loginResponseData._level.Value, 
                        loginResponseData._xp.Value, 
                        loginResponseData._cowbells.Value, 
                        loginResponseData._premium.Value,
                        loginResponseData._data
                        );
		
		DatabaseManager.Instance.ExtendLogin ();
		
		// Missions are rebuilt and loaded from the server; the extension ends in the callback
		// whether or not the load succeeded.
		LoadOnlineMissionData(delegate(bool isSuccess)
		{
			DatabaseManager.Instance.EndLoginExtension ();
		});
	}
	
	private void OnLogoutUser ()
	{
		Debug.Log ("Logout User.");
		
		//resetting player data means we might have lost some game progress done before logging in
		//we could store the data somewhere and just load it?
		resetPlayerData ();
		// Rebuilds state from the public keys after the reset, then removes the "lin_" copies of
		// the logged-in data.
		LoadLocalData ();

		clearLoggedInPrefs ();
	}

	private void OnFailedLoggedInDatabaseRequest()
	{
		// Acts only while logged in: logs out and sends the flow to "ResetTitle"; otherwise the
		// failed request is ignored.
		if (DatabaseManager.Instance._pIsLoggedIn)
		{
			Debug.LogWarning("Logging out due to failed request");
			DatabaseManager.Instance.FacebookLogout();
			Facades<FlowFacade>.Instance.FollowLink("ResetTitle");
		}
	}

    #region private variables

    /// <summary>
    /// Mission keys are this prefix plus a three-digit index, stored under _prePend by the save and
    /// load methods.
    /// </summary>
    const string PLAYER_PREFS_MISSION_KEY_PREFIX = "MISSION_";
    
    /// <summary>
    /// The player record is kept under _prePend + this key, and its logged-in copy under "lin_" +
    /// this key.
    /// </summary>
    const string PLAYER_KEY = "playerdata";
    const string PLAYER_DATA = "player";
    const string PLAYER_NAME = "playername";

    const string FACEBOOKID = "facebookid";
    const string PLAYER_LEVEL = "playerlevel";
    const string PLAYER_XP = "playerxp";
    const string PLAYER_HPS = "playerhealth";
    const string COWBELLS = "cowbells";
    const string PREMIUM = "premium";
    const string TUTORIAL_LEVEL = "tutlev";
    const string INVITE_COUNT = "invcount";    
    const string SHARE_COUNT = "shrcount";
	const string PURCHASE_COUNT = "buycount";
    const string LIKED = "liked";
	const string FOLLOWED = "followed";
	const string REMOVED_ADS = "remads";
    const string BOOST1 = "b1";
    const string BOOST2 = "b2";
    const string BOOST3 = "b3";
    const string MISSIONS_ID = "missions";

    bool _initialised;
    progressData _playerProgress;
    /// <summary>
    /// Per-run counters are reset only in Awake, which limits cowbell share and invite rewards to
    /// one each per run.
    /// </summary>
    int _runSessionFacebookShareCowbellRewardCounter;
    int _runSessionFacebookInviteCowbellRewardCounter;
	const String BOOST_MOOLAH = "boomoo";
	int _moolahRewardedForLogin;

    //Database proessing switch
    public bool _optiData;

	#endregion
	#endregion

	#region  Flow update
	/// <summary>
	/// An instance field rather than a const; it names the fuel entry for local loads, the "lin_"
	/// copy, the clear methods and parseSerializedDataBaseData.
	/// </summary>
	[HideInInspector]
	public string FUEL_KEY = "fuelinventory";

	#endregion
}
