/*
 * Runs the mission brief screen shown before a level. When the screen is shown, it reads the
 * current mission's JSON entry into a reused MissionDefinition. From that it fills the title,
 * brief text, recommended boosts, game changer ticks, goal bars, equipped boost icons and high
 * score. If the database reports a logged-in user, it then asks for a score to beat, and the reply
 * fills the name, score and profile picture. Button handlers play a sound and move through the
 * flow facade, and they do nothing while a Facebook login started here is pending. The player
 * progression facade is fetched in OnShowScreen, so handlers that read it rely on the screen
 * having been shown first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System;

using UnityEngine;
using LitJson;

public class Screen_Brief : ProjectScreenBase {
	/// <summary>
	/// Set in OnRegisterScreen, so _pInstance stays null until this screen has registered.
	/// </summary>
	private static Screen_Brief _instance = null;
	public static Screen_Brief _pInstance { get { return _instance; } }

	public GameObject _popUpRef = null;
	public GameObject _changerPanelRef = null;
	public GameObject _boostPanelRef = null;
	public UISprite _tutorialPointer = null;
	public UISprite _tutorialGoalPointer = null;
	public UISprite _tutorialBoostPointer = null;
	public UIButton _backBtnRef = null;
	public UIButton _playBtnRef = null;
	public UIButton[] _boostBtns = null;

	public UILabel _titleText = null;
	public UILabel _missionBriefLabel = null;

	public UITexture _profilePicRef = null;
	public UILabel _nameToBeat = null;
	public UILabel _scoreToBeat = null;
	public GameObject _FB_LoggedInRef = null;
	public GameObject _FB_LoggedOutRef = null;
	public UISprite _FB_Spinner = null;
	public UISprite _padLock01 = null;
	public UISprite _padLock02 = null;
	public UISprite _trophyRef = null;

	public UILabel _mainGoalLabel = null;
	public UILabel _subGoalLabel = null;

	public GameObject _hiScorePanel = null;
	public UILabel _hiScoreText = null;

	public bool _pDoFadeIn {
		get { return _doFadeIn; }
		set { _doFadeIn = value; }
	}

	/// <summary>
	/// After OnShowScreen this is the same object as dummyDef, so later config reads into dummyDef
	/// also change what this field holds.
	/// </summary>
	[HideInInspector] public MissionDefinition _missionBoostInfo = null;
	public UISprite[] _boostIconRefs = null;
	public GameObject[] _changerTicks = null;
	public UIButton[] _changerButtons = null;
	public UISprite[] _recomendedSprites = null;

	public GoalBar[] _goalBars = null;

	//npc profile pics
	public UIAtlas _npcAtlas = null;

	/// <summary>
	/// Created once in OnInitialise and refilled by ConfigData.ReadConfig each time the brief is
	/// shown, instead of allocating a new definition per mission.
	/// </summary>
	private MissionDefinition dummyDef = null;
	//reference to player progression
	private playerProgressionFacade _ppf = null;
	private bool _doFadeIn = false;
	/// <summary>
	/// True from the start of a Facebook login until its second callback runs; every button handler
	/// returns early while it is set, and Update turns the spinner.
	/// </summary>
	private bool _isWaitingForLogin = false;

	private ScreenButton _backButton = null;
	private ScreenButton _playButton = null;
	private ScreenButton[] _boostButtons = null;
	private ScreenButton[] _changerButtonsInt = null;


	/// <summary>
	/// Wraps each assigned UIButton in a ScreenButton so input can be disabled per context; the
	/// internal arrays keep the inspector arrays' indices, with null where a slot was left empty.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		if(_backBtnRef != null) {
			_backButton = _backBtnRef.EnsureComponent<ScreenButton>();
		}
		if(_playBtnRef != null) {
			_playButton = _playBtnRef.EnsureComponent<ScreenButton>();
		}
		if(_boostBtns != null) {
			_boostButtons = new ScreenButton[_boostBtns.Length];
			for(int i = 0; i < _boostBtns.Length; ++i) {
				if(_boostBtns[i] != null) {
					_boostButtons[i] = _boostBtns[i].EnsureComponent<ScreenButton>();
				}
			}
		}
		if (_changerButtons != null) {
			_changerButtonsInt = new ScreenButton[_changerButtons.Length];
			for (int i = 0; i < _changerButtons.Length; ++i) {
				if (_changerButtons[i] != null) {
					_changerButtonsInt[i] = _changerButtons[i].EnsureComponent<ScreenButton>();
				}
			}
		}
	}

	protected override void Update() {
		base.Update();
		if(_isWaitingForLogin) {
			// Turns one degree about the z axis per frame, so the spin speed follows the frame
			// rate.
			_FB_Spinner.transform.Rotate(0.0f,0.0f,1.0f);
		}
	}

	public void OnPressedPlay() {
		if(_isWaitingForLogin) return;

		// Clears the flag that OnBoostsPressed sets, so the boost select screen no longer counts
		// as opened from this brief.
		if(Screen_BoostSelect.Instance != null) {
			Screen_BoostSelect.Instance._preBriefFlow = false;
		}


			// Logs the level, then one "Levels: Game Changers" entry for each boost slot that
			// holds a real boost, keyed by level; for mission index 7 with RADIUS on the left, the
			// entry is {"Level7": "RADIUS"}.
			if(Facades<TrackingFacade>.Instance != null) {
				Dictionary<string, string> param = new Dictionary<string, string>();
				param.Add("Level", GameDefines.GlobalDefines._pCurrentMissionIndex.ToString());
				Facades<TrackingFacade>.Instance.LogParameterMetric ("Levels", param);
				Facades<TrackingFacade>.Instance.LogMetric(GameDefines.GlobalDefines._pCurrentMissionIndex.ToString(), "Level");
				// Values at or above NUM_BOOST_TYPES mark an empty slot and are not logged.
				if (GameDefines.GlobalDefines._pBoostLeft < GameDefines.EBoostType.NUM_BOOST_TYPES) {
					param = new Dictionary<string, string>();
					param.Add ("Level" + GameDefines.GlobalDefines._pCurrentMissionIndex.ToString(), GameDefines.GlobalDefines._pBoostLeft.ToString());
					Facades<TrackingFacade>.Instance.LogParameterMetric("Levels: Game Changers", param);
				}
				if (GameDefines.GlobalDefines._pBoostRight < GameDefines.EBoostType.NUM_BOOST_TYPES) {
					param = new Dictionary<string, string>();
					param.Add ("Level" + GameDefines.GlobalDefines._pCurrentMissionIndex.ToString(), GameDefines.GlobalDefines._pBoostRight.ToString());
					Facades<TrackingFacade>.Instance.LogParameterMetric("Levels: Game Changers", param);
				}
				if (GameDefines.GlobalDefines._pBoostRight2 < GameDefines.EBoostType.NUM_BOOST_TYPES) {
					param = new Dictionary<string, string>();
					param.Add ("Level" + GameDefines.GlobalDefines._pCurrentMissionIndex.ToString(), GameDefines.GlobalDefines._pBoostRight2.ToString());
					Facades<TrackingFacade>.Instance.LogParameterMetric("Levels: Game Changers", param);
				}
			}
			PlaySoundGUINext();
		// Tutorial level 3 or lower goes straight into the game; later levels go in directly only
		// when the recommended boost overlay reports recommended boosts, and otherwise follow
		// "RecommendedBoostCheck" first.
		if(_ppf._pTutorialLevel <= 3) {
			Facades<FlowFacade>.Instance.FollowLink("InGame");
		}
		else {
			if(Screen_RecommendedBoostOverlay.Instance.hasRecommenededBoosts()) {
				Facades<FlowFacade>.Instance.FollowLink("InGame");
			}
			else {
				Facades<FlowFacade>.Instance.FollowLink("RecommendedBoostCheck");
			}
		}
	}

	public void OnBackPressed() {
		if(_isWaitingForLogin) return;

		// Clears the same pre-brief flag as OnPressedPlay before going back.
		Screen_BoostSelect.Instance._preBriefFlow = false;
		PlaySoundGUIBack();
		Facades<FlowFacade>.Instance.GoBack();
	}

	public void OnBoostsPressed() {
		if(_isWaitingForLogin) return;

		//tut
		if(_ppf._pTutorialLevel == 2) {
			// At tutorial level 2 the boosts button also advances the open tutorial dialogue.
			Screen_DialogueOverlay._pInstance.OnNextPressed();
		}

		// Marks the boost select screen as entered from the brief and turns off its fade before
		// navigating there; play and back clear the flag again.
		Screen_BoostSelect.Instance._preBriefFlow = true;
		Screen_BoostSelect.Instance._pFade = false;

		PlaySoundGUINext();
		Navigate("BoostSelect",false);
	}

	//tutorial
	public void showTutorialGoalPointer() {
		_tutorialGoalPointer.enabled = true;	
	}
	
	public void hideTutorialGoalPointer() {
		_tutorialGoalPointer.enabled = false;	
	}

	public void showTutorialBoostPointer() {
		_tutorialBoostPointer.enabled = true;	
	}
	
	public void hideTutorialBoostPointer() {
		_tutorialBoostPointer.enabled = false;	
	}

	/// <summary>
	/// The caller's context goes to RequestDisableInput, so enableBackBtn with the same context
	/// lifts this request.
	/// </summary>
	public void disableBackBtn(object context) {
		if(_backButton != null) {
			_backButton.RequestDisableInput(true,context);
		}
	}

	public void enableBackBtn(object context) {
		if(_backButton != null) {
			_backButton.RequestDisableInput(false,context);
		}
	}

	public void showTutorialPlayPointer() {
		_tutorialPointer.enabled = true;	
	}
	
	public void hideTutorialPlayPointer() {
		_tutorialPointer.enabled = false;	
	}

	/// <summary>
	/// Applies the same context rule as the back button to every boost slot button.
	/// </summary>
	public void disableBoostSelect(object context) {
		for(int i = 0; i < _boostButtons.Length; ++i) {
			if(_boostButtons[i] != null) {
				_boostButtons[i].RequestDisableInput(true,context);
			}
		}
	}

	public void enableBoostSelect(object context) {
		for(int i = 0; i < _boostButtons.Length; ++i) {
			if(_boostButtons[i] != null) {
				_boostButtons[i].RequestDisableInput(false,context);
			}
		}
	}

	public void OnChanger01Pressed() {
		if(_isWaitingForLogin) return;

		PlaySoundGUINext();
		// The callback passes this changer's slot index (0 grass, 1 score, 2 time) and whether it
		// was applied; "Mission Brief" is passed as the source label.
		GameChangers.ApplyGameChanger(GameDefines.EGameChangerType.GRASS, GameChangers.EPopupAction.SETUP_SHOW, (wasAttempted, wasSuccessful) => {
			OnGameChangerResult(0, wasSuccessful);
		}, "Mission Brief");
	}

	public void OnChanger02Pressed() {
		if (_isWaitingForLogin) return;

		PlaySoundGUINext();
		GameChangers.ApplyGameChanger(GameDefines.EGameChangerType.SCORE, GameChangers.EPopupAction.SETUP_SHOW, (wasAttempted, wasSuccessful) => {
			OnGameChangerResult(1, wasSuccessful);
		}, "Mission Brief");
	}

	public void OnChanger03Pressed() {
		if (_isWaitingForLogin) return;

		PlaySoundGUINext();
		GameChangers.ApplyGameChanger(GameDefines.EGameChangerType.TIME, GameChangers.EPopupAction.SETUP_SHOW, (wasAttempted, wasSuccessful) => {
			OnGameChangerResult(2, wasSuccessful);
		}, "Mission Brief");
	}

	/// <summary>
	/// Only a successful result refreshes the ticks and buttons; an unsuccessful one leaves them
	/// unchanged.
	/// </summary>
	private void OnGameChangerResult(int gameChangerIndex, bool result) {
		if (result) {
			RefreshGameChangerButtons();
		}
	}

	//initiate - register self
	protected override void OnInitialise() {
		base.OnInitialise();
		// Built once with a null argument and reused by every OnShowScreen and populateGoalBars
		// call.
		dummyDef = MissionDefinition.CreateInstance(null);
	}

	protected override void OnRegisterScreen() {
		base.OnRegisterScreen();
		_instance = this;
	}

	protected override void OnShowScreen() {
		//fade in
		if(_pDoFadeIn) {
			TryChangeWidgetSets(gameObject, "FadeIn");
		} else {
			TryChangeWidgetSets(gameObject, "Default");
		}

		// Clears the previous score to beat and picture first, so old values are not shown while a
		// new request is pending or when no request is made.
		clearHighscore();

		// Must be set before the tutorial checks and before populateGoalBars and
		// populateHighScorePanel, which all read it.
		_ppf = playerProgressionFacade.Instance;

		// Matches the spinner to the login state; when the login callback reruns this method the
		// flag is already cleared, so the spinner is hidden.
		_FB_Spinner.enabled = _isWaitingForLogin;

		base.OnShowScreen();


		//tutorial***********************************************************************************
		if(_ppf._pTutorialLevel == 1) {
			// Tutorial level 1 hides both the changer and boost panels, shows the play pointer and
			// forces the left boost to RADIUS.
			_changerPanelRef.SetActive(false);
			_boostPanelRef.SetActive(false);
			_tutorialPointer.enabled = true;
			GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.RADIUS;
		}
		else if(_ppf._pTutorialLevel == 2) {
			_changerPanelRef.SetActive(false);
			_boostPanelRef.SetActive(true);
			_tutorialPointer.enabled = false;
			GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.RADIUS;
			GameDefines.GlobalDefines._pBoostRight = GameDefines.EBoostType.SPEED;

			//show dialogue
			if(TutorialManager.Instance._tutorial3BriefStates == 0) {
				// The first visit, at state 0, starts "Tutorial3_briefScreen" and moves to state
				// 1; any later visit starts "Tutorial3_briefScreen1" and sets state 2.
				TutorialManager.Instance.startTutorial("Tutorial3_briefScreen");
				TutorialManager.Instance._tutorial3BriefStates = 1;
			}
			else {
				TutorialManager.Instance.startTutorial("Tutorial3_briefScreen1");
				TutorialManager.Instance._tutorial3BriefStates = 2;
			}
		}
		else {
			// Tutorial levels above 2 (and 0 or below) show both panels and hide the play pointer.
			_changerPanelRef.SetActive(true);
			_boostPanelRef.SetActive(true);
			if(_tutorialPointer != null) {
				_tutorialPointer.enabled = false;
			}
		}

		//tutorial*************************************************************************************

		JsonData missions = GameDefines.GlobalDefines._pCurrentMissionData;
		// Each of these early returns (no mission array, no zone data, index outside the array)
		// leaves the title, goals, boosts, high score and login panels untouched and sends no
		// score request.
		if(missions == null) return;
		if(!missions.IsArray) return;

		GameDefines.ZoneData zoneData = GameDefines.GlobalDefines.GetZoneData(GameDefines.GlobalDefines._pCurrentZoneIndex);
		if(zoneData == null) return;

		// Turns the mission id into its position in the zone's list, which indexes the current
		// mission JSON array.
		int missionIndex = zoneData.GetMissionIndex(GameDefines.GlobalDefines._pCurrentMissionId);
		if(missionIndex < 0 || missionIndex >= missions.Count) return;
		
		ConfigData.ReadConfig(dummyDef, missions[missionIndex]);

		if(_titleText != null) {
			_titleText.text = dummyDef._pMissionName;
		}
		if(_missionBriefLabel != null) {
			_missionBriefLabel.text = dummyDef._pMissionBrief;
		}
		_missionBoostInfo = dummyDef;

		SetRecommendedBoosts(dummyDef);

		RefreshGameChangerButtons();
		
		// populateGoalBars repeats the same lookup and ReadConfig into dummyDef before building
		// the bars.
		populateGoalBars();
		populateBoosts();

		populateHighScorePanel();
		
		//facebook logged in/out panels		
		DatabaseManager dbManager = DatabaseManager.Instance;
		// A missing DatabaseManager counts as logged out.
		bool isLoggedInAndReady = dbManager != null && dbManager._pIsLoggedInAndReady;
		
		_FB_LoggedInRef.SetActive(isLoggedInAndReady);
		_FB_LoggedOutRef.SetActive(!isLoggedInAndReady);
		
		// Look up best scores
		if(isLoggedInAndReady && GameDefines.GlobalDefines._pZoneDataError == null) {
			// Sent only when logged in and the zone data loaded without error; the reply goes to
			// OnScoreToBeatSuccess or OnScoreToBeatError.
			dbManager.makeScoreToBeatRequest(OnScoreToBeatSuccess, OnScoreToBeatError);
		}
	}

	/// <summary>
	/// The states are read in grass, score, time order, so index i matches the indices the changer
	/// handlers pass; _changerTicks and _changerButtonsInt need at least three entries. An active
	/// changer shows its tick and has its button disabled under the shared used context; an
	/// inactive one is re-enabled under that same context.
	/// </summary>
	private void RefreshGameChangerButtons() {
		bool[] gameChangerStates = new bool[] { GameChangers._pGameChangerGrass, GameChangers._pGameChangerScore, GameChangers._pGameChangerTime };
		for (int i = 0, iMax = gameChangerStates.Length; i < iMax; ++i) {
			if (_changerTicks[i] != null) {
				_changerTicks[i].gameObject.SetActive(gameChangerStates[i]);
			}
			if (_changerButtonsInt[i] != null) {
				_changerButtonsInt[i].RequestDisableInput(gameChangerStates[i], GameChangers._pGameChangerUsedContext);
			}
		}
	}

	

	/// <summary>
	/// Reads "first_name" from the JSON and writes it to the log at error level; a null payload
	/// does nothing.
	/// </summary>
	private void onGotName(JsonData jData) {
		if(jData != null) {
			string name = (string)jData.TryGet("first_name");

			Debug.LogError("FACEBOOK NAME: " + name);
		}
	}

	//function for getting scoreToBeat database
	private void OnScoreToBeatSuccess(List<FormDataEntry[]> response) {
		// A missing or empty reply shows the player's own Facebook name and picture with a score
		// of 0.
		if(response == null || response.Count == 0) {
			showNoHighScore();
			return;
		}
	
		// Only the first row is used.
		showHighScore(response[0]);
	}

	private void showHighScore(FormDataEntry[] row) {
		// Rows with fewer than three fields are ignored and leave the cleared labels. Fields are
		// matched by key in any order, and a missing key leaves its value empty, so position "3"
		// with no name shows "3. ".
		if(row == null || row.Length < 3) return;

		string name = string.Empty;
		string pos = string.Empty;
		string score = string.Empty;
		string facebookId = string.Empty;

		FormDataEntry f;
		for(int j = 0, jLen = row.Length; j < jLen; ++j) {
			f = row[j];
			if(f.key == "name") {
				name = f.value;
			}
			else if(f.key == "position") {
				pos = f.value;
			}
			else if(f.key == "score") {
				score = f.value;
			}
			else if(f.key == "facebookID") {
				facebookId = f.value;
			}
		}

		_scoreToBeat.text = score;
		_nameToBeat.text = pos + ". " + name;
		ShowFacebookProfile(facebookId);
	}

	private void showNoHighScore() {
		_scoreToBeat.text = "0";
		_nameToBeat.text = Facades<FacebookFacade>.Instance._pUserName;
		ShowFacebookProfile(Facades<FacebookFacade>.Instance._pUserId);
	}

	private void clearHighscore() {
		_scoreToBeat.text = string.Empty;
		_nameToBeat.text = string.Empty;
		if (_profilePicRef != null) {
			_profilePicRef.mainTexture = null;
		}
	}

	/// <summary>
	/// A null id leaves the picture as it is; NPC ids take a sprite from _npcAtlas, and other ids
	/// are fetched as a "square" picture that is applied when OnProfilePictureDownloaded runs.
	/// </summary>
	public void ShowFacebookProfile(string facebookId) {
		if(facebookId == null) {
				return;
		}

		if(GameDefines.GlobalDefines.IsNpcFacebookId(facebookId)) {
			GameDefines.GlobalDefines.SetNpcProfilePic(_profilePicRef, facebookId, _npcAtlas);
		} else {
			Facades<FacebookFacade>.Instance.GetProfilePic(facebookId, "square", OnProfilePictureDownloaded);
		}
	}

	/// <summary>
	/// Ignores a failed download or a missing target; on success the uv rect is reset to cover the
	/// whole texture, from (0,0) to (1,1).
	/// </summary>
	private void OnProfilePictureDownloaded(UnityEngine.Texture profilePicture) {
		if(profilePicture == null) return;
		
		if(_profilePicRef == null) return;
		
		_profilePicRef.mainTexture = profilePicture;
		_profilePicRef.uvRect = new Rect(0, 0, 1, 1);
	}

	/// <summary>
	/// Only logs; the labels stay as OnShowScreen cleared them.
	/// </summary>
	private void OnScoreToBeatError(List<FormDataEntry[]> response) {					
		Debug.LogWarning("Something went wrong getting score to beat from db");		
	}

	/// <summary>
	/// Icon slot i shows the boost that Screen_BoostSelect holds in slot i, or is hidden when that
	/// slot holds NUM_BOOST_TYPES; the boost's integer value indexes _boostIconNames. Padlocks
	/// cover slots 1 and 2 unless those slots are unlocked.
	/// </summary>
	private void populateBoosts() {
		for(int i = 0; i < _boostIconRefs.Length; ++i) {
			GameDefines.EBoostType boostType = Screen_BoostSelect.Instance.GetBoostType(i);
			_boostIconRefs[i].enabled = false;
			if(boostType != GameDefines.EBoostType.NUM_BOOST_TYPES) {
				_boostIconRefs[i].spriteName = Screen_BoostSelect.Instance._boostIconNames[(int)boostType];
				_boostIconRefs[i].enabled = true;
			}
		}
		_padLock01.enabled = true;
		_padLock02.enabled = true;
		if(Screen_BoostSelect.Instance.IsBoostSlotUnlocked(1)) {
			_padLock01.enabled = false;
		}
		if(Screen_BoostSelect.Instance.IsBoostSlotUnlocked(2)) {
			_padLock02.enabled = false;
		}
	}

	/// <summary>
	/// Goals marked for the brief fill the bars in order, skipping null and hidden goals and
	/// stopping when the bars run out; with four bars and five goals where the second is hidden,
	/// goals 0, 2, 3 and 4 fill bars 0 to 3.
	/// </summary>
	private void populateGoalBars() {
		JsonData missions = GameDefines.GlobalDefines._pCurrentMissionData;
		if(missions == null) return;
		if(!missions.IsArray) return;
		
		GameDefines.ZoneData zoneData = GameDefines.GlobalDefines.GetZoneData(GameDefines.GlobalDefines._pCurrentZoneIndex);
		if(zoneData == null) return;
		
		int missionIndex = zoneData.GetMissionIndex(GameDefines.GlobalDefines._pCurrentMissionId);
		if(missionIndex < 0 || missionIndex >= missions.Count) return;
						
		ConfigData.ReadConfig(dummyDef, missions[missionIndex]);
		List<MissionGoal> goals = dummyDef._pGoalList;

		// The saved stats for this mission index supply each goal's achieved flag.
		playerProgressionFacade.MissionStats missionStats = _ppf.getSavedMissionSessionStats(GameDefines.GlobalDefines._pCurrentMissionIndex);

		int numVisibleGoals = 0;
		int numRequired = 0;
		int numRequiredATT = 0;
		int numOptional = 0;
		int numOptionalATT = 0;

		// Every bar and tick is hidden first, so bars left over from a mission with more goals do
		// not stay visible.
		for(int i = 0; i < _goalBars.Length; ++i) {
			_goalBars[i].changeVisibility(false);
			_goalBars[i]._ticked.gameObject.SetActive(false);
		}

		for(int i = 0; i < goals.Count && numVisibleGoals < _goalBars.Length; ++i) {
			if(goals[i] == null) continue;
			if(!goals[i]._pIsShowBrief) continue;
			
			_goalBars[numVisibleGoals].changeVisibility(true);
			_goalBars[numVisibleGoals]._goalLabel.text = goals[i].GetBriefText();
			// Only shown goals are counted as required or optional; goals past the last bar are
			// not counted.
			if(goals[i]._pIsRequiredForWin)
				numRequired++;
			else
				numOptional++;
			
			//set ticks		
			EMissionGoal type = goals[i]._pType;
			string iconBGSprite = null;
			string iconSpriteName = goals[i]._pGuiIconName;
			// The overlay starts hidden, and only the Boost and Points cases turn it on.
			_goalBars[numVisibleGoals]._iconOverlayRef.enabled = false;

			// In each case the goal is matched to its saved stats entry by uid; an achieved match
			// shows the tick and adds to the required or optional achieved count.
			switch(type) {
				case EMissionGoal.Boost:
					MissionGoal_Boost boostGoal = (MissionGoal_Boost)goals[i];
					List<playerProgressionFacade.boostStats> boostList = missionStats._boostGoals;
					for(int j = 0; j < boostList.Count; ++j) {
						if(goals[i]._pUid == boostList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(boostList[j]._achieved);
							if(boostList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(boostList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}

					GameDefines.EBoostType boosType = boostGoal.getBoostTypeNumber();
					iconBGSprite = "Goal_UseItemBG";						

					// POWER_PLAY uses the generic "BoostPanelIcon" instead of an entry from
					// _boostIconNames.
					if(boosType != GameDefines.EBoostType.POWER_PLAY) {						
						_goalBars[numVisibleGoals]._iconOverlayRef.spriteName = Screen_BoostSelect.Instance._boostIconNames[(int)boosType];
						_goalBars[numVisibleGoals]._iconOverlayRef.enabled = true;	
					} else {
						_goalBars[numVisibleGoals]._iconOverlayRef.spriteName = "BoostPanelIcon";
						_goalBars[numVisibleGoals]._iconOverlayRef.enabled = true;
					}

					break;
				case EMissionGoal.Collect:
					List<playerProgressionFacade.collectStats> collectList = missionStats._collectedGoals;
					for(int j = 0; j < collectList.Count; ++j) {
						if(goals[i]._pUid == collectList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(collectList[j]._achieved);
							if(collectList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(collectList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}

					iconBGSprite = "Goal_CollectCowbells";

					break;
				case EMissionGoal.Combo:
					List<playerProgressionFacade.comboStats> comboList = missionStats._comboGoals;
					for(int j = 0; j < comboList.Count; ++j) {
						if(goals[i]._pUid == comboList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(comboList[j]._achieved);
							if(comboList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(comboList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}

					iconBGSprite = "Goal_Combo";

					break;
				case EMissionGoal.Destroy:
					List<playerProgressionFacade.destroyStats> destroyList = missionStats._destroyedGoals;
					for(int j = 0; j < destroyList.Count; ++j) {
						if(goals[i]._pUid == destroyList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(destroyList[j]._achieved);
							if(destroyList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(destroyList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}
					
					iconBGSprite = "Goal_Destruction";
					
					break;
					
				case EMissionGoal.Mow:
					List<playerProgressionFacade.mowStats> mowList = missionStats._mowGoals;
					for(int j = 0; j < mowList.Count; ++j) {
						if(goals[i]._pUid == mowList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(mowList[j]._achieved);
							if(mowList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(mowList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}
					
					iconBGSprite = "Goal_MowGrass";
					break;
					
				case EMissionGoal.Points:
					List<playerProgressionFacade.pointsStats> pointsList = missionStats._pointGoals;
					for(int j = 0; j < pointsList.Count; ++j) {
						if(goals[i]._pUid == pointsList[j]._uid) {
							_goalBars[numVisibleGoals]._ticked.gameObject.SetActive(pointsList[j]._achieved);
							if(pointsList[j]._achieved && goals[i]._pIsRequiredForWin) {
								numRequiredATT++;
							} else if(pointsList[j]._achieved) {
								numOptionalATT++;
							}
						}
					}
					
					iconBGSprite = "Goal_UseItemBG";
					_goalBars[numVisibleGoals]._iconOverlayRef.spriteName = "score_leaderboardIcon";
					_goalBars[numVisibleGoals]._iconOverlayRef.enabled = true;
					
					break;
			}

			// The goal's own icon name wins; a null or empty one falls back to the background
			// chosen for its type.
			if(iconSpriteName != null && !iconSpriteName.Equals(string.Empty)) {
				_goalBars[numVisibleGoals]._iconRef.spriteName = iconSpriteName;
			} else {
				_goalBars[numVisibleGoals]._iconRef.spriteName = iconBGSprite;
			}

			numVisibleGoals++;
		}

		// Shows achieved over total; for example, one of two required goals achieved gives "1/2".
		_mainGoalLabel.text = numRequiredATT + "/" + numRequired;
		_subGoalLabel.text = numOptionalATT + "/" + numOptional;

		_trophyRef.spriteName = "StarTrophy_NotAchieved";
		// The trophy uses the parameterless stats lookup, not the mission index lookup used above.
		if(_ppf.getSavedMissionSessionStats()._proMedal) {
			_trophyRef.spriteName = "StarTrophy_Achieved";
		}
	}

	/// <summary>
	/// Slot j shows the mission's recommended boost j, or is hidden when that returns
	/// NUM_BOOST_TYPES.
	/// </summary>
	private void SetRecommendedBoosts(MissionDefinition mission) {
		if(mission == null) return;

		if(_recomendedSprites == null) {
			Debug.LogError("[Screen_Brief] _recomendedSprites not set", gameObject);
			return;
		}

		for(int j = 0; j < _recomendedSprites.Length; ++j) {
			GameDefines.EBoostType boostType = mission.GetRecommendedBoost(j);
			_recomendedSprites[j].enabled = false;
			if(boostType != GameDefines.EBoostType.NUM_BOOST_TYPES) {
				_recomendedSprites[j].spriteName = Screen_BoostSelect.Instance._boostIconNames[(int)boostType];
				_recomendedSprites[j].enabled = true;
			}
		}
	}

	public void OnFacebookLoginPressed() {
		if(_isWaitingForLogin) return;

		if(DatabaseManager.Instance == null) {
			Debug.LogWarning("[Screen_Brief] Cannot log in because no database manager!", gameObject);
			return;
		}


		//track it
		if(Facades<TrackingFacade>.Instance != null) {
			// The metric name is "Facebook Login: " followed by name, with the level index as its
			// parameter.
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("Level", GameDefines.GlobalDefines._pCurrentMissionIndex.ToString());
			Facades<TrackingFacade>.Instance.LogParameterMetric ("Facebook Login: " + name, param);
		}


		PlaySoundGUINext();

		// Until the second callback below runs, this flag blocks every button handler, the spinner
		// turns and the resource bar is disabled with this screen as context.
		_isWaitingForLogin = true;
		_FB_Spinner.enabled = true;
		Screen_ResourceBar.Instance.RequestDisableInput(true, this);
		Screen_WaitingForLogin.ManualShow();

		// The first callback does nothing. The second undoes the waiting state using the same
		// context. A logged-in returning user then follows "ResetTitle", while a new user gets
		// OnShowScreen rerun so the login panels and score to beat refresh. When not logged in,
		// the screen stays as it was.
		DatabaseManager.Instance.FacebookLogin( ()=> {
		}, ()=> {
			Screen_WaitingForLogin.ManualHide();
			_isWaitingForLogin = false;
			_FB_Spinner.enabled = false;
			Screen_ResourceBar.Instance.RequestDisableInput(false, this);
			if(DatabaseManager.Instance._pIsLoggedIn) {
				if(DatabaseManager.Instance._pIsReturningUser) {
					Facades<FlowFacade>.Instance.FollowLink("ResetTitle");
				} else {
					OnShowScreen();
				}
			}
		});
	}

	/// <summary>
	/// A high score of zero or below hides the panel; otherwise "N0" with the invariant culture
	/// gives grouped digits without decimals, so 1234567 shows "1,234,567".
	/// </summary>
	private void populateHighScorePanel() {
		playerProgressionFacade.MissionStats ppfStats = _ppf.getSavedMissionSessionStats(GameDefines.GlobalDefines._pCurrentMissionIndex, false);
		if(ppfStats._highScore <= 0) {
			_hiScorePanel.SetActive(false);
			return;
		}
		
		_hiScoreText.text = ppfStats._highScore.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
		_hiScorePanel.SetActive(true);
	}
}
