/*
 * Runs the game's scripted tutorials. A singleton that Unity calls every frame picks a step method
 * from the player's tutorial level and the name of the active tutorial, and that step locks or
 * unlocks controls on the HUD, map, boost, brief, pause and resource screens and drives dialogue
 * stories. A tutorial begins through startTutorial, usually from a public *_Start method called by
 * the map screen, which sets _tutState to 1. After that, the step method raises _tutState as
 * dialogue pages turn or the player acts, and dialogue completion callbacks either chain to the
 * next tutorial or restore controls. Progress is the tutorial level plus two tutorial-3 markers,
 * saved both to PlayerPrefs and to a JSON object, and loading from either source resets every UI
 * lock through CleanUp. _ppf is only set in Update and loadTutorialProgress, so one of them must
 * run before saving, serializing, parsing or OnShowTitleScreen.
 */
using UnityEngine;

/// <summary>
/// An InitialisationObject that finishes initialising at once and exposes itself as a static
/// singleton.
/// </summary>
public class TutorialManager : InitialisationObject 
{
    /// <summary>
    /// These three keys are both the PlayerPrefs suffixes (after _prePend) and the JSON property
    /// names, so renaming any of them stops previously saved progress from loading.
    /// </summary>
    public const string TUTORIAL_LEVEL = "tutlev";
	public const string TUTORIAL3_BOOST1 = "t3b1";
	public const string TUTORIAL3_SHOP = "t3shop";
	/// <summary>
	/// Cached progression facade, refreshed every Update and by loadTutorialProgress; null before
	/// either has run.
	/// </summary>
	playerProgressionFacade _ppf;
    [HideInInspector]
    public int _tutorial3BoostStates = 0;
	public int _tutorial3BriefStates = 0;
	public int _tutorial3HudStates = 0;
	/// <summary>
	/// Set to 2 when the boost-screen tutorial reaches its speed-boost step. Any value of 2 or more
	/// makes tutorial3MapScreen_Start resume at Tutorial3_mapScreen2. Persisted.
	/// </summary>
	public int _tut3Boost1Done = 0;
	/// <summary>
	/// Set to 1 on page 1 of Tutorial3_mapScreen, which makes tutorial3MapScreen_Start resume at
	/// Tutorial3_mapScreen1. Persisted.
	/// </summary>
	public int _tut3ShopDone = 0;
    /// <summary>
    /// Selects which tutorial-3 map step tutorial3MapScreen_Start launches next (0, 1 or 2). It is
    /// not persisted, so after a reload it is rebuilt from the two markers above.
    /// </summary>
    public int _tutorial3States = 0;
    public bool _tutorial3InGameReached = false;

    Screen_DialogueOverlay _sdo;
	string _tutName;
	/// <summary>
	/// Step counter inside the active tutorial; each step method gives its own meaning to the
	/// values. startTutorial sets it to 1.
	/// </summary>
	int _tutState = 0;
	/// <summary>
	/// Lets tutorial2InGame notice a radius boost that has been active and then ended.
	/// </summary>
	bool _boostUsed = false;

	/// <summary>
	/// _flashTimer flips _flasher every half second, a one-second blink cycle that is passed to
	/// showTutorialMowhem.
	/// </summary>
	float _flashTimer = 0.0f;
	bool _flasher = false;
	/// <summary>
	/// Set to 60 seconds whenever Tutorial3_inGameStart is started.
	/// </summary>
	float _tut3Timer = 0.0f;

	/// <summary>
	/// A tutorial's position in this list is the number used in log and tracking metric names; the
	/// empty entry makes real tutorials start at 1. For example, Tutorial2_mapScreen is index 2, so
	/// its timer metric is "Tutorial 2: Tutorial2_mapScreen". A name not in the list, including
	/// null, yields -1.
	/// </summary>
	System.Collections.Generic.List<string> _tutorialOrder = new System.Collections.Generic.List<string> 
	{ string.Empty, "Tutorial1", "Tutorial2_mapScreen", "Tutorial2_inGame", "Tutorial3_mapScreen", "Tutorial3_shopScreen", "Tutorial3_mapScreen1", "Tutorial3_boostScreen", 
		"Tutorial3_mapScreen2", "Tutorial3_briefScreen", "Tutorial3_inGameStart", "Tutorial3_inGame", "Tutorial3_pauseScreen", "Tutorial3_changer", 
		"Tutorial3_pauseScreen1", "Tutorial3_inGame1", "Tutorial3_mapScreen3" };

    /// <summary>
    /// Assigned in Awake; a later Awake on another instance replaces it.
    /// </summary>
    static TutorialManager _instance = null;
    
	public static TutorialManager Instance
    {
        get  {
            return _instance;
        }
    }
	
    protected override void Awake()
    {
        // Assigned before base.Awake, so Instance is already set while the base initialisation
        // runs.
        _instance = this;
        base.Awake();
    }

    public	override void	startInitialising()
    {
        // There is no asynchronous work here, so initialisation is marked finished on the first
        // call.
        _currentState = InitialisationState.FINISHED;
    }

	/// <summary>
	/// Polled every frame. The flash timer always advances, but tutorial steps run only while a
	/// dialogue overlay exists. Until then, every tutorial stays paused in its current _tutState.
	/// </summary>
	void	Update()
	{
		_ppf = playerProgressionFacade.Instance;
		_flashTimer += RealTime.deltaTime;
		if(_flashTimer > 0.5f)
		{
			_flashTimer = 0.0f;
			_flasher = !_flasher;
		}

		if (Screen_DialogueOverlay._pInstance == null)
			return;

		_sdo = Screen_DialogueOverlay._pInstance;
		// A step runs only when both the level and the name match. Level 0 covers Tutorial1, level
		// 1 covers the two Tutorial2 steps, level 2 covers the tutorial-3 map, boost and brief
		// steps, and level 3 covers only Tutorial3_mapScreen3. For example, level 1 with
		// Tutorial3_mapScreen runs nothing, and a null name runs nothing.
		if(_ppf._pTutorialLevel == 0 && _tutName == "Tutorial1")
			tutorial01();
		else 
		if(_ppf._pTutorialLevel == 1 && _tutName == "Tutorial2_mapScreen")
			tutorial2MapScreen();
		else
		if(_ppf._pTutorialLevel == 1 && _tutName == "Tutorial2_inGame")
			tutorial2InGame();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_mapScreen")
			tutorial3MapScreen();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_mapScreen1")
			tutorial3MapScreen1();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_boostScreen")
			tutorial3BoostScreen();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_mapScreen2")
			tutorial3MapScreen2();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_briefScreen")
			tutorial3BriefScreen();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_boostScreen1")
			tutorial3BoostScreen1();
		else
			if(_ppf._pTutorialLevel == 2 && _tutName == "Tutorial3_briefScreen1")
			tutorial3BriefScreen1();
		else
			if(_ppf._pTutorialLevel == 3 && _tutName == "Tutorial3_mapScreen3")
			tutorial3MapScreen3();
	}

	/// <summary>
	/// Stops the timer metric of the tutorial that was running, logs the new one, and resets the
	/// per-tutorial state. Calling again with the current name does nothing, so repeated starts
	/// from the map screen never restart a tutorial. Passing null, as both load paths do, closes
	/// the current metric and leaves no tutorial active.
	/// </summary>
	public	void	startTutorial(string tutName)
	{
		if(_tutName != null)
		{
			if(_tutName == tutName)
				return; // already done current tutorial - this could happend since all tutorials are started from MapScreen

			if(Facades<TrackingFacade>.Instance != null)
			{
				PersonalLogs.MelnelioLog("TUTORIAL END: " + _tutorialOrder.IndexOf(_tutName) + " " + _tutName);
				Facades<TrackingFacade>.Instance.StopTimerMetric("Tutorial " + _tutorialOrder.IndexOf(_tutName) + ": " + _tutName);
			}
		}

		PersonalLogs.MelnelioLog("TUTORIAL STARTING: " + _tutorialOrder.IndexOf(tutName) + " " + tutName);
		// No start metric is logged for null; it only ends the previous tutorial.
		if(tutName != null && Facades<TrackingFacade>.Instance != null)
		{
			Facades<TrackingFacade>.Instance.LogMetric(tutName, "Tutorial " + _tutorialOrder.IndexOf(tutName), true);
		}
		_tutName = tutName;
		_tutState = 1;
		_boostUsed = false;
		if (tutName == "Tutorial3_inGameStart")
			_tut3Timer = 60.0f;
	}

	public	bool	isTutorial3InGame()
	{
		return _tutorial3InGameReached;
	}

	/// <summary>
	/// Writes the level and both tutorial-3 markers under the global prefix, then optionally pushes
	/// player data online. Needs _ppf to be set.
	/// </summary>
	public	void	saveTutorialProgress(bool saveOnline = true) //save the tutorial progress post level finish 
	{
		PlayerPrefsFacade.SetInt(GameDefines.GlobalDefines._prePend + TUTORIAL_LEVEL, _ppf._pTutorialLevel);
		PlayerPrefsFacade.SetInt(GameDefines.GlobalDefines._prePend + TUTORIAL3_BOOST1, _tut3Boost1Done);
		PlayerPrefsFacade.SetInt(GameDefines.GlobalDefines._prePend + TUTORIAL3_SHOP, _tut3ShopDone);

		if (playerProgressionFacade.Instance != null && saveOnline)
			playerProgressionFacade.Instance.SavePlayerDataOnline();
	}
	
	
	/////////////////////////////////////////////////////////////////
	// Server serialisation functions
	public string	serializeTutorialData()
	{
		// Builds a flat object such as {"tutlev":2,"t3b1":2,"t3shop":1}, using the same keys as
		// PlayerPrefs.
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		LitJson.JsonWriter writer = new LitJson.JsonWriter(sb);
		writer.WriteObjectStart();
		writer.WritePropertyName(TUTORIAL_LEVEL);
		writer.Write(_ppf._pTutorialLevel);
		writer.WritePropertyName(TUTORIAL3_BOOST1);
		writer.Write(_tut3Boost1Done);
		writer.WritePropertyName(TUTORIAL3_SHOP);
		writer.Write(_tut3ShopDone);
		writer.WriteObjectEnd();
		
		return sb.ToString();
	}
	
	/// <summary>
	/// Restores the three values from server JSON, passing 0 as the fallback for each key, then
	/// clears every UI lock and the active tutorial. It does not write PlayerPrefs;
	/// saveTutorialProgress does that.
	/// </summary>
	public void parseSerializedTutorialData(LitJson.JsonData jData)
	{
		_ppf._pTutorialLevel = jData.TryGetInt(TUTORIAL_LEVEL, 0);
		_tut3Boost1Done = jData.TryGetInt(TUTORIAL3_BOOST1, 0);
		_tut3ShopDone = jData.TryGetInt(TUTORIAL3_SHOP, 0);

		CleanUp();
		startTutorial(null);
	}
	
	public void		loadTutorialProgress()
	{
		// Set here so that loading can happen before the first Update has cached the facade.
		_ppf = playerProgressionFacade.Instance;
		_ppf._pTutorialLevel = PlayerPrefsFacade.GetInt(GameDefines.GlobalDefines._prePend + TUTORIAL_LEVEL, 0);
		_tut3Boost1Done = PlayerPrefsFacade.GetInt(GameDefines.GlobalDefines._prePend + TUTORIAL3_BOOST1, 0);
		_tut3ShopDone = PlayerPrefsFacade.GetInt(GameDefines.GlobalDefines._prePend + TUTORIAL3_SHOP, 0);

		CleanUp();
		startTutorial(null);
	}

	/// <summary>
	/// Undoes every pointer, hidden button and disabled control that the step methods can apply,
	/// passing this just as the calls that applied them did. It also clears the story override that
	/// tutorial2MapScreenDone sets. Every screen singleton it touches must already exist.
	/// </summary>
	void	CleanUp()
	{
		_tutorial3BoostStates = _tutorial3BriefStates = _tutorial3HudStates = _tutorial3States = 0;
		_tutorial3InGameReached = false;
		Screen_HUD.Instance.hideTutorialGrassPointer();
		Screen_HUD.Instance.hideTutorialMowhem();
		Screen_HUD.Instance.hideTutorialBoost();
		Screen_HUD.Instance.hideTutorialPausePointer();
		Screen_HUD.Instance.EnableAllButtons(this);
		Screen_Title._pInstance.HideTutorialButton(this);
		
		// Map
		Screen_Map.Instance.HideButtonTutorialArrows();
		Screen_Map.Instance.RequestDisableInput(false, this);
		
		// NavigationOverlay
		Screen_NavigationOverlay.Instance.hideMapTutorialPointer();
		Screen_NavigationOverlay.Instance.showButtons(this);
		Screen_NavigationOverlay.Instance.enableButtons(this);
		
		// ResourceBar
		Screen_ResourceBar.Instance.hideTutorialPointer();
		Screen_ResourceBar.Instance.enableButtons(this);
		Screen_ResourceBar.Instance.showBuyBtn(this);

        Screen_InGameShop.Instance.hideFreeBtn();
		
		// Boost
		Screen_BoostSelect.Instance.hideTutorialSpeedPointer();
		Screen_BoostSelect.Instance.hideTutorialSpeedBGPointer();
		Screen_BoostSelect.Instance.hideTutorialSlotPointer();
		Screen_BoostSelect.Instance.enableBackBtn(this);

		// Brief
		Screen_Brief._pInstance.hideTutorialPlayPointer();
		Screen_Brief._pInstance.hideTutorialBoostPointer();
		Screen_Brief._pInstance.hideTutorialGoalPointer();
		Screen_Brief._pInstance.enableBackBtn(this);
		Screen_Brief._pInstance.enableBoostSelect(this);

		// Pause
		Screen_PauseMenu.Instance.hideTutorialChangerPointer();
		Screen_PauseMenu.Instance.hideTutorialContinuePointer();
		Screen_PauseMenu.Instance.enableContinueBtn(this);
		Screen_PauseMenu.Instance.enableExitBtn(this);
		Screen_PauseMenu.Instance.enableGoalBtn(this);
		Screen_PauseMenu.Instance.enableRestartBtn(this);
		Screen_PauseMenu.Instance.enableAudioBtn(this);
		Screen_PauseMenu.Instance._pTutorialChangersShow = false;
		Screen_PauseMenu.Instance._pTutorialChangerEnable = false;
		Screen_GameChangerPopUp.Instance.enableBuyButton();
		
		Screen_DialogueOverlay._pInstance.HideElements();
		BackButtonHandler.EnableBackButton(this);

		MissionIntroManager._pOverrideStoryId = null;
	}
	
	// move to title screen
	public void	OnShowTitleScreen()
	{
		if(_ppf._pTutorialLevel == 0)
		{
			Screen_Title._pInstance.ShowTutorialButton(this);
			Screen_NavigationOverlay.Instance.hideButtons(this);
		}
		else if(_ppf._pTutorialLevel == 1 || _ppf._pTutorialLevel == 2 || _ppf._pTutorialLevel == 3)
		{
			Screen_Title._pInstance.HideTutorialButton(this);
            Screen_NavigationOverlay.Instance.showShedButton(this);
			Screen_NavigationOverlay.Instance.showMapButton(this);
			Screen_NavigationOverlay.Instance.hideBoostButton(this);
		}
		else
		{
			Screen_Title._pInstance.HideTutorialButton(this);
            Screen_NavigationOverlay.Instance.showShedButton(this);
			Screen_NavigationOverlay.Instance.showMapButton(this);
			Screen_NavigationOverlay.Instance.showBoostButton(this);
		}
	}

	/// <summary>
	/// State 1 locks the HUD and resource bar once; state 2 then begins on the next frame because
	/// of the else-if. While the mission intro story runs, page 0 shows the grass pointer and page
	/// 1 swaps it for the steering hint. Once the story has finished, or no MissionIntroManager
	/// exists, the tutorial ends at state 3 and controls come back.
	/// </summary>
	void	tutorial01()
	{
		string storyName = _sdo.getCurrentStoryName();
		if(_tutState == 1)
		{
			Screen_HUD.Instance.DisableAllButtons(this, false);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.hideBuyBtn(this);
			_tutState = 2;	
		}
		else if(_tutState == 2)
		{
			if(MissionIntroManager._pInstance != null && !MissionIntroManager._pInstance._pHasFinishedStory)
			{
				int pageIndex = _sdo.getCurrentPageIndex();
				
				//setup pointers
				if(pageIndex == 0)
				{
					Screen_HUD.Instance.showTutorialGrassPointer();
				}
				if(pageIndex == 1)
				{
					Screen_HUD.Instance.hideTutorialGrassPointer();
					Screen_HUD.Instance.showTutorialSteering();
				}
			}
			else
			{
				_tutState = 3;
				tutorial1Done();
			}
		}
	}

	void	tutorial1Done()
	{
		Screen_HUD.Instance.EnablePauseButton(this);
		Screen_HUD.Instance.EnableControlButtons(this);
	}

	/// <summary>
	/// Selects and scrolls to mission 1 and blocks map input before the tutorial starts. The input
	/// stays blocked until CleanUp or tutorial3MapScreen3Done releases it.
	/// </summary>
	public void	tutorial2MapScreen_Start()
	{
		Screen_Map.Instance.SelectMission(1, true);
		Screen_Map.Instance.ScrollToButton(1);
		Screen_Map.Instance.RequestDisableInput(true, this);
		startTutorial("Tutorial2_mapScreen");
	}

	/// <summary>
	/// All setup is done once, at state 1. The rest of this tutorial is driven by the dialogue's
	/// completion callback.
	/// </summary>
	void	tutorial2MapScreen()
	{
		if(_tutState == 1)
		{
			Screen_NavigationOverlay.Instance.showMapButton(this);
			Screen_NavigationOverlay.Instance.showShedButton(this);
			Screen_NavigationOverlay.Instance.hideBoostButton(this);
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.hideBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			
			_sdo.BeginStory("Tutorial2_mapScreen");
			_sdo.setOnComplete(tutorial2MapScreenDone);
			_tutState = 2;
		}
	}
	
	/// <summary>
	/// Allows play only on mission 1, shows the arrow on the current map button, and sets
	/// MissionIntroManager's override story id to Tutorial2_inGame.
	/// </summary>
	void	tutorial2MapScreenDone()
	{
		Screen_Map.Instance.enablePlay(1, this);
		Screen_Map.Instance.getCurrentButton()._tutorialArrow.enabled = true;
		Screen_Brief._pInstance.disableBackBtn(this);
		MissionIntroManager._pOverrideStoryId = "Tutorial2_inGame";
	}

	/// <summary>
	/// These blocks are separate ifs, not else-ifs, so several states can advance in one frame.
	/// From state 3 the player must use the radius boost, let it end (the pointer reappears and the
	/// state becomes 4), then use it again (state 5, finished).
	/// </summary>
	void	tutorial2InGame()
	{
		if(_tutState == 1)
		{
			Screen_Brief._pInstance.enableBackBtn(this);
			Screen_HUD.Instance.DisableAllButtons(this, false);
			Screen_HUD.Instance.hideTutorialBoost();
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.hideBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
		
		if(_tutState == 2)
		{
			int pageIndex = _sdo.getCurrentPageIndex();

			if(pageIndex == 2)
			{
				// _flasher makes this pointer blink.
				Screen_HUD.Instance.showTutorialMowhem(_flasher);
			}
			if(pageIndex == 3)
			{
				Screen_HUD.Instance.hideTutorialMowhem();
				Screen_HUD.Instance.showTutorialBoost();
			}

			// The controls are restored only once, because the state moves to 3 straight away.
			if(MissionIntroManager._pInstance == null || MissionIntroManager._pInstance._pHasFinishedStory)
			{
				tutorial2_inGameDialogDone();
				_tutState = 3;
			}
		}
		
		if(_tutState == 3)
		{
			if(ManagerBoost._pInstance.IsBoostActive(GameDefines.EBoostType.RADIUS))
			{
				if(!_boostUsed)
				{
					Screen_HUD.Instance.hideTutorialBoost();
					_boostUsed = true;
				}
			}
			else if(_boostUsed)
			{
				Screen_HUD.Instance.showTutorialBoost();
				_boostUsed = false;
				_tutState = 4;
			}
		}
		
		if(_tutState == 4)
		{
			if(ManagerBoost._pInstance.IsBoostActive(GameDefines.EBoostType.RADIUS))
			{
				Screen_HUD.Instance.hideTutorialBoost();
				_tutState = 5;
			}
		}
	}

	void	tutorial2_inGameDialogDone()
	{
		Screen_HUD.Instance.EnablePauseButton(this);
		Screen_HUD.Instance.EnableControlButtons(this);
		BackButtonHandler.EnableBackButton(this);
	}
	
	/// <summary>
	/// The saved markers take priority over _tutorial3States, and the boost marker is checked last,
	/// so it wins. For example, with t3shop=1 and t3b1=2 after a reload, state becomes 2, mission 2
	/// is selected, Tutorial3_mapScreen2 starts, and _tutorial3States becomes 3. A state of 3 or
	/// more starts nothing.
	/// </summary>
	public void	tutorial3MapScreen_Start() // start the tutorial3 screens and dialogues by progression
	{
		Screen_Map.Instance.ScrollToButton(2);
		Screen_Map.Instance.RequestDisableInput(true, this);
		
		// quick fix - fixes progression if the player quit the game before completing the next tutorials
		int state = _tutorial3States;
		if(_tut3ShopDone == 1)
		{
			state = 1;
			_tutorial3States = state;
		}

		if(_tut3Boost1Done >= 2)
		{
			state = 2;
			_tutorial3States = state;
		}
	
		if(state == 0)
		{
			startTutorial("Tutorial3_mapScreen");
			_tutorial3States = 1;
		}
		else if(state == 1)
		{
			startTutorial("Tutorial3_mapScreen1");
			_tutorial3States = 2;
		}
		else if(state == 2)
		{
			Screen_Map.Instance.SelectMission(2, true);
			startTutorial("Tutorial3_mapScreen2");
			_tutorial3States = 3;
		}

	}

	/// <summary>
	/// Reaching page 1 records the shop marker. It is not saved here; it is saved the next time
	/// saveTutorialProgress runs.
	/// </summary>
	void	tutorial3MapScreen()
	{
		if(_tutState == 1)
		{
			_sdo.BeginStory("Tutorial3_mapScreen");
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3MapScreenDone);

			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.hideBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
		else if(_tutState == 2)
		{
			int pageIndex = _sdo.getCurrentPageIndex();
			if(pageIndex == 1)
			{
				_tut3ShopDone = 1;
				_tutState = 3;
			}
		}
	}

	/// <summary>
	/// Awards SHOPMOOLAH[0] minus the speed boost's premium unlock cost, truncated to int, as pound
	/// notes. For example, 100 minus 40 awards 60, and without a ManagerBoost the cost is 0 and the
	/// full amount is awarded. It then saves, refreshes the bar, and chains straight into
	/// Tutorial3_mapScreen1.
	/// </summary>
	void	tutorial3MapScreenDone()
	{
		// award money back
		if(playerProgressionFacade.Instance != null)
		{
			int cost = 0;
			if(ManagerBoost._pInstance != null)
			{
				cost = (int)ManagerBoost._pInstance.GetBoostCostUnlockPremiumCurrency(GameDefines.EBoostType.SPEED);
			}
			playerProgressionFacade.Instance.awardCurrency(GameDefines.GlobalDefines.SHOPMOOLAH[0] - cost, Currencies.POUND_NOTES);
			playerProgressionFacade.Instance.SavePlayerData(true);

			if(Screen_ResourceBar.Instance != null)
			{
				Screen_ResourceBar.Instance.Refresh();
			}
		}

		startTutorial("Tutorial3_mapScreen1");
	}

	/// <summary>
	/// On page 1 the continue button is hidden, and the boost button, now shown with a pointer and
	/// enabled, is left as the way to move on.
	/// </summary>
	void	tutorial3MapScreen1()
	{
		if(_tutState == 1)
		{
			_sdo.setPanelYpos(100);
			_sdo.BeginStory("Tutorial3_mapScreen1");
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3MapScreen1Done);
			
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
		
		int pageIndex = _sdo.getCurrentPageIndex();
		if(pageIndex == 1 && _tutState == 2)
		{
			_sdo.hideContinueButton();
			Screen_NavigationOverlay.Instance.showBoostButton(this);
			Screen_NavigationOverlay.Instance.showBoostTutorialPointer();
			Screen_NavigationOverlay.Instance.enableBoost(this);
			_tutState = 3;
		}
	}
	
	void	tutorial3MapScreen1Done()
	{
		
	}

	/// <summary>
	/// The setup at state 1 puts the radius boost into the left slot, both its icon and the global
	/// value, locks all eight boost types and the slot buttons, and jumps the dialogue to page 5.
	/// It then sets state 4, skipping 2 and 3. The later blocks are separate ifs, so a matching
	/// page or selection can move through several states in one frame.
	/// </summary>
	void	tutorial3BoostScreen()
	{
		if(_tutState == 1)
		{
			_sdo.setPanelYpos(50);
			_sdo.BeginStory("Tutorial3_boostScreen");
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3BoostScreenDone);
			
			Screen_BoostSelect.Instance._slot01_icon.spriteName = Screen_BoostSelect.Instance._boostIconNames[(int)GameDefines.EBoostType.RADIUS];
			Screen_BoostSelect.Instance._slot01_icon.enabled = true;
			GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.RADIUS;
			
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.RADIUS, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.BAR_HEALTH, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.DAMAGE, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.MAGNET, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.REVERSE_TIME, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.TAIL, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.TIGHT_TURN, true, null, this);
			Screen_BoostSelect.Instance.DisableBoostSlotButtons(true, this);
			Screen_BoostSelect.Instance.DisableBoostSlotUnlockButtons(true, this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			
			_sdo.hideContinueButton();
			_sdo.SelectDialoguePage(5);
			_tutState = 4;
		}
		
		int pageIndex = _sdo.getCurrentPageIndex();
		if(_tutState == 4 && pageIndex == 5)
		{
			_sdo.setPanelYpos(-60);
			Screen_BoostSelect.Instance.hideTutorialSpeedPointer();
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, true, null, this);
			// First every speed button is disabled, then this call passes false with a filter for
			// the button named BoostBG, the one the new pointer marks.
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, false, delegate(ScreenButton b) {return b.name == "BoostBG";}, this);
			Screen_BoostSelect.Instance.showTutorialSpeedBGPointer();
			// Saving here makes a later reload resume at Tutorial3_mapScreen2 through
			// tutorial3MapScreen_Start.
			_tut3Boost1Done = 2;
			saveTutorialProgress();
			_tutState = 5;
		}
		
		if(_tutState == 5 && Screen_BoostSelect.Instance.getSelectedBoost() == GameDefines.EBoostType.SPEED)
		{
			Screen_BoostSelect.Instance.hideTutorialSpeedBGPointer();
			Screen_BoostSelect.Instance.showTutorialSlotPointer();
			Screen_BoostSelect.Instance.EnableTutorialBoostSlotButton(this);
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, true, null, this);
			_sdo.setPanelYpos(150);
			_tutState = 6;
		}
		
		if(_tutState == 6)
		{
			// The step ends once the speed boost sits in the right slot. The map button is then
			// the pointer's target and the dialogue moves on.
			GameDefines.EBoostType slot02 = GameDefines.GlobalDefines._pBoostRight;
			if(slot02 == GameDefines.EBoostType.SPEED)
			{
				Screen_BoostSelect.Instance.hideTutorialSlotPointer();
				Screen_NavigationOverlay.Instance.enableMap(this);
				Screen_NavigationOverlay.Instance.showMapTutorialPointer();
				_sdo.OnNextPressed();
				_tutState = 7;
			}
		}
	}
	
	/// <summary>
	/// Reverses the setup locks for all eight boost types and the slot buttons, then saves.
	/// </summary>
	void	tutorial3BoostScreenDone()
	{
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.BAR_HEALTH, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.DAMAGE, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.MAGNET, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.RADIUS, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.REVERSE_TIME, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.TAIL, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.TIGHT_TURN, false, null, this);
		Screen_BoostSelect.Instance.DisableBoostSlotButtons(false, this);
		Screen_BoostSelect.Instance.DisableBoostSlotUnlockButtons(false, this);
		saveTutorialProgress();
	}

	/// <summary>
	/// On page 1 the speed unlock button is singled out with a pointer. On page 3 continue is
	/// hidden and the back button is enabled with a pointer, leaving it as the way forward.
	/// </summary>
	void	tutorial3BoostScreen1()
	{
		if(_tutState == 1)
		{
			_sdo.BeginStory("Tutorial3_boostScreen1");
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_BoostSelect.Instance.disableBackBtn(this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
			_sdo.setPanelYpos(200);
		}
		
		int pageIndex = _sdo.getCurrentPageIndex();
		if(pageIndex == 1 && _tutState == 2)
		{
			Screen_BoostSelect.Instance.showTutorialSpeedPointer();
			Screen_BoostSelect.Instance.DisableBoostTypeButtons(GameDefines.EBoostType.SPEED, false, delegate(ScreenButton b) {return b.name == "UnlockButton";}, this);
			_tutState = 3;
		}
		if(pageIndex == 3 && _tutState == 3)
		{
			_sdo.hideContinueButton();
			Screen_BoostSelect.Instance.enableBackBtn(this);
			Screen_BoostSelect.Instance.showTutorialBackPointer();
			_tutState = 4;
		}
	}
	
	/// <summary>
	/// All setup is done once, at state 1. Mission 2 only becomes playable through the completion
	/// callback.
	/// </summary>
	void	tutorial3MapScreen2()
	{
		if(_tutState == 1)
		{
			_sdo.setPanelYpos(300);
			_sdo.BeginStory("Tutorial3_mapScreen2");
			Screen_NavigationOverlay.Instance.hideMapTutorialPointer();
			Screen_NavigationOverlay.Instance.showBoostButton(this);
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3MapScreen2Done);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
	}

	void	tutorial3MapScreen2Done()
	{
		Screen_NavigationOverlay.Instance.disableButtons(this);
		Screen_Map.Instance.enablePlay(2, this);
		Screen_Map.Instance.getCurrentButton()._tutorialArrow.enabled = true;
	}

	/// <summary>
	/// Blocks back and boost selection on the brief screen, leaving the Play button, which now has
	/// a pointer.
	/// </summary>
	void	tutorial3BriefScreen()
	{
		if(_tutState == 1)
		{
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3BriefScreenDone);
			Screen_Brief._pInstance.disableBackBtn(this);
			Screen_Brief._pInstance.disableBoostSelect(this);
			Screen_Brief._pInstance.showTutorialPlayPointer();
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
	}

	void	tutorial3BriefScreenDone()
	{
	}

	/// <summary>
	/// Applies the same locks as tutorial3BriefScreen, and also hides the boost and goal pointers.
	/// It registers no completion callback.
	/// </summary>
	void	tutorial3BriefScreen1()
	{
		if(_tutState == 1)
		{
			Screen_Brief._pInstance.disableBackBtn(this);
			Screen_Brief._pInstance.disableBoostSelect(this);
			Screen_Brief._pInstance.hideTutorialBoostPointer();
			Screen_Brief._pInstance.hideTutorialGoalPointer();
			Screen_Brief._pInstance.showTutorialPlayPointer();
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			
			_tutState = 2;
		}
	}
	
	/// <summary>
	/// Always selects mission 3 and reports 3 through the out parameter.
	/// </summary>
	public void	tutorial3MapScreen3_Start(out int scrollToButtonIndex) // level 3 - returns the index of the level to scroll to
	{
		Screen_Map.Instance.SelectMission(3, true);
		scrollToButtonIndex = 3;
		Screen_Map.Instance.ScrollToButton(scrollToButtonIndex);
		Screen_Map.Instance.RequestDisableInput(true, this);
		
		startTutorial("Tutorial3_mapScreen3");
	}

	void	tutorial3MapScreen3()
	{
		if(_tutState == 1)
		{
			_sdo.setPanelYpos(50);
			_sdo.BeginStory("Tutorial3_mapScreen3");
			Screen_DialogueOverlay._pInstance.setOnComplete(tutorial3MapScreen3Done);
			Screen_NavigationOverlay.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.disableButtons(this);
			Screen_ResourceBar.Instance.showBuyBtn(this);
			BackButtonHandler.DisableBackButton(this);
			_tutState = 2;
		}
	}
	
	/// <summary>
	/// Final tutorial step: releases the map input lock and the controls the tutorials disabled,
	/// and closes the tracking metric itself.
	/// </summary>
	void	tutorial3MapScreen3Done()
	{
		Screen_Map.Instance.RequestDisableInput(false, this);
		Screen_ResourceBar.Instance.enableButtons(this);
		Screen_NavigationOverlay.Instance.enableButtons(this);
		Screen_BoostSelect.Instance.DisableBoostSlotUnlockButtons(false, this);
		Screen_HUD.Instance.EnableAllButtons(this);
		Screen_Brief._pInstance.enableBackBtn(this);
		Screen_Brief._pInstance.enableBoostSelect(this);
		BackButtonHandler.EnableBackButton(this);
		
		if(Facades<TrackingFacade>.Instance != null)
		{
			PersonalLogs.MelnelioLog("TUTORIAL END: " + _tutorialOrder.IndexOf(_tutName) + " " + _tutName);
			Facades<TrackingFacade>.Instance.StopTimerMetric("Tutorial " + _tutorialOrder.IndexOf(_tutName) + ": " + _tutName);
		}
		// Cleared so a later startTutorial does not stop the same metric again.
		_tutName = null;
	
		// For example, level 3 becomes 4, so no Update branch matches any more and the title
		// screen shows the boost button. The new level is saved locally and online.
		_ppf._pTutorialLevel++;
		saveTutorialProgress();
	}
}
