/*
 * Drives the end-of-level results screen as a per-frame state machine over NGUI widgets. While a
 * level is played, the static AddGoalReport snapshots goal results into a shared list, and
 * currency events add to cowbell and cash counters. OnShowScreen turns that snapshot into
 * slot-ordered UI data, grants XP and trophy points, saves progression and unlock data, and enters
 * the first display state (waiting on a win, fail intro on a loss). Update then calls UpdateState
 * every frame; each state polls its widgets' tween state and calls ChangeState to move through
 * cowbells, cash, score, XP, four goal slots, golden mower, high score and complete. Score is
 * summed with AddScore and pushed to the counter only through UpdateScoreCounter. When _wantSkip
 * is set, each state applies its result at once and hands on.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using GameDefines;

public class Screen_GameOver : ProjectScreenBase, IPlayerLevelSource
{
	#region Inner Classes

	/// <summary>
	/// Snapshot of one MissionGoal's result, filled by AddGoalReport and read by OnShowScreen
	/// (slots, rewards, icons) and ShowCompleteButtons (mow progress). _numStars and _maxStars are
	/// always written as 0.
	/// </summary>
	private class GoalReportData
	{
		public string _goalTitle;
		public bool _isAchieved;
		/// <summary>
		/// Read as a fraction of completion: ShowCompleteButtons compares it against 1.0 after
		/// adding 0.25.
		/// </summary>
		public float _progress;
		public int _numStars;
		public int _maxStars;
		public bool _requiredForWin;
		public int _score;
		public int _goalId;
		public int _xp;
		/// <summary>
		/// Selects the base icon in ResolveGoalIcon and, with _goalId, is the key passed to
		/// GetRewarded/SetRewarded.
		/// </summary>
		public EMissionGoal _type;
		/// <summary>
		/// Sprite name shown as an overlay or replacement icon. It stays null when the goal has no
		/// GUI icon and its type is not Boost, Points, Time or Destroy, or when it is a Boost goal
		/// of an unlisted boost type.
		/// </summary>
		public string _itemIcon;

	}

	#endregion //Inner Classes

	#region Types

	/// <summary>
	/// Order of play differs from declaration order: waiting, cowbells, cash, score, XP (win only),
	/// goal 1 to 4, golden mower, high score, complete. Fail intro replaces waiting on a loss and
	/// leads into score.
	/// </summary>
	public enum DISPLAY_STATE
	{
		STATE_WAITING_SCREEN,
		STATE_COWBELLS,
		STATE_CASH,
		STATE_SCORE,
		STATE_XP,
		STATE_GOAL_1,
		STATE_GOAL_2,
		STATE_GOAL_3,
		STATE_GOAL_4,
		STATE_HI_SCORE,
		STATE_GOLDEN_MOWER,
		STATE_COMPLETE,
		STATE_FAIL_INTRO,
	}

	/// <summary>
	/// Only the goal states and the golden mower state use these values. Goals step through score,
	/// XP, level-up, mower upgraded, boost slot, booster and complete. The golden mower uses trophy
	/// and score.
	/// </summary>
	public enum DISPLAY_SUBSTATE
	{
		SUBSTATE_SCORE,
		SUBSTATE_XP,
		SUBSTATE_LEVELUP,
		SUBSTATE_MOWER_UPGRADED,
		SUBSTATE_BOOST_SLOT,
		SUBSTATE_BOOSTER,
		SUBSTATE_COMPLETE,
		SUBSTATE_TROPHY,
	}

	/// <summary>
	/// Rewards for one goal slot, indexed by the sorted slot index rather than report order.
	/// OnShowScreen fills it, and the boost unlock callbacks set the unlock flags during
	/// playerGainXP.
	/// </summary>
	private struct GoalRewards
	{
		public int _scoreRewarded;
		public int _xpRewarded;
		/// <summary>
		/// Player level and XP right after this goal's XP was granted. UpdateGoal copies them to
		/// the screen-wide cache when the XP display ends, so the resource bar advances one goal at
		/// a time.
		/// </summary>
		public int _cachedPlayerLevel;
		public int _cachedPlayerXP;
		public bool _didLevelUp;
		public bool _wasBoostSlotUnlocked;
		public bool _wasBoostUnlocked;
	}

	/// <summary>
	/// Inspector-assigned widgets for one goal slot. Array index equals the sorted slot index, so
	/// required goals use the first entries.
	/// </summary>
	[System.Serializable]
	public class GoalUIInfo
	{
		public UILabel label;
		public UISprite goalTypeIcon;
		public UISprite goalIcon;
		public UISprite goalIconOverlay;
		public ScreenObjectTransitionWidget _metPanelWidget;
		public UISprite _tickRef;
		public UISprite _crossRef;
		public BuzzElement _crossBuzz;

		public ScreenObjectTransitionWidget _scoreIconDisplay;
		public UILabel _scoreLabel;

		public ScreenObjectTransitionWidget _xpIconDisplay;
		public UILabel _xpLabel;
	}

	#endregion //Types

	#region Constants

	/// <summary>
	/// Seconds the score flash takes to fade. Update sets alpha to remaining time / 0.2, so with
	/// 0.1 s left the alpha is 0.5.
	/// </summary>
	const float FLASH_TWEEN_DUR = 0.2f;
	private const string PROFILE_PICTURE_TYPE = "square";

	private const string SOUND_RESULT_CASH		= "Hud_PickupPremiumCurrency";
	private const string SOUND_RESULT_COWBELL	= "Hud_PickupGameCurrency";
	private const string SOUND_RESULT_XP		= "Hud_ResultXP";
	private const string SOUND_RESULT_SCORE		= "Hud_ResultScore";
	private const string SOUND_RESULT_HISCORE	= "Hud_ResultHighScore";
	private const string SOUND_RESULT_CROSS		= "Hud_ResultCross";
	private const string SOUND_RESULT_TICK 		= "Hud_ResultTick";
	private const string SOUND_RESULT_TROPHY	= "Hud_ResultTrophy";

	public const string GOALICON_COLLECT_COWBELLS 	= "Goal_CollectCowbells";
	public const string GOALICON_DESTRUCTION 		= "Goal_Destruction";
	public const string GOALICON_MOWGRASS 			= "Goal_MowGrass";
	public const string GOALICON_SEARCH 			= "Goal_Search";
	public const string GOALICON_SKILL 				= "Goal_Skill";
	public const string GOALICON_TRIGGER 			= "Goal_Trigger";
	/// <summary>
	/// When ResolveGoalIcon returns this name, OnShowScreen enables the overlay sprite and sets it
	/// to the goal's _itemIcon.
	/// </summary>
	public const string GOALICON_USE_ITEM 			= "Goal_UseItemBG";
	public const string GOALICON_COMBO				= "Goal_Combo";

	public const string LOCALIZE_WIN = "Results.TitleWin";
	public const string LOCALIZE_FAIL = "Results.TitleFail";

	/// <summary>
	/// Once two non-share results in a row have been counted, Continue goes to "Share" only when
	/// the trophy or a new high score was achieved.
	/// </summary>
	private const int MAX_NO_SHARE_ACTION_COUNT = 2;

	#endregion //Constants


	#region Variables

	// ====== extern variables
	public UISprite _tutorialPointer;
	public Color colorSuccess;
	public Color colorFail;

	public UILabel _labelMainGoalProgress;
	public UILabel _labelSubGoalProgress;

	public ScreenObjectTransitionWidget _levelUpWidget;
	public ScreenObjectTransitionWidget _boostSlotUpgradeWidget;
	public ScreenObjectTransitionWidget _boostUpgradeWidget;
	public ScreenObjectTransitionWidget _mowerUpgradedWidget;
	public PeriodicGlow _continueButtonGlow;

	public ScreenObjectTransitionWidget _highScoreWidget;

	public UIWidget _goldenMowerBase;
	public ScreenObjectTransitionWidget _goldenMower;
	public ScreenObjectTransitionWidget _goldenMowerScoreIcon;
	public UILabel _goldenMowerScoreLabel;

	public ScreenObjectTransitionWidget _scoreWidgetCowbell;
	public UILabel _scoreLabelCowbell;

	public ScreenObjectTransitionWidget _scoreWidgetCash;
	public UILabel _scoreLabelCash;

	public ScreenObjectTransitionWidget _scoreWidgetScore;
	public UILabel _scoreLabelScore;

	/// <summary>
	/// Each entry is switched to the "Default" set on every show.
	/// </summary>
	public ScreenObjectTransitionWidget[] _panelWidgets = null;

	public MirevexNGUILocalize _titleLocalise;
	public UILabel _subTitle;
	public UISprite _scoreFlash;

	public UITexture _facebookIcon;

	public UIWidget _facebookNotSignedInContent;
	public UIWidget _facebookSignedInContent;

	public Leaderboard _leaderboardRef;

	public UIWidget _failedSpiltMilk;
	public GameObject _failedElementsRoot;
	public UILabel _failedObjectiveLabel;
	public UISprite _failedObjectiveSprite;
	public BuzzElement _failedBuzz;

	public ScoreCounter _scoreCounter;

	public UIGrid _progressionButtonGrid;
	public UIButton _continueButton;
	public UIButton _replayButton;
	public UIButton _extraTimeButton;
	public UIButton _extraGrassButton;
	public UIButton _extraScoreButton;
	public UIButton _skipButton;

	public GoalUIInfo[] goalUIInfo;

	public Texture2D defaultPlayerIcon;

	public FacebookInviteButton _inviteButton = null;

	public UISprite _leaderboardLoadingWidget = null;
	public UILabel _hiScore;

	public UIButton _googleAchievementsButton;
	public UIButton _googleLeaderboardsButton;

	public UIButton _gameCenterAchievementsButton;
	public UIButton _gameCenterLeaderboardsButton;

	public UISprite _scrollBarBG;
	public UISprite _scrollBar;
	public UIDragObject _dragRef;


	/// <summary>
	/// Scroll limit for the leaderboard drag, set by finishSetup from the row count. _sbMin and
	/// _sbMax are the scroll bar's mapped range, set by setupHighScorePanel.
	/// </summary>
	private float _maxScrollY;
	private float _sbMin;
	private float _sbMax;

	// ====== internal variables
	private DISPLAY_STATE _currentState;
	private DISPLAY_SUBSTATE _currentSubState;

	/// <summary>
	/// Shared by the cowbell, cash and score states. True while the element's tween-in is playing.
	/// When the widget goes idle with the flag set, it is tweened out; idle with the flag clear
	/// means the tween-out ended and the state advances.
	/// </summary>
	private bool _tweeningElementIn;

	/// <summary>
	/// Filled by the currency event callbacks during play. Each is shown once and then zeroed in
	/// its Start method, or cleared by ResetScores.
	/// </summary>
	private int _cowbellsCollected;
	private int _cashCollected;
	private int _scoreCollected;

	private float _scoreFlashTime;

	/// <summary>
	/// Tween-in flags for each stage of the goal and trophy animations. Each is cleared by the
	/// update code that tweens its widget out, which is how UpdateGoal tells a finished widget from
	/// one that has not started.
	/// </summary>
	private bool _tweeningObjectiveScore;
	private bool _tweeningObjectiveXP;
	private bool _tweeningLevelUp;
	private bool _tweeningBoostSlot;
	private bool _tweeningBoost;
	private bool _tweeningMowerUpgraded;
	private bool _tweeningGoldenMowerScore;
	/// <summary>
	/// Sum of every AddScore call since the last show or ResetScores. The on-screen counter lags
	/// until UpdateScoreCounter pushes it, which lets score appear in steps tied to animations.
	/// </summary>
	private int _currentScoreRunningTotal;

	private bool _missionWon;
	private bool _hasAdvancedTutorial;

	private bool _isWantLeaderboard;

	/// <summary>
	/// Sized to the displayed goal count on each show and indexed by slot.
	/// </summary>
	private GoalRewards[] _goalRewards;
	/// <summary>
	/// Keeps the boost unlock subscriptions from being added more than once per instance. OnDestroy
	/// removes them.
	/// </summary>
	private bool _isBoostCallbacksAdded;
	/// <summary>
	/// Holds a slot index only for the duration of playerGainXP, so boost unlocks raised inside
	/// that call are credited to the goal whose XP caused them. At all other times it is null and
	/// unlock events are ignored.
	/// </summary>
	private int? _cachedGoalIndex = null;

	/// <summary>
	/// Level and XP returned through IPlayerLevelSource. On a win they start at the pre-reward
	/// values and step forward per goal while the resource bar uses this screen as its override.
	/// </summary>
	private int _cachedPlayerLevel;
	private int _cachedPlayerXP;
	/// <summary>
	/// Mission score saved for this show; it is displayed when a new high score is reached.
	/// </summary>
	private int _totalScore;
	/// <summary>
	/// High score read before the saves in OnShowScreen. StartStateHighScore compares it with a
	/// fresh read to detect a new record.
	/// </summary>
	private int _oldScore;

	/// <summary>
	/// Starts true for every show and is cleared by any displayed goal that was not achieved. With
	/// zero reports it stays true.
	/// </summary>
	private bool _achievedGoldenMower;
	private int _goldenMowerScore;
	/// <summary>
	/// True on any show after the first since OnLevelStart, or after the skip button is pressed.
	/// Every Start method checks it and jumps ahead.
	/// </summary>
	private bool _wantSkip;

	/// <summary>
	/// Set while a Facebook login started here is in progress. All button handlers return early
	/// while it is set.
	/// </summary>
	private bool _isWaitingForLogin;

    #endregion //Variables

    /// <summary>
    /// Goal reports keyed by slot index: required goals take slots 0 upward, and optional goals
    /// follow after all required ones.
    /// </summary>
    private Dictionary<int, GoalReportData> _sortedData = new Dictionary<int, GoalReportData>();
	/// <summary>
	/// Static, so the login-status subscription in Awake is added once per process even if the
	/// screen is created again.
	/// </summary>
	private static bool _isDoneStaticInit = false;
	/// <summary>
	/// Consecutive share results that were not an action. A share action or any login status change
	/// resets it to 0.
	/// </summary>
	private static int _noShareActionCounter = 0;

	//============== fuel additions =======================
	static int _showScreenCount = 0;
	/// <summary>
	/// Limits fuel consumption on a loss to once between calls to OnLevelStart, even if the screen
	/// is shown several times.
	/// </summary>
	static bool _hasConsumedFuel = false;
	
	/// <summary>
	/// Set from outside through Subtitle and copied into the subtitle label on each show.
	/// </summary>
	private static string	_subtitle;
	/// <summary>
	/// Null until Reset runs, and while it is null AddGoalReport drops every goal.
	/// </summary>
	private static List<GoalReportData>	_goalReportData;
	
	//====================================================================





	// ======== Static properties

	private static Screen_GameOver _instance = null;
	/// <summary>
	/// The most recently registered instance, cleared in OnDestroy.
	/// </summary>
	public static Screen_GameOver _pInstance
	{
		get	{	return _instance;	}
	}

	public static string Subtitle
	{
		set { _subtitle = value; }
	}

	/// <summary>
	/// Set when the high score state runs and read by OnContinuePressed to decide on the share
	/// screen.
	/// </summary>
	public static bool _pIsHighScoreAchieved
	{
		get;
		private set;
	}

	/// <summary>
	/// Copy of _achievedGoldenMower made during OnShowScreen.
	/// </summary>
	public static bool _pIsTrophyAchieved
	{
		get;
		private set;
	}

	// ====== IPlayerLevelSource implementation

	int IPlayerLevelSource._pPlayerLevel
	{
		// Returns the stepped cache rather than the live progression values, so the resource bar
		// follows the reward animation.
		get	{	return _cachedPlayerLevel;	}
	}

	int IPlayerLevelSource._pPlayerXP
	{
		get	{	return _cachedPlayerXP;	}
	}

	// ====== static methods

	public static void AddGoalReport(ref MissionGoal goal)
	{
		
		// Reports arriving before Reset has created the list are discarded.
		if(_goalReportData == null)
		{
			return;
		}
		
		// make sure we are evaluating a potentially good goal
		if(goal == null)
		{
			return;
		}
		// Goals not flagged to show a result never reach the results screen.
		if(!goal._pIsShowResult)
		{
			return;
		}
		
		// Copies the goal's values now, so later changes to the goal do not affect the report.
		GoalReportData goalReportData = new GoalReportData();

		goalReportData._goalTitle	= goal.GetResultText();
		goalReportData._isAchieved	= goal._pIsAchieved;
		goalReportData._progress	= goal._pCurrentProgress;
		goalReportData._numStars	= 0;
		goalReportData._maxStars	= 0;
		goalReportData._requiredForWin = goal._pIsRequiredForWin;
		goalReportData._score		= goal._pScore;
		goalReportData._goalId 		= goal._pUid;
		goalReportData._xp			= goal._pXpWorth;
		goalReportData._type		= goal._pType;

		// An explicit GUI icon name wins. Otherwise an icon is picked from the goal type, or from
		// the boost type for boost goals.
		if(goal._pGuiIconName == null)
		{
			if(goal._pType == EMissionGoal.Boost)
			{
				MissionGoal_Boost goalBoost = (MissionGoal_Boost)goal;

				string boostIcon = null;

				// Boost types not listed here leave the icon null.
				switch(goalBoost._pBoostType)
				{
				case GameDefines.EBoostType.BAR_HEALTH:{boostIcon = "boostIcons_Health";}break;
				case GameDefines.EBoostType.DAMAGE:{boostIcon = "boostIcons_DamageBlast";}break;
				case GameDefines.EBoostType.MAGNET:{boostIcon = "boostIcons_Magnet";}break;
				case GameDefines.EBoostType.RADIUS:{boostIcon = "boostIcons_MowingBoost";}break;
				case GameDefines.EBoostType.REVERSE_TIME:{boostIcon = "boostIcons_TimeLapse";}break;
				case GameDefines.EBoostType.SHIELD_MOWER:{boostIcon = "boostIcons_Shield";}break;
				case GameDefines.EBoostType.SPEED:{boostIcon = "boostIcons_Speed";}break;
				case GameDefines.EBoostType.TAIL:{boostIcon = "boostIcons_TailBoost";}break;
				case GameDefines.EBoostType.TIGHT_TURN:{boostIcon = "boostIcons_Maneuver";}break;
				case GameDefines.EBoostType.POWER_PLAY:{boostIcon = "BoostPanelIcon";}break;
				}

				goalReportData._itemIcon = boostIcon;
			}
			else if(goal._pType == EMissionGoal.Points)
			{
				goalReportData._itemIcon = "score_leaderboardIcon";
			}
			else if(goal._pType == EMissionGoal.Time)
			{
				goalReportData._itemIcon = "boostIcons_TimeLapse";
			}
			else if(goal._pType == EMissionGoal.Destroy)
			{
				goalReportData._itemIcon = "boostIcons_DamageBlast";
			}
		}
		else
		{
			goalReportData._itemIcon = goal._pGuiIconName;
		}

		_goalReportData.Add(goalReportData);
	}

	/// <summary>
	/// Counts how many results in a row were not a share action; any action resets the count.
	/// </summary>
	public static void OnShareAction(bool isAction)
	{
		if (isAction)
		{
			_noShareActionCounter = 0;
		}
		else
		{
			_noShareActionCounter++;
		}
	}

	private static void ResetShareActionCounter()
	{
		_noShareActionCounter = 0;
	}

	/// <summary>
	/// Replaces the report list with an empty one, which also allows AddGoalReport to store
	/// reports.
	/// </summary>
	public static void Reset()
	{
		_goalReportData	= new List<GoalReportData>();
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();

		// Publishes the instance before subscribing, so the currency callbacks fill this object's
		// counters.
		_instance = this;

		GameplayEvents._pGameCurrencyAwarded._pCallbacks += OnCowbellAwarded;
		GameplayEvents._pPremiumCurrencyAwarded._pCallbacks += OnCashAwarded;

		// Starts each registration with an empty report list.
		Reset();
	}

	/// <summary>
	/// Each frame advances the state machine, refreshes service buttons, starts a pending
	/// leaderboard load, animates the loading spinner, clamps the leaderboard drag and fades the
	/// score flash.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// update the state
		UpdateState();

		// refresh here because sometimes login events might not happen when we need them, so just keep checking
		refreshGameServicesButtons();

		// if we can request the leaderboard, trigger request
		bool shouldEnableLoadingWidget = _isWaitingForLogin;

		// The leaderboard loads only after login is ready and the result sequence has reached
		// complete. Until then the spinner shows and dragging is disabled.
		if(_isWantLeaderboard) // we want the leaderboard loaded...
		{
			// ... check if we can show it
			if(DatabaseManager.Instance != null && DatabaseManager.Instance._pIsLoggedInAndReady && _currentState == DISPLAY_STATE.STATE_COMPLETE)
			{
				_isWantLeaderboard = false;
				_leaderboardRef.OnShow();
			}
			else // We can't show it, show the loading custom cursor
			{
				shouldEnableLoadingWidget = true;
				_dragRef.enabled = false;
			}
		}

		// Spins the loading sprite 90 degrees per second of RealTime.deltaTime; after 2 s it has
		// turned 180 degrees.
		if(shouldEnableLoadingWidget)
		{
			_leaderboardLoadingWidget.enabled = true;
			Vector3 eulers = _leaderboardLoadingWidget.transform.eulerAngles;
			eulers.z += 90.0f * RealTime.deltaTime;
			_leaderboardLoadingWidget.transform.eulerAngles = eulers;
		}
		else
		{
			_leaderboardLoadingWidget.enabled = false;
			_dragRef.enabled = true;
		}

		// do the custom scroll bars
		if(!shouldEnableLoadingWidget)
		{
			Vector3 dragPos = _dragRef.transform.localPosition;
			// Clamps the drag offset to 0.._maxScrollY and stops drag momentum at either limit.
			// The y <= 0 test runs first, so a negative limit clamps to 0.
			if(_dragRef.enabled)
			{
				if(dragPos.y <= 0.0f)
				{
					dragPos.y = 0.0f;
					_dragRef.CancelMovement();
				}
				else if(dragPos.y >= _maxScrollY)
				{
					dragPos.y = _maxScrollY;
					_dragRef.CancelMovement();
				}
				_dragRef.transform.localPosition = dragPos;

				// The scroll bar's y is derived with MathHelper.Lerp from the drag offset using
				// 0/_maxScrollY and _sbMin/_sbMax, and is then written negated.
				Vector3 sbPos = _scrollBar.transform.localPosition;
				sbPos.y = MathHelper.Lerp(0.0f, _sbMin, _maxScrollY, _sbMax, dragPos.y);
				_scrollBar.transform.localPosition = -sbPos;
			}
		}

		// FlashScore sets the timer to 0.2 s. Alpha falls linearly to 0 and is held at 0
		// afterwards.
		if(_scoreFlashTime > 0)
		{
			_scoreFlashTime -= RealTime.deltaTime;
			_scoreFlash.alpha = _scoreFlashTime / FLASH_TWEEN_DUR;
		}
		else
		{
			_scoreFlash.alpha = 0;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// do the static setup
		if (!_isDoneStaticInit)
		{
			// Any login status change resets the share counter, whatever the change is.
			DatabaseManager._pOnLoginStatusChanged += delegate(DatabaseManager.ELoginStatusChange change, DatabaseManager.LoginResponseData data)
			{
				ResetShareActionCounter();
			};

			_isDoneStaticInit = true;
		}
	}

	/// <summary>
	/// Undoes the subscriptions from OnRegisterScreen and OnShowScreen. Boost managers are checked
	/// first because they may already be gone.
	/// </summary>
	void OnDestroy()
	{
		_instance = null;
		GameplayEvents._pGameCurrencyAwarded._pCallbacks -= OnCowbellAwarded;
		GameplayEvents._pPremiumCurrencyAwarded._pCallbacks -= OnCashAwarded;
		// The boost callbacks were added only if the screen was shown, but removing a handler that
		// was never added has no effect.
		if (Screen_BoostSelect.Instance != null)
		{
			Screen_BoostSelect.Instance._pOnBoostSlotUnlocked -= OnBoostSlotUnlocked;
		}
		if (ManagerBoost._pExists)
		{
			ManagerBoost._pInstance._pOnBoostUnlocked -= OnBoostUnlocked;
		}
	}

	//============== fuel additions =======================
	public void OnLevelStart()
	{
		// Starts a new level attempt: the next show plays in full and may consume fuel once more.
		_showScreenCount = 0;
		_hasConsumedFuel = false;
	}
	//===================================================================
	
	protected override void OnShowScreen()
	{
		// Runs once per show and does all the bookkeeping up front: resetting widgets, sorting and
		// rewarding goals, trophy points, tutorial and unlock progress, and saves. It ends by
		// choosing the first display state.
		base.OnShowScreen();

		SoundManager.SetPitchMusic(1.0f);	// make sure in-game fail music is reset to normal pitch

		setupHighScorePanel();
		// Scroll limits are computed from the leaderboard's row count, after setupHighScorePanel
		// has zeroed the drag position.
		finishSetup(_leaderboardRef._rows.Length);

		_isWaitingForLogin = false;

		_tutorialPointer.enabled = false;

		// Every show after the first in the same attempt skips the animations.
		_wantSkip = _showScreenCount > 0;

		// Specific order not to show high score tick too early, it's all a bit brittle
		refreshGameServicesButtons();

		playerProgressionFacade playerProgression = playerProgressionFacade.Instance;
		MissionSession session = playerProgression._pSession;
		
		// The session's win flag picks the title, the milk or golden mower base, the reward path
		// and the first state.
		_missionWon = session._pHasWon;

		// TRACKING
		if (Facades<TrackingFacade>.Instance != null)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("Level",	GlobalDefines._pCurrentMissionIndex.ToString());

			if (_missionWon)
			{
				Facades<TrackingFacade>.Instance.LogParameterMetric("Levels Success", parameters);
			}
			else
			{
				Facades<TrackingFacade>.Instance.LogParameterMetric("Levels Failed", parameters);
			}
		}

		// The golden mower base is shown only on a win and the spilt milk only on a loss.
		if(_goldenMowerBase != null)
		{
			_goldenMowerBase.gameObject.SetActive(_missionWon);
		}

		if(_failedSpiltMilk != null)
		{
			_failedSpiltMilk.gameObject.SetActive(!_missionWon); // we dont want this milk spillage on a good win...
		}
		
		if(_missionWon) // we won!
		{
			// Toggle the right title panel
			_titleLocalise.key = LOCALIZE_WIN;
		}
		else // we lost :(
		{
			// Toggle the right title panel
			_titleLocalise.key = LOCALIZE_FAIL;
		}

		_titleLocalise.AssignTextFromKey();
		
		// Reset the score updater
		_currentScoreRunningTotal = 0;

		// Add the current score to what we collected today
		_scoreCollected = Mathf.RoundToInt(ManagerPoints._pInstance._pTotalComboScore);

		// The subtitle is whatever the static setter held last; nothing here clears it.
		_subTitle.text = _subtitle;
		
		// Clear my scorepanel
		_scoreCounter.SetScore(0, 0.0f);

		// =============== TWEEN STUFF
		
		// Tween out the panels
		string setName = "Default";
		// Puts every panel and result widget back to its "Default" set and tween-in start pose, so
		// a repeat show starts hidden.
		for (int i = 0, count = _panelWidgets.Length; i < count; ++i)
		{
			_panelWidgets[i].TryChangeSet(setName);
		}

		// Each of the cowbell, cash and score widgets gets its tween-in start position, colour and
		// scale.
		_scoreWidgetCowbell.TryChangeSet(setName);
		_scoreWidgetCowbell.SetToTweenInStartPos();
		_scoreWidgetCowbell.SetToTweenInStartColor();
		_scoreWidgetCowbell.SetToTweenInStartScale();

		_scoreWidgetCash.TryChangeSet(setName);
		_scoreWidgetCash.SetToTweenInStartPos();
		_scoreWidgetCash.SetToTweenInStartColor();
		_scoreWidgetCash.SetToTweenInStartScale();
		
		_scoreWidgetScore.TryChangeSet(setName);
		_scoreWidgetScore.SetToTweenInStartPos();
		_scoreWidgetScore.SetToTweenInStartColor();
		_scoreWidgetScore.SetToTweenInStartScale();

		_levelUpWidget.SetToTweenInStartPos();
		_boostSlotUpgradeWidget.SetToTweenInStartPos();
		_boostUpgradeWidget.SetToTweenInStartPos();
		_mowerUpgradedWidget.SetToTweenInStartPos();

		_highScoreWidget.SetToTweenInStartColor();
		_highScoreWidget.SetToTweenInStartScale();

		_goldenMower.SetToTweenInStartColor();
		_goldenMower.SetToTweenInStartScale();

		// The golden mower score icon is optional, so every use of it is guarded.
		if (_goldenMowerScoreIcon != null)
		{
			_goldenMowerScoreIcon.SetStateConsideredTweenedIn(false);
			_goldenMowerScoreIcon.SetToTweenInStartColor();
			_goldenMowerScoreIcon.SetToTweenInStartPos();
			_goldenMowerScoreIcon.SetToTweenInStartScale();
		}

		// Count how many we have
		int reportCount = _goalReportData.Count;
		int goalIconCount = goalUIInfo != null ? goalUIInfo.Length : 0;
		// More reports than UI slots are trimmed: with 5 reports and 4 slots, an error is logged
		// and only the first 4 are counted, rewarded and shown.
		if (reportCount > goalIconCount)
		{
			Debug.LogError("[Screen_GameOver] Attempted to show " + reportCount + ", but max is " + goalIconCount, gameObject);
			reportCount = goalIconCount;
		}

		// Totals for the "achieved/total" labels, split by whether a goal is required for the win.
		int numMainGoal = 0;
		int numSubGoal = 0;
		int numMainGoalAchieved = 0;
		int numSubGoalAchieved = 0;

		// Null reports are skipped in this count.
		for(int i = 0; i < reportCount; ++i)
		{
			if(_goalReportData[i] == null)
			{
				continue;
			}

			if(_goalReportData[i]._requiredForWin)
			{
				numMainGoal += 1;
			}
			else
			{
				numSubGoal += 1;
			}
		}

		// Required goals take slots from 0 and optional goals from numMainGoal. For reports [opt,
		// req, opt, req], numMainGoal is 2, so they land in slots 2, 0, 3, 1.
		int requiredCounter = 0;
		int extraCounter = numMainGoal;

		_sortedData.Clear();

		// One reward entry per displayed slot, zeroed on each show.
		_goalRewards							= new GoalRewards[reportCount];

		// Assumed earned until a displayed goal turns out unachieved.
		_achievedGoldenMower						= true;

		// Subscribes once so unlocks raised during playerGainXP below can be credited to a goal
		// slot.
		if(!_isBoostCallbacksAdded)
		{
			Screen_BoostSelect.Instance._pOnBoostSlotUnlocked += OnBoostSlotUnlocked;
			ManagerBoost._pInstance._pOnBoostUnlocked +=OnBoostUnlocked;

			_isBoostCallbacksAdded = true;
		}

		// Before any XP is granted, caches the current level and XP and makes the resource bar
		// read from this screen. It then shows pre-reward values until each goal's XP display
		// ends.
		if(_missionWon)
		{
			_cachedPlayerLevel = playerProgression._pPlayerLevel;
			_cachedPlayerXP = playerProgression._pPlayerXP;

			Screen_ResourceBar.Instance._pPlayerLevelSourceOverride = this;
		}

		// Writes each report into its slot: rewards, tracking, labels, icons and widget resets.
		for(int i = 0; i < reportCount; ++i)
		{
			bool isAchieved = _goalReportData[i]._isAchieved;
			bool requiredForWin = _goalReportData[i]._requiredForWin;
			int itemIndex;

			if(requiredForWin)
			{
				itemIndex = requiredCounter;
				++requiredCounter;
			}
			else
			{
				itemIndex = extraCounter;
				++extraCounter;
			}
			
			// From here on, slot-indexed data comes from _sortedData, not report order.
			_sortedData[itemIndex] = _goalReportData[i];
			
			if(isAchieved)
			{
				//==============================
				if (Facades<TrackingFacade>.Instance != null)
				{
					Dictionary<string, string> result_index_params = new Dictionary<string, string>();
					result_index_params.Add("Mission",	"Mission " + i);

					Facades<TrackingFacade>.Instance.LogParameterMetric("Results: Level " + GlobalDefines._pCurrentMissionIndex, result_index_params);



					Dictionary<string, string> result_level_params = new Dictionary<string, string>();
					result_level_params.Add("Level",	GlobalDefines._pCurrentMissionIndex.ToString());

					Facades<TrackingFacade>.Instance.LogParameterMetric("Results: Mission "  + i, result_level_params);
				}
				//==============================



				// We checked the goal - Do a count on how many we achieved
				if(requiredForWin)
				{
					numMainGoalAchieved += 1;
				}
				else
				{
					numSubGoalAchieved += 1;
				}

				// Set up the reward score
				_goalRewards[itemIndex]._scoreRewarded		= _goalReportData[i]._score;

				// Apply game changers
				if(GameChangers._pGameChangerScore)
				{
					// The score game changer multiplies by 1.25 and rounds: 1000 becomes 1250, and
					// 333 becomes 416.25, rounded to 416.
					_goalRewards[itemIndex]._scoreRewarded	= (int)Mathf.Round(_goalRewards[itemIndex]._scoreRewarded * 1.25f) ;
				}

				// XP is only granted on a win, and only while progression reports this goal id and
				// type as not yet rewarded. The goal is marked rewarded afterwards, so a later win
				// of the same goal shows score only.
				if(_missionWon && playerProgression != null && playerProgression.GetRewarded(_goalReportData[i]._goalId, _goalReportData[i]._type) == false)
				{
					_goalRewards[itemIndex]._xpRewarded			= _goalReportData[i]._xp;

					// Opens the window in which OnBoostSlotUnlocked and OnBoostUnlocked write into
					// this slot's rewards.
					_cachedGoalIndex = itemIndex;

					// apply to the level until the first level resets
					_goalRewards[itemIndex]._didLevelUp		= playerProgression.playerGainXP (_goalReportData[i]._xp);

					// Closes the window so unlock events raised later are ignored.
					_cachedGoalIndex = null;

					// Records level and XP after this goal's XP; the resource bar is moved to
					// these values when the goal's XP display ends.
					_goalRewards[itemIndex]._cachedPlayerLevel	= playerProgression._pPlayerLevel;
					_goalRewards[itemIndex]._cachedPlayerXP		= playerProgression._pPlayerXP;

					playerProgression.SetRewarded(_goalReportData[i]._goalId, _goalReportData[i]._type);
				}
			}
			else
			{
				// Any missed displayed goal, required or not, denies the trophy.
				_achievedGoldenMower					= false;
			}



			//	Screen_GameOver and Screen_HUD have hardcoded indexes.  So if you are changing a
			//	icon name, change the hardcoded indexes as well in Screen_HUD.
			goalUIInfo[itemIndex].label.text			= _goalReportData[i]._goalTitle;
			
			goalUIInfo[itemIndex].label.color			= _goalReportData[i]._isAchieved ? colorSuccess : colorFail;

			// The type-based icon is resolved first, and the overlay is only used for the generic
			// item background.
			string imgName								= ResolveGoalIcon(_goalReportData[i]);
			goalUIInfo[itemIndex].goalIcon.spriteName	= imgName;
			
			// Only the generic item background icon gets the item sprite drawn on top.
			bool shouldIconUseOverlay					= (imgName == GOALICON_USE_ITEM);
			goalUIInfo[itemIndex].goalIconOverlay.enabled= shouldIconUseOverlay;
			if(shouldIconUseOverlay)
			{
				goalUIInfo[itemIndex].goalIconOverlay.spriteName	= _goalReportData[i]._itemIcon;
			}

			// Collect and Destroy goals replace the base icon with the item icon, which may be
			// null.
			if(_goalReportData[i]._type == EMissionGoal.Collect || _goalReportData[i]._type == EMissionGoal.Destroy)
			{
				goalUIInfo[itemIndex].goalIcon.spriteName	= _goalReportData[i]._itemIcon;
			}

			// Resets the met panel and the score and XP icons to their start pose, so
			// StartStateGoal can tween them in.
			goalUIInfo[itemIndex]._metPanelWidget.SetStateConsideredTweenedIn(false);
			goalUIInfo[itemIndex]._metPanelWidget.SetToTweenInStartScale();

			goalUIInfo[itemIndex]._scoreIconDisplay.SetStateConsideredTweenedIn(false);
			goalUIInfo[itemIndex]._scoreIconDisplay.SetToTweenInStartColor();
			goalUIInfo[itemIndex]._scoreIconDisplay.SetToTweenInStartPos();
			goalUIInfo[itemIndex]._scoreIconDisplay.SetToTweenInStartScale();

			goalUIInfo[itemIndex]._xpIconDisplay.SetStateConsideredTweenedIn(false);
			goalUIInfo[itemIndex]._xpIconDisplay.SetToTweenInStartColor();
			goalUIInfo[itemIndex]._xpIconDisplay.SetToTweenInStartPos();
			goalUIInfo[itemIndex]._xpIconDisplay.SetToTweenInStartScale();
			
			// The failed objective panel shows the last required goal in report order, because
			// each one overwrites the previous.
			if (requiredForWin)
			{
				_failedObjectiveLabel.text = _goalReportData[i]._goalTitle;
				_failedObjectiveSprite.spriteName = imgName;
			}
		}

		// show the golden mower and hide the missed text if wasn't failed or missed text
		_pIsTrophyAchieved = _achievedGoldenMower;
		// Trophy points come from the mission definition. The displayed value is read back from
		// ManagerPoints after ScoreTrophyAchieved has applied them.
		if (_achievedGoldenMower)
		{
			//==============================
			if (Facades<TrackingFacade>.Instance != null)
			{
				Dictionary<string, string> trophy_level_params = new Dictionary<string, string>();
				trophy_level_params.Add("Level",	GlobalDefines._pCurrentMissionIndex.ToString());

				Facades<TrackingFacade>.Instance.LogParameterMetric("Results: Trophy", trophy_level_params);
			}
			//==============================
			
			int scoreReward = session._pMissionDef._pTrophyPointsWorth;
			ManagerPoints._pInstance.ScoreTrophyAchieved(scoreReward);
			_goldenMowerScore = Mathf.RoundToInt(ManagerPoints._pInstance._pTrophyScore);
		}

		// Read before the saves below, so it is the record as it stood before this result.
		int hiScore = (int)playerProgression._pCurrentMissionHighScore;
		_hiScore.text = hiScore.ToString();
		_oldScore = hiScore;

		// Shown as "achieved/total", e.g. 1 of 2 required goals gives "1/2".
		_labelMainGoalProgress.text = numMainGoalAchieved + "/" + numMainGoal;
		_labelSubGoalProgress.text = numSubGoalAchieved + "/" + numSubGoal;
		
		// Login state chooses between the signed-in and signed-out Facebook content, the invite
		// button and the leaderboard request.
		bool isLoggedIn = DatabaseManager.Instance != null && DatabaseManager.Instance._pIsLoggedInAndReady;

		_facebookNotSignedInContent.gameObject.SetActive(!isLoggedIn);
		_facebookSignedInContent.gameObject.SetActive(isLoggedIn);

		if(_inviteButton != null)
		{
			_inviteButton.gameObject.SetActive(isLoggedIn);
			_inviteButton.RefreshReward();
		}
		
		if(isLoggedIn)
		{
			// The profile picture callback sets the icon. The progress callback always returns
			// true.
			Facades<FacebookFacade>.Instance.GetProfilePic(PROFILE_PICTURE_TYPE, delegate(Texture2D texture)
			{
				_facebookIcon.mainTexture = texture;
			}, delegate(float p)
			{
				return true;
			});

			// Only marks the leaderboard as wanted; Update calls OnShow once login is ready and
			// the sequence is complete.
			_isWantLeaderboard = true;
			_leaderboardRef.clearRows();
		}
		else
		{
			_isWantLeaderboard = false;
			_facebookIcon.mainTexture = defaultPlayerIcon;
		}

		// A skipping show hides both skip and end buttons. The end buttons appear when the state
		// machine reaches complete.
		if (_wantSkip)
		{
			HideSkipButton();
			HideCompleteButtons();
		}
		else
		{
			ShowSkipButton();
		}

		// Is this screen part of the tutorial
		_hasAdvancedTutorial = false;
		bool opensNextMission = false;
		
		// Loss handling: fuel, resetting the first tutorial level's currency, and resetting the
		// radiator tutorial.
		if(!_missionWon)
		{
			//============= fuel usage =============
			if (fuelManager.Instance != null && playerProgression._pTutorialLevel > GlobalDefines.TUTORIAL_UNLOCK_RADIATOR)
			{
				// Fuel is only used past the radiator tutorial level, and at most once per
				// attempt.
				if (_hasConsumedFuel == false)
				{
					fuelManager.Instance.fuelConsumed();
					_hasConsumedFuel = true;
				}
			}
			//===================================================================
			
			if (playerProgression._pTutorialLevel == 0 && GlobalDefines._pCurrentMissionId == 1)
			{
				// Zero out the currency 
				playerProgression.setCurrency(0, Currencies.COW_BELLS);
				playerProgression.setCurrency(0, Currencies.POUND_NOTES);
			}

			// Losing on the radiator tutorial level resets its HUD progress and clears the boost
			// slots.
			if(playerProgression._pTutorialLevel == GlobalDefines.TUTORIAL_UNLOCK_RADIATOR)
			{
				// reset cooldowns on lose
				TutorialManager.Instance._tutorial3HudStates = 0;
				TutorialManager.Instance._tutorial3InGameReached = false;

				// strip boost
				playerProgression._ci.clearSlots();
			}
		}
		else
		{
			// Advance tutorial
			if(playerProgression._pTutorialLevel == GlobalDefines.TUTORIAL_UNLOCK_STEERING)
			{
				// hide steering unlock
				Screen_HUD.Instance.hideTutorialSteering();
			}

			if(playerProgression._pTutorialLevel == GlobalDefines.TUTORIAL_UNLOCK_BOOST_SLOT)
			{
				// clear out boosts
				GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.NUM_BOOST_TYPES;
				Screen_HUD.Instance.hideTutorialBoost();
			}

			// Within the steering to radiator tutorial range, a win advances the tutorial by one
			// when the saved stats' _mainGoal is false. Those stats are read before
			// SaveCurrentMission below.
			if (playerProgression._pTutorialLevel >= GlobalDefines.TUTORIAL_UNLOCK_STEERING && playerProgression._pTutorialLevel <= GlobalDefines.TUTORIAL_UNLOCK_RADIATOR)
			{
				// Have we beat the level
				playerProgressionFacade.MissionStats missionStats = playerProgression.getSavedMissionSessionStats(GlobalDefines._pCurrentMissionIndex, false);

				if(!missionStats._mainGoal)
				{				
					// NO - just increment the tutorial level by one
					++playerProgression._pTutorialLevel;
					TutorialManager.Instance.saveTutorialProgress(true);

					// we have made the tutorial level increase, allow it to be undone if we didn't win
					_hasAdvancedTutorial = true;
				}
			}

			// A negative current mission index skips the unlock entirely.
			int nextMissionIndex = GlobalDefines._pCurrentMissionIndex + 1;

			if(GlobalDefines._pCurrentMissionIndex >= 0)
			{
				// Unlock the next mission, we passed this one
				playerProgressionFacade.MissionStats nextMissionStats = playerProgression.getMissionStats(nextMissionIndex);
				// Unlocks and saves the next mission locally only if it exists and is still
				// locked.
				if(nextMissionStats != null && !nextMissionStats._unlocked)
				{
					nextMissionStats._unlocked = true;
					playerProgression.SaveMissionLocal(nextMissionIndex);

					// Only a logged-in player triggers the online save further down.
					if(isLoggedIn)
					{
						opensNextMission = true;
					}

					GlobalDefines._levelUnlocked = true;
				}
			}
		}

		// Reports the level result to the game services facade with the total mission score, win
		// flag and trophy.
		GameServicesFacade_OURMOW.Instance.saveLevel(GlobalDefines._pCurrentMissionIndex, (int)ManagerPoints._pInstance._pTotalMissionScore, _missionWon, _achievedGoldenMower);

		// Kept for the high score display, which shows this total rather than the re-read high
		// score.
		_totalScore = (int)ManagerPoints._pInstance._pTotalMissionScore;
		
		// Save the fact we've completed this level
		playerProgression.SaveCurrentMission(_achievedGoldenMower);

		// Save the newly opened level to the online database
		if (opensNextMission == true)
		{
			// Runs only when this win newly unlocked a mission and the player is logged in.
			playerProgression.SaveAllMissionDataOnline(null);
		}

		// now "complete" the rest of the screen
		if(_missionWon)
		{
			// Both paths first play a result sound and then enter a state. On a win, waiting holds
			// until the screen's tween-in is done.
			PlaySound("Hud_Success", 0.0f);

			ChangeState(DISPLAY_STATE.STATE_WAITING_SCREEN);
		}
		else
		{
			PlaySound("Hud_Failure", 0.0f);
			ChangeState(DISPLAY_STATE.STATE_FAIL_INTRO);
		}

		//============== fuel additions =======================
		_showScreenCount++;
		//===================================================================
	}

	/// <summary>
	/// Called every frame, because sign-in can change at any time. The Game Center buttons are
	/// always hidden here.
	/// </summary>
	private void refreshGameServicesButtons()
	{
		bool isSignedIn = GameServicesFacade.Instance._pIsSignedIn;
		setBtnVisible(_googleAchievementsButton, isSignedIn);
		setBtnVisible(_googleLeaderboardsButton, isSignedIn);

		setBtnVisible(_gameCenterAchievementsButton, false);
		setBtnVisible(_gameCenterLeaderboardsButton, false);
	}
	
	void saveToDBComplete()
	{
		Debug.LogError("DATA SAVED TO DB <> " + _totalScore);
	}

	private void setBtnVisible(UIButton btnObject, bool isEnabled)
	{
		// Calls SetActive only when activeInHierarchy differs from the wanted value, so a null
		// button is ignored.
		if (btnObject == null || btnObject.gameObject.activeInHierarchy == isEnabled)
		{
			return;
		}

		btnObject.gameObject.SetActive(isEnabled);
	}

	public void OnSignInPressed()
	{
		// Each button handler returns early while a login started from this screen is pending.
		if (_isWaitingForLogin)
		{
			return;
		}

		GameServicesFacade.Instance.signIn(null);
	}

	public void OnLeaderboardServicePressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		GameServicesFacade_OURMOW.Instance.showLeaderboardUI(GlobalDefines._pCurrentMissionIndex);
	}

	public void OnAchievementsServicePressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		GameServicesFacade.Instance.showAchievementUI();
	}

	protected override void OnExitScreen()
	{
		base.OnExitScreen();

		// Gives the resource bar back its usual level source, even if the sequence never reached
		// complete.
		Screen_ResourceBar.Instance._pPlayerLevelSourceOverride = null;

		ResetScores();

		if(AdFacade.Instance != null)
		{
			if(AdFacade.Instance._pDoesSupportInterstitial)
			{
				// Interstitials are only requested past tutorial level 3, and only when the ad
				// facade supports them.
				if(playerProgressionFacade.Instance._pTutorialLevel > 3)
				{
					AdFacade.Instance.showInterstitial("PostResutls", new SupportedAdManagers[]{SupportedAdManagers.ADMOB, SupportedAdManagers.IAD});
				}
			}
		}
	}
	
	public void FlashScore()
	{
		// Restarts the fade; Update lowers the alpha from 1 to 0 over 0.2 s.
		_scoreFlashTime = FLASH_TWEEN_DUR;
	}

	private string ResolveGoalIcon(GoalReportData data)
	{
		// Several goal types share the generic item background, which turns on the item overlay in
		// OnShowScreen.
		switch(data._type)
		{
			case EMissionGoal.Boost: 	{ return GOALICON_USE_ITEM; }
			case EMissionGoal.Collect: 	{ return GOALICON_COLLECT_COWBELLS; }
			case EMissionGoal.Combo:	{ return GOALICON_COMBO; }
			case EMissionGoal.Destroy: 	{ return GOALICON_DESTRUCTION; }
			case EMissionGoal.Exit: 	{ return GOALICON_USE_ITEM; }
			case EMissionGoal.Health: 	{ return GOALICON_SKILL; }
			case EMissionGoal.Mow: 		{ return GOALICON_MOWGRASS; }
			case EMissionGoal.Points: 	{ return GOALICON_USE_ITEM; }
			case EMissionGoal.Time: 	{ return GOALICON_USE_ITEM; }
		}
		// Goal types not listed give no icon name.
		return null;
	}

	#region Screen State

	private void ChangeState(DISPLAY_STATE newState)
	{
		// Start methods often call ChangeState again, so one call can pass through several states
		// in the same frame. With _wantSkip set, cowbells passes through cash, score and XP into
		// goal 1 at once.
		_currentState = newState;
		#region Which state
		switch(_currentState)
		{
		// Each state has a Start method called once here and an Update method polled by
		// UpdateState.
		case DISPLAY_STATE.STATE_WAITING_SCREEN:
			StartStateWaitingScreen();
			break;

		case DISPLAY_STATE.STATE_COWBELLS:
			StartStateCowbells();
			break;

		case DISPLAY_STATE.STATE_CASH:
			StartStateCash();
			break;

		case DISPLAY_STATE.STATE_SCORE:
			StartStateScore();
			break;

		case DISPLAY_STATE.STATE_XP:
			StartStateXP();
			break;

		case DISPLAY_STATE.STATE_GOAL_1:
			StartStateGoal(0, DISPLAY_STATE.STATE_GOAL_2);
			break;

		case DISPLAY_STATE.STATE_GOAL_2:
			StartStateGoal(1, DISPLAY_STATE.STATE_GOAL_3);
			break;

		case DISPLAY_STATE.STATE_GOAL_3:
			StartStateGoal(2, DISPLAY_STATE.STATE_GOAL_4);
			break;

		// The last goal slot hands on to the golden mower, not the high score.
		case DISPLAY_STATE.STATE_GOAL_4:
			StartStateGoal(3, DISPLAY_STATE.STATE_GOLDEN_MOWER);
			break;

		case DISPLAY_STATE.STATE_GOLDEN_MOWER:
			StartStateGoldenMower();
			break;

		case DISPLAY_STATE.STATE_HI_SCORE:
			StartStateHighScore();
			break;

		case DISPLAY_STATE.STATE_COMPLETE:
			StartStateComplete();
			break;

		case DISPLAY_STATE.STATE_FAIL_INTRO:
			StartStateFailIntro();
			break;

		default:
			break;
		}
		#endregion
	}
	
	private void UpdateState()
	{
		// Runs every frame from Update; the called method decides when to call ChangeState.
		switch(_currentState)
		{
		case DISPLAY_STATE.STATE_WAITING_SCREEN:
			UpdateStateWaitingScreen();
			break;

		case DISPLAY_STATE.STATE_COWBELLS:
			UpdateStateCowbells();
			break;
			
		case DISPLAY_STATE.STATE_CASH:
			UpdateStateCash();
			break;
			
		case DISPLAY_STATE.STATE_SCORE:
			UpdateStateScore();
			break;
			
		case DISPLAY_STATE.STATE_XP:
			UpdateStateXP();
			break;

		case DISPLAY_STATE.STATE_GOAL_1:
			UpdateStateGoal(0, DISPLAY_STATE.STATE_GOAL_2);
			break;
			
		case DISPLAY_STATE.STATE_GOAL_2:
			UpdateStateGoal(1, DISPLAY_STATE.STATE_GOAL_3);
			break;
			
		case DISPLAY_STATE.STATE_GOAL_3:
			UpdateStateGoal(2, DISPLAY_STATE.STATE_GOAL_4);
			break;
			
		case DISPLAY_STATE.STATE_GOAL_4:
			UpdateStateGoal(3, DISPLAY_STATE.STATE_GOLDEN_MOWER);
			break;

		case DISPLAY_STATE.STATE_GOLDEN_MOWER:
			UpdateStateGoldenMower();
			break;

		case DISPLAY_STATE.STATE_HI_SCORE:
			UpdateStateHighScore();
			break;

		case DISPLAY_STATE.STATE_COMPLETE:
			UpdateStateComplete();
			break;

		case DISPLAY_STATE.STATE_FAIL_INTRO:
			UpdateStateFailIntro();
			break;

		default:
			break;
		}
	}
	
	private void StartStateWaitingScreen()
	{}

	private void UpdateStateWaitingScreen()
	{
		// Waits until the screen's own tween-in has finished before showing the first result.
		if(_pCurrentTweenType == ScreenTweenType.TweenIn)
		{
			return;
		}

		ChangeState(DISPLAY_STATE.STATE_COWBELLS);
	}
	
	private void StartStateCowbells()
	{
		// Skipped shows and zero cowbells both go straight to cash without showing the widget.
		if (_wantSkip)
		{
			ChangeState(DISPLAY_STATE.STATE_CASH);
			return;
		}

		if (_cowbellsCollected > 0)
		{
			_scoreLabelCowbell.text = _cowbellsCollected.ToString();
			// Zeroed once shown, so a later show cannot display the same cowbells again.
			_cowbellsCollected = 0;
		}
		else
		{
			ChangeState(DISPLAY_STATE.STATE_CASH);
			return;
		}

		PlaySound(SOUND_RESULT_COWBELL, 0.3f);

		_scoreWidgetCowbell.TryChangeSet("Default");
		_scoreWidgetCowbell.TweenIn();
		_tweeningElementIn = true;
	}

	private void UpdateStateCowbells()
	{
		// The widget plays in, then out; the resource bar flashes and the state advances only
		// after the tween-out is idle.
		if(_scoreWidgetCowbell._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			if(_tweeningElementIn)
			{
				_tweeningElementIn = false;
				_scoreWidgetCowbell.TweenOut();

			}
			else
			{
				Screen_ResourceBar.Instance.FlashCowbells();
				ChangeState(DISPLAY_STATE.STATE_CASH);
			}
		}
	}
	
	private void StartStateCash()
	{
		if (_wantSkip)
		{
			ChangeState(DISPLAY_STATE.STATE_SCORE);
			return;
		}

		// Same pattern as cowbells: skipped or zero cash goes straight to the score state.
		if (_cashCollected > 0)
		{
			_scoreLabelCash.text = _cashCollected.ToString();
			_cashCollected = 0;
		}
		else
		{
			ChangeState(DISPLAY_STATE.STATE_SCORE);
			return;
		}

		PlaySound(SOUND_RESULT_CASH, 0.3f);

		_scoreWidgetCash.TryChangeSet("Default");
		_scoreWidgetCash.TweenIn();
		_tweeningElementIn = true;
	}
	
	private void UpdateStateCash()
	{
		// Idle with the flag set means the tween-in finished, so it tweens out. Idle with the flag
		// clear means the tween-out finished.
		if(_scoreWidgetCash._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			if(_tweeningElementIn)
			{
				_tweeningElementIn = false;
				_scoreWidgetCash.TweenOut();
			}
			else
			{
				Screen_ResourceBar.Instance.FlashCash();
				ChangeState(DISPLAY_STATE.STATE_SCORE);
			}
		}
	}
	
	private void StartStateXP()
	{
		// Both branches go straight to the first goal slot.
		if (_wantSkip)
		{
			ChangeState(DISPLAY_STATE.STATE_GOAL_1);
			return;
		}
		
		// move to next screen
		ChangeState(DISPLAY_STATE.STATE_GOAL_1);
	}

	private void UpdateStateXP()
	{}

	/// <summary>
	/// Shows the tick or cross for one slot, then either applies the result at once (skip) or
	/// starts the score tween that UpdateGoal follows. Empty slots move straight on to the next
	/// state.
	/// </summary>
	private void StartStateGoal(int goalIndex, DISPLAY_STATE nextState)
	{
		// A level with fewer goals than slots has nothing to show in the slots left over.
		if (!_sortedData.ContainsKey(goalIndex))
		{
			ChangeState(nextState);
			return;
		}

		// Sorted data is keyed by slot, so goalIndex selects the slot's report.
		bool isAchieved = _sortedData[goalIndex]._isAchieved;

		// for now start assuming score state
		_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_SCORE;

		if (isAchieved)
		{
			PlaySound(SOUND_RESULT_TICK);
		}
		else
		{
			PlaySound(SOUND_RESULT_CROSS);
		}
		// Tick and cross are toggled so only the one for the result is visible when the met panel
		// tweens in.
		goalUIInfo[goalIndex]._tickRef.enabled = isAchieved;
		goalUIInfo[goalIndex]._crossRef.enabled = !isAchieved;

		goalUIInfo[goalIndex]._metPanelWidget.TweenIn();

		if(!isAchieved)
		{
			goalUIInfo[goalIndex]._crossBuzz.BuzzForSeconds(0.5f);
		}

		// When skipping, the score is added and shown now, and the next slot starts in the same
		// frame.
		if(_wantSkip)
		{
			SetGoalImmediate(goalIndex);
			ChangeState(nextState);
		}
		else
		{
			EvalScoreDisplay(goalIndex);
		}

	}

	private void UpdateStateGoal(int goalIndex, DISPLAY_STATE nextState)
	{
		// Polled each frame until UpdateGoal says every sub-stage of this slot has finished.
		if(UpdateGoal(goalIndex))
		{
			ChangeState(nextState);
		}
	}

	private string PrintXPValue(int xp)
	{
		return xp.ToString();
	}

	private void SetGoalImmediate(int goalIndex)
	{
		// Adds the goal's score without animation. The counter is updated only when there was
		// score to add.
		EvalScoreDisplay(goalIndex, true);
		if (_goalRewards[goalIndex]._scoreRewarded > 0)
		{
			UpdateScoreCounter("Goal " + goalIndex);
		}
	}

	private bool UpdateGoal(int goalIndex)
	{
		// A slot only counts as done once its met panel is idle, whatever the sub-state.
		bool completed = goalUIInfo[goalIndex]._metPanelWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE;
		
		// Sub-states chain: score, then XP (win with XP), then level-up, mower upgraded and the
		// optional boost slot and booster. COMPLETE has no branch, so it returns true as soon as
		// the met panel is idle.
		if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_SCORE)
		{
			completed = completed && (!_tweeningObjectiveScore && goalUIInfo[goalIndex]._scoreIconDisplay._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			UpdateScoreDisplay(goalIndex);
			
			goalUIInfo[goalIndex]._scoreLabel.MarkAsChanged();
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{
				if(_goalRewards[goalIndex]._scoreRewarded > 0)
				{
					UpdateScoreCounter("Goal " + goalIndex);
					FlashScore();
				}

				// _tweeningObjectiveXP is set by EvalScoreDisplay only on a win with XP to show.
				// Without it, the slot completes from the score sub-state.
				if(_tweeningObjectiveXP && _missionWon)
				{
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_XP;
					completed = false;
					
					goalUIInfo[goalIndex]._xpIconDisplay.TweenIn();
					goalUIInfo[goalIndex]._xpLabel.text = PrintXPValue(_goalRewards[goalIndex]._xpRewarded);
				}
			}
		}
		
		else if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_XP)
		{
			completed = completed && (!_tweeningObjectiveXP && goalUIInfo[goalIndex]._xpIconDisplay._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			UpdateXPDisplay(goalIndex);
			
			goalUIInfo[goalIndex]._xpLabel.MarkAsChanged();
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{
				// Moves the resource bar to this goal's post-XP level and XP.
				_cachedPlayerLevel = _goalRewards[goalIndex]._cachedPlayerLevel;
				_cachedPlayerXP = _goalRewards[goalIndex]._cachedPlayerXP;
				Screen_ResourceBar.Instance.Refresh();

				// A level-up is shown only when not skipping. Otherwise the slot ends after XP.
				if(_goalRewards[goalIndex]._didLevelUp && !_wantSkip)
				{
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_LEVELUP;
					completed = false;
					
					_tweeningLevelUp = true;
					_levelUpWidget.TweenIn();
				}
				else
				{
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_COMPLETE;
				}
			}
		}
		
		else if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_LEVELUP)
		{
			// Level-up plays in; when idle with the flag set, the sound plays and it tweens out.
			// The next idle frame completes the stage and always goes on to mower upgraded.
			completed = completed && (!_tweeningLevelUp && _levelUpWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{
				completed = false;

				_tweeningMowerUpgraded = true;
				_mowerUpgradedWidget.TweenIn();

				_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_MOWER_UPGRADED;
			}
			else if(_tweeningLevelUp && _levelUpWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
			{
				PlaySound("Hud_LevelUp");
				_levelUpWidget.TweenOut();
				_tweeningLevelUp = false;
			}
		}
		
		else if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_MOWER_UPGRADED)
		{
			// After mower upgraded, the boost slot widget is shown first if a slot was unlocked,
			// then the boost widget if a boost was unlocked, otherwise the slot completes.
			completed = completed && (!_tweeningMowerUpgraded && _mowerUpgradedWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{

				// These flags were set by the unlock callbacks while this goal's XP was being
				// granted.
				if(_goalRewards[goalIndex]._wasBoostSlotUnlocked)
				{
					completed = false;
					// Unlock boost slot widget
					_tweeningBoostSlot = true;
					_boostSlotUpgradeWidget.TweenIn();
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_BOOST_SLOT;
				}
				else if(_goalRewards[goalIndex]._wasBoostUnlocked)
				{
					completed = false;
					// Unlock boost widget
					_tweeningBoost = true;
					_boostUpgradeWidget.TweenIn();
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_BOOSTER;
				}
				else
				{
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_COMPLETE;
				}
			}
			else if(_tweeningMowerUpgraded && _mowerUpgradedWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
			{
				_mowerUpgradedWidget.TweenOut();
				_tweeningMowerUpgraded = false;
			}
		}
		
		else if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_BOOST_SLOT)
		{
			// Same in-then-out pattern; after the boost slot, a boost unlocked for the same goal
			// is still shown.
			completed = completed && (!_tweeningBoostSlot && _boostSlotUpgradeWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{
				if(_goalRewards[goalIndex]._wasBoostUnlocked)
				{
					completed = false;
					// Unlock boost widget
					_tweeningBoost = true;
					_boostUpgradeWidget.TweenIn();
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_BOOSTER;

				}
				else
				{
					_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_COMPLETE;
				}

			}
			else if(_tweeningBoostSlot && _boostSlotUpgradeWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
			{
				_boostSlotUpgradeWidget.TweenOut();
				_tweeningBoostSlot = false;
			}
		}

		else if(_currentSubState == DISPLAY_SUBSTATE.SUBSTATE_BOOSTER)
		{
			// The booster stage is always the last before COMPLETE.
			completed = completed && (!_tweeningBoost && _boostUpgradeWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE);
			
			// if it's still the right sub state after the update, keep evalin'  
			if (completed)
			{
				_currentSubState = DISPLAY_SUBSTATE.SUBSTATE_COMPLETE;
			}
			else if(_tweeningBoost && _boostUpgradeWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
			{
				_boostUpgradeWidget.TweenOut();
				_tweeningBoost = false;
			}
		}
		
		// False keeps UpdateStateGoal polling this slot, and true moves to the next state.
		return completed;
	}

	private void EvalScoreDisplay(int goalID, bool evalOnly = false)
	{
		// With evalOnly true, only the score total changes, and no labels, tweens or flags are
		// touched (the skip path).
		if (!evalOnly) _tweeningObjectiveXP = false;

		// Unachieved goals add no score and start no tweens, so UpdateGoal completes once the met
		// panel is idle.
		if(_sortedData[goalID]._isAchieved)
		{
			int score = _goalRewards[goalID]._scoreRewarded;
			if (!evalOnly) 
			{
				goalUIInfo[goalID]._scoreLabel.text = score.ToString();
				goalUIInfo[goalID]._scoreIconDisplay.TweenIn();
			}
			// Adds to the running total now; the counter shows it only when UpdateScoreCounter
			// runs after the icon's tween-out.
			AddScore(score, "Goal " + goalID);
			if (!evalOnly) _tweeningObjectiveScore = true;

			// The XP stage is queued only on a win with XP actually granted for this goal.
			if (!evalOnly && _missionWon && _goalRewards[goalID]._xpRewarded > 0)
			{
				_tweeningObjectiveXP = true;
			}
		}
	}

	private void UpdateScoreDisplay(int goalID)
	{
		// Idle while the flag is set means the score icon's tween-in ended, so it plays the sound
		// and tweens out.
		if(_tweeningObjectiveScore && goalUIInfo[goalID]._scoreIconDisplay._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			PlaySound(SOUND_RESULT_SCORE);
			goalUIInfo[goalID]._scoreIconDisplay.TweenOut();
			_tweeningObjectiveScore = false;
		}
	}
	
	private void UpdateXPDisplay(int goalID)
	{
		// Same pattern for the XP icon.
		if(_tweeningObjectiveXP && goalUIInfo[goalID]._xpIconDisplay._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			PlaySound(SOUND_RESULT_XP);
			goalUIInfo[goalID]._xpIconDisplay.TweenOut();
			_tweeningObjectiveXP = false;
		}
	}
	private void StartStateScore()
	{
		// When skipping, collected score is added and shown at once before moving on.
		if (_wantSkip)
		{
			if (_scoreCollected > 0)
			{
				AddScore(_scoreCollected, "Collected");
			}
			UpdateScoreCounter("Collected");
			ChangeState(DISPLAY_STATE.STATE_XP);
			return;
		}

		// The collected score is added to the total at the start, but the counter shows it only
		// after the widget's tween-out.
		if (_scoreCollected > 0)
		{
			_scoreLabelScore.text = _scoreCollected.ToString();
			AddScore(_scoreCollected, "Collected");
		}
		else
		{
			ChangeState(DISPLAY_STATE.STATE_XP);
			return;
		}

		_scoreWidgetScore.TryChangeSet("Default");
		_scoreWidgetScore.TweenIn();
		_tweeningElementIn = true;
	}
	
	private void UpdateStateScore()
	{
		if(_scoreWidgetScore._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			if(_tweeningElementIn)
			{
				_tweeningElementIn = false;
				_scoreWidgetScore.TweenOut();
				PlaySound(SOUND_RESULT_SCORE);
			}
			else
			{
				FlashScore();
				UpdateScoreCounter("Collected");
				// On a loss the XP state is bypassed, though on a win that state only hands on to
				// goal 1.
				ChangeState(_missionWon ? DISPLAY_STATE.STATE_XP : DISPLAY_STATE.STATE_GOAL_1);
				// Cleared after showing, so a repeat show adds nothing twice.
				_scoreCollected = 0;
			}
		}
	}
	
	private void StartStateHighScore()
	{
		playerProgressionFacade playerProgression = playerProgressionFacade.Instance;

		int hiScore = (int)playerProgression._pCurrentMissionHighScore;
		// A higher re-read means the saves in OnShowScreen raised the record during this show.
		_pIsHighScoreAchieved = (hiScore > _oldScore);

		// On a new high score, both paths show _totalScore in the label and counter and play the
		// high score widget. Only the unskipped path plays the sound and waits for the tween.
		if (_wantSkip)
		{
			if (hiScore > _oldScore)
			{
				_hiScore.text = _totalScore.ToString();
				_scoreCounter.SetScore(_totalScore, 0.0f, false);
				_highScoreWidget.TweenIn();
			}
			ChangeState(DISPLAY_STATE.STATE_COMPLETE);
			return;
		}
		// Did we manage to get a highscore?
		if (hiScore > _oldScore)
		{
			// Sets the counter to the full total, replacing the running total at this point.
			_hiScore.text = _totalScore.ToString();
			
			_scoreCounter.SetScore(_totalScore, 0.0f, false);

			PlaySound(SOUND_RESULT_HISCORE);
			_highScoreWidget.TweenIn();
		}
		else
		{
			ChangeState(DISPLAY_STATE.STATE_COMPLETE);
		}
	}

	private void UpdateStateHighScore()
	{
		// Moves to complete once the high score widget's tween is idle.
		if(_highScoreWidget._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE)
		{
			ChangeState(DISPLAY_STATE.STATE_COMPLETE);
		}
	}

	private void StartStateGoldenMower()
	{
		// did we get the trophy?
		if(!_achievedGoldenMower)
		{
			// no? hide me
			EndStateGoldenMower(false);
			return;
		}

		// Adds the trophy points to the running total before any animation, so the skip path can
		// just push the counter.
		EvalGoldenMowerScore();

		// if we skip, immediately store the score and move to next screen
		if (_wantSkip)
		{
			EndStateGoldenMower(false);
			return;
		}

		// if we won, continue here, otherwise skip ahead
		if(_missionWon)
		{
			// yes? ching sound, spin trophy
			PlaySound(SOUND_RESULT_TROPHY);
			
			// show me
			_goldenMower.TweenIn();

			// The trophy sub-state waits for the trophy tween before the score icon is shown.
			_currentSubState	= DISPLAY_SUBSTATE.SUBSTATE_TROPHY;
		}
		else
		{
			// If its the fail screen, skip the trophy animation
			StartGoldenMowerScore();
		}
	}

	private void UpdateStateGoldenMower()
	{

		// The trophy sub-state waits for the spin, and the score sub-state waits for the score
		// icon's tween in and out.
		switch (_currentSubState)
		{
			case DISPLAY_SUBSTATE.SUBSTATE_TROPHY:
				// If skip was pressed during the spin, the score icon is not shown.
				if (_goldenMower._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE) 
				{
					if (_wantSkip)
					{
						EndStateGoldenMower(false);
					}
					else
					{
						StartGoldenMowerScore();
					}
				}
				break;
			case DISPLAY_SUBSTATE.SUBSTATE_SCORE:
				// Without a score icon there is no tween to wait for.
				if(_goldenMowerScoreIcon == null)
				{
					// Without a score icon the state ends at once with a flash.
					EndStateGoldenMower(true);
					return;
				}

				// if we are waiting for tweening, do the stuff
				if(_goldenMowerScoreIcon._pTweenType == ScreenObjectTransitionWidget.TweenType.IDLE) 
				{
					// we tween'd in, cleanup
					if(_tweeningGoldenMowerScore)
					{
						// The first idle frame after tween-in starts the tween-out; the next idle
						// frame ends the state.
						EndGoldenMowerScore();
					}
					else
					{
						EndStateGoldenMower(true);
					}
				}

				break;
			default:
				break;
		}

	}

	private void EvalGoldenMowerScore()
	{
		// Only adds points when the trophy was earned; the label is optional.
		if(_achievedGoldenMower)
		{
			AddScore(_goldenMowerScore, "Golden Mower");

			if (_goldenMowerScoreLabel != null)
				_goldenMowerScoreLabel.text = _goldenMowerScore.ToString();
		}
	}

	private void StartGoldenMowerScore()
	{
		// show trophy score +xx
		PlaySound(SOUND_RESULT_SCORE);

		// The sub-state and flag are set even without an icon. UpdateStateGoldenMower then ends
		// the state when the icon is null.
		if (_goldenMowerScoreIcon != null)
		{
			_goldenMowerScoreIcon.TweenIn();
		}

		_currentSubState		= DISPLAY_SUBSTATE.SUBSTATE_SCORE;
		_tweeningGoldenMowerScore	= true;
	}

	private void EndGoldenMowerScore()
	{
		// hide trophy score
		if (_goldenMowerScoreIcon != null)
		{
			_goldenMowerScoreIcon.TweenOut();
		}

		_tweeningGoldenMowerScore	= false;
	}

	private void EndStateGoldenMower(bool doFlashScore)
	{
		// On skip or no-spin paths the trophy is snapped to its end pose so it still appears when
		// earned.
		if(_achievedGoldenMower && !_goldenMower._pConsideredTweenedIn)
		{
			_goldenMower.SetStateConsideredTweenedIn(true);
			_goldenMower.SetToTweenInEndColor();
			_goldenMower.SetToTweenInEndPos();
			_goldenMower.SetToTweenInEndScale();
		}
		// Pushes the total including trophy points, then moves on to the high score check.
		UpdateScoreCounter("Golden Mower");
		if(doFlashScore)
		{
			FlashScore();
		}
		ChangeState(DISPLAY_STATE.STATE_HI_SCORE);
	}

	private void StartStateFailIntro()
	{
		// nothing right now
		{}
	}


	private void UpdateStateFailIntro()
	{
		// Moves on on the first frame the screen reports a tween-in, with a short buzz, into the
		// score state.
		if(_pCurrentTweenType == ScreenTweenType.TweenIn)
		{
			_failedBuzz.BuzzForSeconds(0.25f);

			ChangeState(DISPLAY_STATE.STATE_SCORE);
		}

	}

	private void StartStateComplete()
	{
		// From here the resource bar shows live progression values again.
		Screen_ResourceBar.Instance._pPlayerLevelSourceOverride = null;

		ShowCompleteButtons();
	}

	private void UpdateStateComplete()
	{
		{}
		// nothing right now
	}

	#endregion //Screen State

	public void ResetScores()
	{
		// Clears the running total and collected counters so the next show starts from zero.
		_currentScoreRunningTotal = 0;
		_cowbellsCollected = 0;
		_cashCollected = 0;
		_scoreCollected = 0;
	}

	/// <summary>
	/// Continue button was pressed
	/// </summary>
	public void OnContinuePressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		FacebookFacade facebookFacade = Facades<FacebookFacade>.Instance;

		// Offers the share screen on a win when logged in to Facebook and under the no-share
		// limit, or when the trophy or a high score was achieved. With the counter at 2 and
		// neither achieved, it goes to Continue.
		if (_missionWon)
		{
			if (_noShareActionCounter < MAX_NO_SHARE_ACTION_COUNT || _pIsTrophyAchieved || _pIsHighScoreAchieved)
			{
				if (facebookFacade != null && facebookFacade._pIsLoggedIn)
				{
					Navigate("Share", false);
					return;
				}
			}
		}
		
		Navigate("Continue", false);
	}

	public void OnRetryPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		// Must run before navigating so a retry undoes the tutorial step taken on this win.
		CheckUndoTutorialProgress();

		Navigate("Retry", false);
	}

	public void OnTimeGameChangerPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		// Each game changer button opens its popup with the background hidden, tagged with the
		// "Game Over" source.
		GameChangers.ApplyGameChanger( GameDefines.EGameChangerType.TIME
			,GameChangers.EPopupAction.SETUP_SHOW | GameChangers.EPopupAction.HIDE_BACKGROUND
			,null
			,"Game Over"
		);
	}

	public void OnGrassGameChangerPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		GameChangers.ApplyGameChanger( GameDefines.EGameChangerType.GRASS
			,GameChangers.EPopupAction.SETUP_SHOW | GameChangers.EPopupAction.HIDE_BACKGROUND
			,null
			,"Game Over"
		);
	}

	public void OnScoreGameChangerPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		GameChangers.ApplyGameChanger( GameDefines.EGameChangerType.SCORE
			,GameChangers.EPopupAction.SETUP_SHOW | GameChangers.EPopupAction.HIDE_BACKGROUND
			,null
			,"Game Over"
		);
	}

	public void OnSkipPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		// States not started yet jump ahead; a goal already animating finishes its current
		// sub-stages before the next Start sees the flag.
		_wantSkip = true;

		// The end buttons appear at once, without waiting for the sequence to reach complete.
		ShowCompleteButtons();
	}

	private void CheckUndoTutorialProgress()
	{
		// Steps the tutorial back one level only if this show advanced it and the level is still
		// in the steering to vegetation range.
		playerProgressionFacade playerProgression = playerProgressionFacade.Instance;
		
		// Undo the advance of the tutorial level upon retry (the advance is done when winning)
		if (playerProgression != null && playerProgression._pTutorialLevel >= GlobalDefines.TUTORIAL_UNLOCK_STEERING && playerProgression._pTutorialLevel <= GlobalDefines.TUTORIAL_UNLOCK_VEG && _hasAdvancedTutorial)
		{
			--playerProgression._pTutorialLevel;
		}
	}

	private void setupHighScorePanel()
	{
		// Resets the leaderboard drag to the top and sets the scroll bar range to -60..60.
		Vector3 pos = _dragRef.transform.localPosition;
		pos.y = 0.0f;
		_dragRef.transform.localPosition = pos;
		_sbMin = -60.0f;
		_sbMax = 60.0f;
	}

	private void finishSetup(int hsCount)
	{
		// Re-enables the drag and scroll bar sprites before the limit is recalculated.
		_dragRef.enabled = true;
		_scrollBarBG.enabled = true;
		_scrollBar.enabled = true;

		_maxScrollY = 0.0f;
		// Rows past the first four scroll in 55-unit steps: 10 rows give (10 - 4) * 55 = 330. Four
		// or fewer give 0 or less, which the clamp below holds at 0.
		hsCount -= 4;
		_maxScrollY +=  hsCount* 55;
		
		Vector3 dragPos = _dragRef.transform.localPosition;
		
		// Same clamp and scroll bar mapping as in Update, applied once so the bar is right before
		// the first frame.
		if(dragPos.y <= 0.0f)
		{
			dragPos.y = 0.0f;
			_dragRef.CancelMovement();
		}
		else if(dragPos.y >= _maxScrollY)
		{
			dragPos.y = _maxScrollY;
			_dragRef.CancelMovement();
		}
		
		_dragRef.transform.localPosition = dragPos;
		
		Vector3 sbPos = _scrollBar.transform.localPosition;
		sbPos.y = MathHelper.Lerp(0.0f, _sbMin, _maxScrollY, _sbMax, dragPos.y);
		
		_scrollBar.transform.localPosition = -sbPos;
	}

	private void ShowCompleteButtons()
	{
		// check if we're in tutorial, no game changer buttons, just 'play again'
		bool isInTutorial = playerProgressionFacade.Instance._pTutorialLevel >= GlobalDefines.TUTORIAL_UNLOCK_STEERING && playerProgressionFacade.Instance._pTutorialLevel <= GlobalDefines.TUTORIAL_UNLOCK_VEG;

		// check if game changers already applied
		bool gcTimeApplied = GameChangers._pGameChangerTime;
		bool gcGrassApplied = GameChangers._pGameChangerGrass;
		bool gcScoreApplied = GameChangers._pGameChangerScore;
		
		// Extra time needs the mower still alive; a missing mower facade counts as not alive.
		bool mowerSurvived = (Facades<MowerFacade>.Instance != null && Facades<MowerFacade>.Instance._pMowerHealth > 0.0f);

		// Shows or hides a button and enables or disables its input through a ScreenButton, adding
		// that component when missing. Null buttons are ignored.
		Action<UIButton, bool, bool> setupButton = delegate (UIButton b, bool v, bool e)
			{
				if (b == null)
				{
					return;
				}

				b.gameObject.SetActive(v);

				ScreenButton smb = b.GetComponent<ScreenButton>();

				if (smb == null)
				{
					smb = b.gameObject.AddComponent<ScreenButton>();
				}

				smb.RequestDisableInput(!e, this);
			};

		// Continue is always shown and usable.
		setupButton(_continueButton, true, true);
		// In the tutorial, replay stays visible but its input is disabled.
		setupButton(_replayButton, true, !isInTutorial);
		// The tutorial hides all game changer buttons.
		if (isInTutorial)
		{
			setupButton(_extraTimeButton, false, true);
			setupButton(_extraGrassButton, false, true);
			setupButton(_extraScoreButton, false, true);
		}
		else
		{
			//NOTE this is similar to Screen_HUD._pShowVegetationExtend in Screen_HUD, should be checked each time one is changed

			//check if at least 75% of grass had been cut for the "longer grass" game changer to be enabled
			bool canApplyLongerGrass = false;
			//NOTE Here we don't have the MissionGoal at hand, so use the result instead to evaluate it:
			//     if it's failed, and MOW goal exist and is no more than 25% short,
			//     so with at least 75% of the grass mowed,
			//     then 'long grass' can be applied.
			if (!_missionWon)
			{
				// Longer grass is offered only on a loss, and only when a mow goal exists with at
				// least 75% progress.
				int idx = _goalReportData.FindIndex(gd => gd._type == EMissionGoal.Mow);
				if (idx >= 0)
				{
					float progress = _goalReportData[idx]._progress;
					const float first_cut_percent = 0.25f;
					// 0.8 + 0.25 = 1.05 enables it, while 0.7 + 0.25 = 0.95 does not.
					if (progress + first_cut_percent >= 1.0f)
						canApplyLongerGrass = true;
				}
			}
			
			// Each game changer is offered once per attempt, and the score one only on a win.
			setupButton(_extraTimeButton, !gcTimeApplied && mowerSurvived, true);
			setupButton(_extraGrassButton, !gcGrassApplied && canApplyLongerGrass, true);
			setupButton(_extraScoreButton, !gcScoreApplied && _missionWon, true);
		}

		if(_progressionButtonGrid != null)
		{
			// Asks the grid to re-lay out the buttons, since some may have been hidden.
			_progressionButtonGrid.repositionNow = true;
		}

		// Skip makes no sense once the end buttons are up.
		HideSkipButton();
	}
	
	private void HideCompleteButtons()
	{
		// Hides the five end buttons; the skip button is left alone.
		Action<UIButton> setupButton = delegate (UIButton b)
			{
				if (b == null)
				{
					return;
				}

				b.gameObject.SetActive(false);
			};

		setupButton(_continueButton);
		setupButton(_replayButton);
		setupButton(_extraTimeButton);
		setupButton(_extraGrassButton);
		setupButton(_extraScoreButton);
	}

	private void ShowSkipButton()
	{
		// Showing skip also hides the end buttons, so only skip is visible during the animations.
		_skipButton.gameObject.SetActive(true);
		HideCompleteButtons();
	}

	private void HideSkipButton()
	{
		_skipButton.gameObject.SetActive(false);
	}

	public void OnLoginWithFacebookPressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		// Nothing is locked or shown when there is no database manager.
		if (DatabaseManager.Instance == null)
		{
			Debug.LogWarning("[Screen_GameOver] Cannot log in because no database manager!", gameObject);
			return;
		}
		
		if (Facades<TrackingFacade>.Instance != null)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("Level",	GlobalDefines._pCurrentMissionIndex.ToString());

			// The metric name includes this GameObject's name.
			Facades<TrackingFacade>.Instance.LogParameterMetric("Facebook Login: " + name, parameters);
		}

		// Sets the flag and locks the resource bar and navigation input, so no other button on
		// this screen acts until the second callback clears them.
		_isWaitingForLogin = true;

		Screen_ResourceBar.Instance.RequestDisableInput(true, this);
		Screen_NavigationOverlay.Instance.RequestDisableInput(true, this);

		Screen_WaitingForLogin.ManualShow();

		// The first callback updates the Facebook content and queues the leaderboard when logged
		// in. The second removes the waiting overlay and the input locks, and for a logged-in
		// returning user follows the "ResetTitle" link.
		DatabaseManager.Instance.FacebookLogin(delegate
		{
			if(Facades<FacebookFacade>.Instance._pIsLoggedIn)
			{
				Facades<FacebookFacade>.Instance.GetProfilePic(PROFILE_PICTURE_TYPE, delegate(Texture2D texture)
				{
					_facebookIcon.mainTexture = texture;
				}, delegate(float p)
				{
					return true;
				});
				
				_facebookNotSignedInContent.gameObject.SetActive(false);
				_facebookSignedInContent.gameObject.SetActive(true);

				_leaderboardRef.clearRows();
				_isWantLeaderboard = true;
			}
			else
			{
				_facebookNotSignedInContent.gameObject.SetActive(true);
				_facebookSignedInContent.gameObject.SetActive(false);
			}
		}, delegate
		{
			// Always releases the waiting overlay and input locks, whether or not the login
			// succeeded.
			Screen_WaitingForLogin.ManualHide();

			_isWaitingForLogin = false;

			Screen_ResourceBar.Instance.RequestDisableInput(false, this);
			Screen_NavigationOverlay.Instance.RequestDisableInput(false, this);

			if (DatabaseManager.Instance._pIsLoggedIn && DatabaseManager.Instance._pIsReturningUser)
			{
				Facades<FlowFacade>.Instance.FollowLink("ResetTitle");
			}
		});
	}

	public void OnInvitePressed()
	{
		if (_isWaitingForLogin)
		{
			return;
		}

		PlaySoundGUINext();

		if(_inviteButton != null)
		{
			_inviteButton.DoInvite(LocalisationFacade.Instance.GetString("Share.Title"));
		}
	}

	private void OnBoostSlotUnlocked(int slotIndex)
	{
		// Unlocks raised outside this screen's playerGainXP window, or for an out-of-range slot,
		// are ignored.
		if(_cachedGoalIndex.HasValue == false)
		{
			return;
		}
		int goalIndex = _cachedGoalIndex.Value;
		if(goalIndex < 0)
		{
			return;
		}
		if(_goalRewards == null)
		{
			return;
		}
		if(goalIndex >= _goalRewards.Length)
		{
			return;
		}
		
		// The flag is picked up by UpdateGoal after the mower upgraded stage.
		_goalRewards[goalIndex]._wasBoostSlotUnlocked = true;
	}
	
	private void OnBoostUnlocked(GameDefines.EBoostType boostType)
	{
		if(_cachedGoalIndex.HasValue == false)
		{
			return;
		}
		int goalIndex = _cachedGoalIndex.Value;
		if(goalIndex < 0)
		{
			return;
		}
		if(_goalRewards == null)
		{
			return;
		}
		if(goalIndex >= _goalRewards.Length)
		{
			return;
		}
		
		_goalRewards[goalIndex]._wasBoostUnlocked = true;
	}

	private void AddScore(int score, string context)
	{
		// Only adds to the total; UpdateScoreCounter shows it.
		_currentScoreRunningTotal += score;
	}

	/// <summary>
	/// Pushes the running total to the score counter, if one is assigned.
	/// </summary>
	private void UpdateScoreCounter(string context)
	{
		if (_scoreCounter != null)
			_scoreCounter.SetScore(_currentScoreRunningTotal, 0.0f, false);
	}
	
	#region Event Callbacks

	private void OnCowbellAwarded(int amount)
	{
		// Raised by the gameplay event for game currency; the total is shown and zeroed in
		// StartStateCowbells.
		_cowbellsCollected += amount;
	}

	private void OnCashAwarded(int amount)
	{
		// Same as cowbells, for premium currency shown in the cash state.
		_cashCollected += amount;
	}
	#endregion //Event Callbacks

};
