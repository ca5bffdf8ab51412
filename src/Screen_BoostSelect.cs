/*
 * Runs the boost selection screen: a draggable list of boost cards, indexed by boost type through
 * _slotRefs, and three player slots whose equipped boosts are written to
 * GameDefines.GlobalDefines._pBoostLeft, _pBoostRight and _pBoostRight2. The player can pick a
 * card and then a slot, or pick a slot first ("reverse select") and then a card. _selectedBoost,
 * _reverseSelect and _reverseSlot hold that half-finished choice, and checkDuplicateBoosts clears
 * any other slot holding the same boost. setupBoost redraws each card from the saved boost
 * inventory as either an unlock (premium currency) or an upgrade (cow bells) offer. Slot lock
 * flags live in _boostSlots and are saved as JSON in player prefs; popups dim the panel and
 * OnNoUnlockBoostOverlayPressed restores it.
 */
using UnityEngine;

/// <summary>
/// Screen boost select.
/// </summary>
public class Screen_BoostSelect : ProjectScreenBase
{
	/// <summary>
	/// Key suffix for the serialized slot JSON in player prefs; saveBoostsSlot and loadBoostsSlots
	/// prefix it with GlobalDefines._prePend.
	/// </summary>
	public const string SLOTS_KEY = "bslots";

	/// <summary>
	/// serializeSlots appends the slot index to these prefixes, so the keys become
	/// "block0".."block2" and "moolah0".."moolah2"; parseSerialisedSlots must build the same names.
	/// </summary>
	private const string SLOT_LOCK = "block";
	private const string SLOT_MOOLAH = "moolah";
	/// <summary>
	/// Size of _boostSlots and the loop bound for serializing and parsing, matching the three
	/// player slots on screen.
	/// </summary>
	private const int MAX_SLOTS = 3;
	/// <summary>
	/// Update clamps the drag object's local x into the range -640..-280 and cancels the drag at
	/// either end.
	/// </summary>
	private const float CLIP_AREA_MAX_X = -280.0f;
	private const float CLIP_AREA_MIN_X = -640.0f;
	private const bool BOOST_SLOT_2_INIT_UNLOCKED_STATE = true;

	/// <summary>
	/// Backing delegate for _pOnBoostSlotUnlocked; only UnlockBoostSlot raises it, through
	/// OnBoostSlotUnlocked, passing a 0-based slot index.
	/// </summary>
	private event System.Action<int> _onBoostSlotUnlocked;

	/// <summary>
	/// Raised when a boost slot is unlocked.
	/// Argument is the index of the boost slot that was unlocked.
	/// </summary>
	public event System.Action<int> _pOnBoostSlotUnlocked
	{
		add { _onBoostSlotUnlocked += value; }
		remove { _onBoostSlotUnlocked -= value; }
	}

	/// <summary>
	/// The tutorial pointers are only switched on and off by the show/hide methods below; nothing
	/// else in this class moves or recolors them.
	/// </summary>
	public UISprite _tutorialRadiusPointer;
	public UISprite _tutorialSlotPointer;
	public UISprite _tutorialSpeedPointer;
	public UISprite _tutorialBackPointer;

	public UIButton _backBtnRef;
	/// <summary>
	/// Wrapper added in Awake so the back button's input can be requested off or on with a context
	/// object.
	/// </summary>
	private ScreenButton _backBtnInt;

	public UISprite _tutorialSpeedBGPointer;

	/// <summary>
	/// OnShowScreen reads this to choose the "FadeIn" widget set over "Default".
	/// </summary>
	public bool _pFade
    {
        get { return _fade; }
        set { _fade = value; }
    }

    	/// <summary>
    	/// Assigned in OnRegisterScreen, not Awake, so it is null until the screen has been
    	/// registered.
    	/// </summary>
    	public static Screen_BoostSelect Instance
	{
		get
		{
			return _instance;
		}
	}



	// Use this for initialization
	protected override void Awake ()
	{
		// OnRegisterScreen builds the same slot defaults, so whichever of the two runs later
		// replaces the slot objects.
		base.Awake(); 		

		_ppf = playerProgressionFacade.Instance;

		// Slots 0 and 1 start unlocked and slot 2 starts locked, the same defaults that
		// ResetBoostSlots applies.
		_boostSlots[0] = new playerSlots();
		_boostSlots[1] = new playerSlots();
		_boostSlots[2] = new playerSlots();
		_boostSlots[0]._unlocked = true;
		_boostSlots[1]._unlocked = true;

		// These fixed prices match the costs that unlockBoostSlot checks (50 for slot 2, 200 for
		// slot 3) and the 200 that OnYesUnlockBoostSlot deducts.
		_unlockCost02.text = "" + 50;
		_unlockCost03.text = "" + 200;

		// Slot button input goes through these ScreenButton wrappers. Slots 2 and 3 start with
		// input off, and initScreen turns each one on only once its slot is unlocked.
		_slot01_btnInt = _slot01_btn.EnsureComponent<ScreenButton>();
		_slot02_btnInt = _slot02_btn.EnsureComponent<ScreenButton>();
		_slot03_btnInt = _slot03_btn.EnsureComponent<ScreenButton>();
		_slot02_btnInt._pWantInputEnabledSelf = false;
		_slot03_btnInt._pWantInputEnabledSelf = false;

		_backBtnInt = _backBtnRef.EnsureComponent<ScreenButton>();

		_unlock02Int = _unlock02.EnsureComponent<ScreenButton>();
		_unlock03Int = _unlock03.EnsureComponent<ScreenButton>();

		// _rc is the only highlight channel ever set, to 1. _gc and _bc stay 0, so in Update the
		// selected card's border becomes (1, 0, 0, 1), which is red.
		_rc = 1.0f;
	}

	public void showTutorialSlotPointer()
	{
		_tutorialSlotPointer.enabled = true;
	}

	public void hideTutorialSlotPointer()
	{
		_tutorialSlotPointer.enabled = false;
	}

	public void showTutorialRadiusPointer()
	{
		_tutorialRadiusPointer.enabled = true;
	}

	public void hideTutorialRadiusPointer()
	{
		_tutorialRadiusPointer.enabled = false;
	}

	public void showTutorialSpeedPointer()
	{
		_tutorialSpeedPointer.enabled = true;
	}

	public void hideTutorialSpeedPointer()
	{
		_tutorialSpeedPointer.enabled = false;
	}

	public void showTutorialSpeedBGPointer()
	{
		_tutorialSpeedBGPointer.enabled = true;
		return;
	}
	
	public void hideTutorialSpeedBGPointer()
	{
		_tutorialSpeedBGPointer.enabled = false;
		return;
	}


	/// <summary>
	/// Sends the same flag and context to all three player slot buttons. The context is handed to
	/// ScreenButton unchanged.
	/// </summary>
	public void DisableBoostSlotButtons(bool wantDisabled, object context)
	{
		_slot01_btnInt.RequestDisableInput(wantDisabled, context);
		_slot02_btnInt.RequestDisableInput(wantDisabled, context);
		_slot03_btnInt.RequestDisableInput(wantDisabled, context);
	}

	/// <summary>
	/// Lifts the disable request for the second player slot button only; the other two keep
	/// whatever requests they have.
	/// </summary>
	public void EnableTutorialBoostSlotButton(object context)
	{
		_slot02_btnInt.RequestDisableInput(false, context);
	}

	public void disableBackBtn(object context)
	{
		_backBtnInt.RequestDisableInput(true, context);
	}

	public void enableBackBtn(object context)
	{
		_backBtnInt.RequestDisableInput(false, context);
	}

	public void showTutorialBackPointer()
	{
		_tutorialBackPointer.enabled = true;
	}

	public void hideTutorialBackPointer()
	{
		_tutorialBackPointer.enabled = false;
	}

	/// <summary>
	/// Returns NUM_BOOST_TYPES while no card is selected.
	/// </summary>
	public GameDefines.EBoostType getSelectedBoost()
	{
		return _selectedBoost;
	}

	// Update is called once per frame
	protected override void Update()
	{
		float deltaTime = Time.deltaTime;

		base.Update();

		// Keeps the dragged list inside its clip area. Stopping the drag movement at the edge
		// keeps it from pushing past the bound on later frames.
		Vector3 pos = _dragRef.transform.localPosition;

		if(pos.x <= CLIP_AREA_MIN_X)
		{
			pos.x = CLIP_AREA_MIN_X;
			_dragRef.CancelMovement();
		}
		else if(pos.x >= CLIP_AREA_MAX_X)
		{
			pos.x  = CLIP_AREA_MAX_X;
			_dragRef.CancelMovement();
		}
		_dragRef.transform.localPosition = pos;

		// _colorTimer ping-pongs between 0 and 1 at 4 units per second, so each sweep takes 0.25
		// s; at 60 fps that is about 15 frames of roughly 0.067 each. _colorDir flips at each end,
		// and the highlight methods switch between white and green on it, which makes the borders
		// blink.
		if (!_colorDir)
		{
			_colorTimer += deltaTime * 4.0f;
			if (_colorTimer >= 1.0f)
			{
				_colorTimer = 1.0f;
				_colorDir = true;
			}
		}
		else
		{
			_colorTimer -= deltaTime * 4.0f;
			if (_colorTimer <= 0.0f)
			{
				_colorTimer = 0.0f;
				_colorDir = false;
			}
		}

		// While a card is selected, its border is tinted and every slot that can take the card
		// blinks.
		if (_selectedBoostBG != null)
		{
			_selectedBoostBG.color = new Color(_rc, _gc, _bc, 1.0f);
			highLightPlayerSlots();
		}

		// During reverse select, the waiting slot's border is tinted and every unlocked boost card
		// blinks as a valid target.
		if (_reverseSelect == true)
		{
			highLightPlayerSlot(_reverseSlot);
			highLightBoosts();
		}
	}

	public void OnPressedBack()
	{
		// In tutorial level 2, leaving the screen also advances the tutorial dialogue.
		if(_ppf._pTutorialLevel == 2)
		{
			Screen_DialogueOverlay._pInstance.OnNextPressed();
		}
			
		// Clears the brief screen's fade-in flag before going back.
		Screen_Brief._pInstance._pDoFadeIn = false;

		PlaySoundGUIBack();
		Facades<FlowFacade>.Instance.GoBack();
	}

	public void OnPressedPlay()
	{
		PlaySoundGUINext();

		Navigate("InGame", false);
	}
	
	/// <summary>
	/// Card buttons pass 1-based numbers; slotPressed subtracts one to get the boost type value and
	/// the _slotRefs index.
	/// </summary>
	public void OnSlot1Pressed()
	{
		slotPressed(1);
	}
	
	public void OnSlot2Pressed()
	{
		slotPressed(2);
	}
	
	public void OnSlot3Pressed()
	{
		slotPressed(3);
	}
	
	public void OnSlot4Pressed()
	{
		slotPressed(4);
	}
	
	public void OnSlot5Pressed()
	{
		slotPressed(5);
	}
	
	public void OnSlot6Pressed()
	{
		slotPressed(6);
	}
	
	public void OnSlot7Pressed()
	{
		slotPressed(7);
	}
	
	public void OnSlot8Pressed()
	{
		slotPressed(8);
	}
	
	public void OnSlot9Pressed()
	{
		slotPressed(9);
	}
	
	/// <summary>
	/// Info buttons also use 1-based card numbers, which infoPressed turns into a 0-based boost
	/// type.
	/// </summary>
	public void OnInfo1Pressed()
	{
		infoPressed(1);
	}
	
	public void OnInfo2Pressed()
	{
		infoPressed(2);
	}
	
	public void OnInfo3Pressed()
	{
		infoPressed(3);
	}
	
	public void OnInfo4Pressed()
	{
		infoPressed(4);
	}
	
	public void OnInfo5Pressed()
	{
		infoPressed(5);
	}
	
	public void OnInfo6Pressed()
	{
		infoPressed(6);
	}
	
	public void OnInfo7Pressed()
	{
		infoPressed(7);
	}
	
	public void OnInfo8Pressed()
	{
		infoPressed(8);
	}
	
	public void OnInfo9Pressed()
	{
		infoPressed(9);
	}
	
	/// <summary>
	/// Upgrade buttons name their boost type directly instead of passing a card number.
	/// </summary>
	public void OnUpgrade01Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.MAGNET);
	}
	
	public void OnUpgrade02Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.SHIELD_MOWER);
	}
	
	public void OnUpgrade03Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.SPEED);
	}
	
	public void OnUpgrade04Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.TIGHT_TURN);
	}
	
	public void OnUpgrade05Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.DAMAGE);
	}
	
	public void OnUpgrade06Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.RADIUS);
	}
	
	public void OnUpgrade07Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.REVERSE_TIME);
	}
	
	public void OnUpgrade08Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.BAR_HEALTH);
	}

	public void OnUpgrade09Pressed()
	{
		upgradeBoost(GameDefines.EBoostType.TAIL);
	}

	/// <summary>
	/// Works in two modes. With a card selected, it equips that boost in the left slot. Without
	/// one, it toggles reverse select on this slot, so the next card tap in slotPressed fills it.
	/// </summary>
	public void onPlayerSlot01Pressed()
	{
		// a boost has been selected
		if(_selectedBoost != GameDefines.EBoostType.NUM_BOOST_TYPES)
		{
			PlaySoundGUINext();
			
			// The boost is written to the global before checkDuplicateBoosts runs, because that
			// method reads the globals to find duplicates.
			GameDefines.GlobalDefines._pBoostLeft = _selectedBoost;
			
			_slot01_icon.spriteName = _boostIconNames[(int)_selectedBoost];
			_slot01_icon.enabled = true;
			// Runs while _selectedBoostBG is still set, so the card's border color is reset to
			// white before the reference is dropped.
			clearHighLights();
			
			// so slots are set up correctly irrespective of whether the user taps in the slot or the boost
			_reverseSlot = 1;
			checkDuplicateBoosts();
			
			_reverseSlot = -1;
			_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
			_selectedBoostBG = null;
			resetBoostBorders();
			resetSlotBorders();
		}
		else
		{
			// no boost has been selected, keep track of touches on slots

			// toggle switch
			if(_reverseSelect == true)
			{
				_reverseSelect = false;
				_reverseSlot = -1;
				_slot01_border.enabled = false;
				resetBoostBorders();
				resetSlotBorders();
			}
			else
			{
				_reverseSelect = true;
				_reverseSlot = 1;
				_slot01_border.enabled = true;
			}
		}
	}

	/// <summary>
	/// Same flow as the first slot, but it writes _pBoostRight and uses _reverseSlot 2.
	/// </summary>
	public void onPlayerSlot02Pressed()
	{
		// a boost has been selected
		if(_selectedBoost != GameDefines.EBoostType.NUM_BOOST_TYPES)
		{
			PlaySoundGUINext();

			GameDefines.GlobalDefines._pBoostRight = _selectedBoost;
			
			_slot02_icon.spriteName = _boostIconNames[(int)_selectedBoost];
			_slot02_icon.enabled = true;
			clearHighLights();
			
			// so slots are set up correctly irrespective of whether the user taps in the slot or the boost
			_reverseSlot = 2;
			checkDuplicateBoosts();
			
			_reverseSlot = -1;
			_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
			_selectedBoostBG = null;
			resetBoostBorders();
			resetSlotBorders();
		}
		else
		{
			// no boost has been selected, keep track of touches on slots
			
			// toggle switch
			if(_reverseSelect == true)
			{
				_reverseSelect = false;
				_reverseSlot = -1;
				_slot02_border.enabled = false;
				resetBoostBorders();
				resetSlotBorders();
			}
			else
			{
				_reverseSelect = true;
				_reverseSlot = 2;
				_slot02_border.enabled = true;
			}
		}
	}

	/// <summary>
	/// Same flow as the first slot, but it writes _pBoostRight2 and uses _reverseSlot 3.
	/// </summary>
	public void onPlayerSlot03Pressed()
	{
		// a boost has been selected
		if(_selectedBoost != GameDefines.EBoostType.NUM_BOOST_TYPES)
		{
			PlaySoundGUINext();
						
			GameDefines.GlobalDefines._pBoostRight2 = _selectedBoost;
			
			_slot03_icon.spriteName = _boostIconNames[(int)_selectedBoost];
			_slot03_icon.enabled = true;
			clearHighLights();
			
			// so slots are set up correctly irrespective of whether the user taps in the slot or the boost
			_reverseSlot = 3;
			checkDuplicateBoosts();
			
			_reverseSlot = -1;
			_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
			_selectedBoostBG = null;
			resetBoostBorders();
			resetSlotBorders();
		}
		else
		{
			// no boost has been selected, keep track of touches on slots
			
			// toggle switch
			if(_reverseSelect == true)
			{
				_reverseSelect = false;
				_reverseSlot = -1;
				_slot03_border.enabled = false;
				resetBoostBorders();
				resetSlotBorders();
			}
			else
			{
				_reverseSelect = true;
				_reverseSlot = 3;
				_slot03_border.enabled = true;
			}
		}
	}

	public void onUnlockSlot02Pressed()
	{
	}

	/// <summary>
	/// Logs the unlock tap, then hands over to unlockBoostSlot, which checks the tween state and
	/// the premium balance before opening the confirmation overlay.
	/// </summary>
	public void onUnlockSlot03Pressed()
	{
		PlaySoundGUINext();

		if(Facades<TrackingFacade>.Instance != null)
		{
			Facades<TrackingFacade>.Instance.LogMetric("Boost 3", "Unlock", false);
		}

		unlockBoostSlot(3);
	}

	/// <summary>
	/// The shared close path for the info, unlock and cow-bell popups. It undoes the dimming, the
	/// drag lock and the button disabling done when a popup opened. initScreen rebuilds every card
	/// and slot and also saves.
	/// </summary>
	public void OnNoUnlockBoostOverlayPressed()
	{
		PlaySoundGUIBack();

		enableAllButtons();
		Screen_NavigationOverlay.Instance.enableButtons(this);
		
		initScreen();
		
		_panelRef.alpha = 1.0f;
		_dragRef.enabled = true;
	}

	/// <summary>
	/// Always unlocks the third slot (index 2) and deducts 200 notes. It does not check the
	/// balance; unlockBoostSlot has already done that before showing the overlay.
	/// </summary>
	public void OnYesUnlockBoostSlot()
	{
		PlaySoundGUINext();
		
		_unlock03.gameObject.SetActive(false);
		
		_boostSlots[2]._unlocked = true;
		_boostSlots[2]._usedMoolah = true;
		_slot03_BG.spriteName = _boostBGName;
		_slot03_btn.normalSprite = _boostBGName;

		_ppf.awardCurrency(-200, Currencies.POUND_NOTES);

		// Writes the slot flags to prefs only (false); the following SavePlayerData call saves the
		// player data.
		saveBoostsSlot(false);
		_ppf.SavePlayerData(true);

		OnNoUnlockBoostOverlayPressed();
	}
	
	public void OnNoUseMoolah()
	{
		PlaySoundGUIBack();

		OnNoUnlockBoostOverlayPressed();
	}
	
	/// <summary>
	/// Pays for the shortfall shown by the cow-bell popup. It subtracts the whole cow-bell balance,
	/// then the note cost. Example: upgrade cost 120 and 85 bells gives 35 needed and 4 notes (35 /
	/// 10 rounded up); this removes all 85 bells and 4 notes.
	/// </summary>
	public void OnYesUseMoolah()
	{
		PlaySoundGUINext();
		
		ManagerBoost managerBoost = ManagerBoost._pInstance;
		
		_ppf.awardCurrency(-_ppf._pPlayerCowBells, Currencies.COW_BELLS);
		
		_ppf.awardCurrency(-_moolahCost, Currencies.POUND_NOTES);
		
		// _moolahUpgradeBoost and _moolahCost are set in upgradeBoost just before the pop-up opens, so
		// this handler must only run from that pop-up.
		managerBoost.IncrementBoostUpgradeLevel(_moolahUpgradeBoost);
		
		// The inventory must hold the new level, because setupBoost resets ManagerBoost's level
		// from the inventory.
		_ppf.setBoostInventory((int)_moolahUpgradeBoost, managerBoost.GetBoostUpgradeLevel(_moolahUpgradeBoost));
    		Screen_ResourceBar.Instance.Refresh();

		setupBoost(_moolahUpgradeBoost);

		_ppf.SavePlayerData(true);
		
		OnNoUnlockBoostOverlayPressed();
	}
	
	/// <summary>
	/// Covers every UIButton under the card, including inactive ones. A null filter applies the
	/// request to all of them; otherwise only buttons the predicate accepts are changed.
	/// </summary>
	public void DisableBoostTypeButtons (GameDefines.EBoostType bt, bool wantDisable, System.Predicate<ScreenButton> filter, object context)
	{
		GameObject go = _slotRefs[(int)bt];
		var btn = go.GetComponentsInChildren<UIButton>(true);
		foreach (var b in btn)
		{
			var sb = b.EnsureComponent<ScreenButton>();
			if (filter == null || filter(sb))
			{
				sb.RequestDisableInput(wantDisable, context);
			}
		}
	}

	public void DisableBoostSlotUnlockButtons(bool wantDisabled, object context)
	{
		_unlock02Int.RequestDisableInput(wantDisabled, context);
		_unlock03Int.RequestDisableInput(wantDisabled, context);
	}

	/// <summary>
	/// Logs an error and navigates to the "&lt;&lt;" target.
	/// </summary>
	public void OnReconnect()
	{
		Debug.LogError("boost select, reconnect internet");
		Navigate("<<", false);
    }

	#region Set Boost Slots
	/// <summary>
	/// Writes a flat JSON object with two booleans per slot, for example
	/// {"block0":true,"moolah0":false,...}. _boostType is not written, so equipped boosts are not
	/// part of this data.
	/// </summary>
	public string serializeSlots()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		LitJson.JsonWriter jWriter = new LitJson.JsonWriter(sb);
		
		jWriter.WriteObjectStart();
		for (int i = 0; i < MAX_SLOTS; i++)
		{
			jWriter.WritePropertyName(SLOT_LOCK + i);
			jWriter.Write(_boostSlots[i]._unlocked);

			jWriter.WritePropertyName(SLOT_MOOLAH + i);
			jWriter.Write(_boostSlots[i]._usedMoolah);
		}
		jWriter.WriteObjectEnd();
		
		return sb.ToString();
	}
	
	/// <summary>
	/// A key that TryGet does not find (null) leaves that slot's current value in place, so partial
	/// data keeps the defaults.
	/// </summary>
	public void parseSerialisedSlots(LitJson.JsonData jData)
	{
		LitJson.JsonData data;
		for (int i = 0; i < MAX_SLOTS; i++)
		{
			data = jData.TryGet(SLOT_LOCK + i);
			if (data != null)
			{
				_boostSlots[i]._unlocked = (bool)data;
			}

			data = jData.TryGet(SLOT_MOOLAH + i);
			if (data != null)
			{
				_boostSlots[i]._usedMoolah = (bool)data;
			}
		}
		
		// Slot 2 is forced unlocked after parsing, so saved data can never leave it locked.
		if (_boostSlots[1]._unlocked == false)
		{
			Debug.Log("AUTO UNLOCKING BOOST SLOT 2 IN OLD SAVE DATA");
			_boostSlots[1]._unlocked = true;
		}
		
	}
	#endregion
	
	/// <summary>
	/// Sets the singleton and replaces the slot objects with fresh defaults.
	/// </summary>
	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		
		_instance = this;
		
		_boostSlots[0] = new playerSlots();
		_boostSlots[1] = new playerSlots();
		_boostSlots[2] = new playerSlots();
		_boostSlots[0]._unlocked = true;
		_boostSlots[1]._unlocked = true;
	}


	/// <summary>
	/// Order: widget set, ad caching, navigation overlay, base show; then every selection and
	/// border state is cleared before initScreen rebuilds the cards.
	/// </summary>
	protected override void OnShowScreen()
	{
		if(_fade)
		{
			TryChangeWidgetSets(this.gameObject, "FadeIn");
		}
		else
		{
			TryChangeWidgetSets(this.gameObject, "Default");
		}
        
         // Interstitials are cached only when the ad facade exists and reports interstitial
         // support.
         if (AdFacade.Instance != null && AdFacade.Instance._pDoesSupportInterstitial)
        {
            AdFacade.Instance.cacheInterstitial("LevelSelect", new[] { SupportedAdManagers.ADMOB, SupportedAdManagers.IAD });
            AdFacade.Instance.cacheInterstitial("TitleScreen", new[] { SupportedAdManagers.CHARTBOOST });
            GameDefines.GlobalDefines.SHOW_LEVEL_SELECT_AD = true;
        }
       
		Screen_NavigationOverlay.Instance.SetBoost();

		base.OnShowScreen();

		// The back button is shown only when _preBriefFlow is set.
		_backButtonRef.SetActive(_preBriefFlow);

		// infoPressed and unlockBoostSlot use this cached overlay to set up their panels.
		if(Screen_BoostOverlay.Instance != null)
		{
			_boostOverlayScreen = Screen_BoostOverlay.Instance._screenRef;
		}
		
		_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
		_selectedBoostBG = null;
		_reverseSelect = false;
		_reverseSlot = -1;
		_slot01_border.enabled = false;
		_slot02_border.enabled = false;
		_slot03_border.enabled = false;
		resetBoostBorders();
		initScreen();

		_panelRef.Refresh();

		// The tutorial counter advances on each show: 0 starts the first boost-screen tutorial, 1
		// the second, and 2 or more starts nothing.
		if(_ppf._pTutorialLevel == 2)
		{
			int state = TutorialManager.Instance._tutorial3BoostStates;
			
			if(state == 0)
			{
				TutorialManager.Instance.startTutorial("Tutorial3_boostScreen");
				TutorialManager.Instance._tutorial3BoostStates = state + 1;
			}
			else if(state == 1)
			{
				TutorialManager.Instance.startTutorial("Tutorial3_boostScreen1");
				TutorialManager.Instance._tutorial3BoostStates = state + 1;
			}
		}

	}

	// PRIVATE
	private void slotPressed(int slotNum)
	{
		// Card tap handler with three outcomes: fill a slot waiting in reverse select, equip
		// straight to slot 1 when slot 2 is locked, or select or deselect the card. Example:
		// OnSlot3Pressed gives slotNum 2, meaning boost type value 2 and _slotRefs[2].
		PlaySoundGUINext();

		slotNum--;

		// Reverse select: the boost goes into the waiting slot's global, duplicates are cleared,
		// the icon is shown, and the mode ends.
		if (_reverseSelect == true)
		{
			if (_reverseSlot == 1)
			{
				GameDefines.GlobalDefines._pBoostLeft = (GameDefines.EBoostType)slotNum;
				checkDuplicateBoosts();
				_slot01_icon.spriteName = _boostIconNames[slotNum];
				_slot01_icon.enabled = true;
				_slot01_border.enabled = false;
				_reverseSelect = false;
				_reverseSlot = -1;
				
				resetBoostBorders();
				return;
			}
			else if (_reverseSlot == 2)
			{
				GameDefines.GlobalDefines._pBoostRight = (GameDefines.EBoostType)slotNum;
				checkDuplicateBoosts();
				_slot02_icon.spriteName = _boostIconNames[slotNum];
				_slot02_icon.enabled = true;
				_slot02_border.enabled = false;
				_reverseSelect = false;
				_reverseSlot = -1;
				
				resetBoostBorders();
				return;
			}
			else if (_reverseSlot == 3)
			{
				GameDefines.GlobalDefines._pBoostRight2 = (GameDefines.EBoostType)slotNum;
				checkDuplicateBoosts();
				_slot03_icon.spriteName = _boostIconNames[slotNum];
				_slot03_icon.enabled = true;
				_slot03_border.enabled = false;
				_reverseSelect = false;
				_reverseSlot = -1;
				
				resetBoostBorders();
				return;
			}
		}
		
		// Outside tutorial level 2, while slot 2 is locked, a card tap skips the selection step
		// and equips straight into slot 1.
		if(_ppf._pTutorialLevel != 2)
		{
			if(_boostSlots[1]._unlocked == false)
			{
				_selectedBoost = (GameDefines.EBoostType)slotNum;
				onPlayerSlot01Pressed();
				return;
			}
		}
		
		// Tapping the selected card again deselects it. This relies on _selectedBoostBG having
		// been set at selection time, which needs a child texture named "Border".
		if(_selectedBoost == (GameDefines.EBoostType)slotNum)
		{
			// press a highlighted boost to unpress it
			clearHighLights();
			_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;			
			_selectedBoostBG.enabled = false;
			_selectedBoostBG = null;
			resetSlotBorders();
		}
		else if(_selectedBoost != GameDefines.EBoostType.NUM_BOOST_TYPES)
		{
			// new boost has been pressed, unpress the previous
			clearHighLights();
			_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;	
			_selectedBoostBG.enabled = false;
			_selectedBoostBG = null;
			resetSlotBorders();
			resetBoostBorders();
		}
		else
		{
			_selectedBoost = (GameDefines.EBoostType)slotNum;
			// The card's highlight is its child UITexture named "Border"; if several match, the
			// last one wins.
			UITexture[] tr = _slotRefs[slotNum].GetComponentsInChildren<UITexture>(true);
			
			for (int i = 0; i < tr.Length; i++)
			{
				if (tr[i].name == "Border")
				{
					_selectedBoostBG = tr[i];
					_selectedBoostBG.enabled = true;
				}
			}
		}
	}
	
	private void infoPressed(int infoNum)
	{
		// The metric is logged before the tween checks, so taps during a tween are still counted.
		if(Facades<TrackingFacade>.Instance != null)
		{
			System.Collections.Generic.Dictionary<string, string>metricParams = new System.Collections.Generic.Dictionary<string, string>();
			metricParams.Add("Boost", "Boost " + infoNum.ToString());
			
			Facades<TrackingFacade>.Instance.LogParameterMetric("Boost Info:", metricParams);
		}

		if(Facades<ScreenFacade>.Instance != null)
		{
			if(Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
			{
				return;
			}
		}

		if(_pIsTweening)
		{
			return;
		}

		PlaySoundGUINext();
		
		clearHighLights();
		resetBoostBorders();
		resetSlotBorders();

		// Opening the info panel cancels any card selection or reverse select in progress.
		_reverseSelect = false;
		_reverseSlot = -1;
		
		_selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
		_selectedBoostBG = null;
		
		_panelRef.alpha = 0.5f;
		_dragRef.enabled = false;
		
		disableAllButtons();
		Screen_NavigationOverlay.Instance.disableButtons(this);
		
		// The 0-based value is used both as the boost type and as the _boostIconNames index.
		infoNum--;
		_boostOverlayScreen.GetComponent<Screen_BoostOverlay>().setupInfoPanel((GameDefines.EBoostType)infoNum, _boostIconNames[infoNum], OnNoUnlockBoostOverlayPressed, OnYesUnlockBoostSlot);

		Navigate("BoostSelectOverlay", false);
	}
	
	/// <summary>
	/// Turns a card into an unlock offer: hides the upgrade button, shows the unlock button, sets
	/// the label text and writes the cost truncated to int. In the level-requirement text,
	/// "[LEVEL]" is replaced by levelRequired; a null localized string is written as it is.
	/// </summary>
	private void setBoostUnlockable(GameObject slot, int levelRequired, float cost)
	{
		UIButton[] buttons = slot.GetComponentsInChildren<UIButton>(true);
		UILabel[] labels = slot.GetComponentsInChildren<UILabel>(true);

		for(int i = 0; i < buttons.Length; i++)
		{
			if(buttons[i].name == "UpgradeButton")
			{
				buttons[i].gameObject.SetActive(false);
			}

			if(buttons[i].name == "UnlockButton")
			{
				buttons[i].gameObject.SetActive(true);
			}
		}

		for(int i = 0; i < labels.Length; i++)
		{
			if(labels[i].name == "UpgradeLabel")
			{
				labels[i].text = LocalisationFacade.Instance.GetString("Boosts.Unlock");
			}

			if(labels[i].name == "UpgradeCost" || labels[i].name == "UnlockCost")
			{
				labels[i].text = "" + (int)cost;
			}

			if(labels[i].name == "LevReq")
			{
				string allText = LocalisationFacade.Instance.GetString("Boosts.LevelRequired");
				if(allText != null)
				{
					allText = allText.Replace("[LEVEL]", levelRequired.ToString());
				}
				labels[i].text = allText;
			}
		}
	}

	/// <summary>
	/// Greys out a locked card. Its buttons, except info, upgrade and unlock, lose input and take a
	/// dark translucent color. Widgets outside the listed names are tinted too, and any TweenColor
	/// gets the same from and to values so animation cannot restore the color. The level bar is
	/// hidden.
	/// </summary>
	private void disableSlot(GameObject slot)
	{
		UIButton[] buttons = slot.GetComponentsInChildren<UIButton>(true);

		for(int i = 0; i < buttons.Length; i++)
		{
        	if((buttons[i].name != "BoostInfo") && (buttons[i].name != "UpgradeButton") && (buttons[i].name != "UnlockButton"))
            {
                var sb = buttons[i].EnsureComponent<ScreenButton>();
                sb._pWantInputEnabledSelf = false;
                
           		buttons[i].enabled = false;
            	buttons[i].defaultColor = new Color(0.25f, 0.25f, 0.25f ,0.75f);
            }
        }
        
        UIWidget[] widgets = slot.GetComponentsInChildren<UIWidget>(true);
        
        for(int i = 0; i < widgets.Length; i++)
        {
			string s = widgets[i].name;
			// need to keep these hidden so animations can show them
			if (s != "UpgradeLabel" && s != "BoostInfo" && s != "BoostInfoText" && s != "UpgradeButton" && s != "UpgradeCost"
				&& s != "UpgradeCurrency" && s != "LevReq" && s != "UnlockButton" && s != "UnlockCost" && s != "UnlockCurrency" && s != "padLock")
			{
				widgets[i].color = new Color(0.25f, 0.25f, 0.25f ,0.75f);
				TweenColor tc = widgets[i].GetComponent<TweenColor>();
				
				if (tc != null)
				{
					tc.to = new Color(0.25f, 0.25f, 0.25f ,0.75f);
					tc.from = new Color(0.25f, 0.25f, 0.25f ,0.75f);
				}
			}
			
			if (s == "LevelBar")
			{
				widgets[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The reverse of disableSlot: hides the padlock, relabels the first "UpgradeLabel", re-enables
	/// input and whitens BoostBG, swaps the unlock button for the upgrade button, whitens widgets
	/// and shows the level bar.
	/// </summary>
	private void enableSlot(GameObject slot)
	{
		UIButton[] buttons;
		UILabel[] labels;

		UISprite[] slotSprites = slot.GetComponentsInChildren<UISprite>(true);

		labels = slot.GetComponentsInChildren<UILabel>(true);

		for(int j = 0; j < slotSprites.Length; j++)
		{
			if(slotSprites[j].name == "padLock")
			{
				slotSprites[j].enabled = false;
			}
		}

		for(int i = 0; i < labels.Length; i++)
		{
			if(labels[i].name == "UpgradeLabel")
			{
				labels[i].text = LocalisationFacade.Instance.GetString("Boosts.Upgrade");
				break;
			}
		}


		buttons = slot.GetComponentsInChildren<UIButton>(true);
		
		for(int i = 0; i < buttons.Length; i++)
		{
			if((buttons[i].name != "BoostInfo") && (buttons[i].name != "UpgradeButton"))
			{
                // BoostInfo and UpgradeButton are left out of this loop, so their ScreenButton
                // input flag stays as it was.
                buttons[i].EnsureComponent<ScreenButton>()._pWantInputEnabledSelf = true;
			}
			
			if(buttons[i].name == "BoostBG")
			{
				buttons[i].enabled = true;
				buttons[i].defaultColor = new Color(1.0f, 1.0f, 1.0f ,1.0f);
			}
			
			if(buttons[i].name == "UnlockButton")
			{
				buttons[i].gameObject.SetActive(false);
			}
			
			if(buttons[i].name == "UpgradeButton")
			{
				buttons[i].gameObject.SetActive(true);
			}
		}
		
		UIWidget[] widgets = slot.GetComponentsInChildren<UIWidget>(true);
		
		for(int i = 0; i < widgets.Length; i++)
		{
			string s = widgets[i].name;
			// need to keep these hidden so animations can show them
			if(s != "UpgradeLabel" && s != "BoostInfo" && s != "BoostInfoText" && s != "UpgradeButton" && s != "UpgradeCost"
					&& s != "UpgradeCurrency" && s != "LevReq" && s != "UnlockButton" && s != "UnlockCost" && s != "UnlockCurrency")
			{
        		widgets[i].color = new Color(1.0f, 1.0f, 1.0f ,1.0f);
			}

			if(s == "LevelBar")
			{
				widgets[i].gameObject.SetActive(true);
			}
		}
	}

	private void hideAllLevReqs()
	{
		UILabel[] labels;

		// Loops over NUM_BOOST_TYPES, so _slotRefs needs at least that many entries.
		for(int h = 0; h < (int)GameDefines.EBoostType.NUM_BOOST_TYPES; h++)
		{
        	labels = _slotRefs[h].GetComponentsInChildren<UILabel>(true);
        	
			for(int i = 0; i < labels.Length; i++)
        	{
        		if(labels[i].name == "LevReq")
			    {
			    	labels[i].text = "";
			    }
		    }
		}
	}

	/// <summary>
	/// Clears only the first "LevReq" label found in the card.
	/// </summary>
	private void hideLevReqs(GameObject slot)
	{
		UILabel[] labels = slot.GetComponentsInChildren<UILabel>(true);
	
		for(int i = 0; i < labels.Length; i++)
        {
        	if(labels[i].name == "LevReq")
		    {
		    	labels[i].text = "";
		    	return;
		    }
	    }
	}

	private void disableAllButtons()
	{
		// Includes inactive buttons, so anything later activated under the panel is also blocked
		// until enableAllButtons runs.
		UIButton[] buttons = _panelRef.GetComponentsInChildren<UIButton>(true);

		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].EnsureComponent<ScreenButton>()._pWantInputEnabledSelf = false;
		}
	}
	
	private void enableAllButtons()
	{
		UIButton[] buttons = _panelRef.GetComponentsInChildren<UIButton>(true);

		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].EnsureComponent<ScreenButton>()._pWantInputEnabledSelf = true;
		}
	}

	/// <summary>
	/// Rebuilds the three player slots from _boostSlots, then redraws the cards and saves. Example:
	/// with slot 2 unlocked and slot 3 locked, slot 2 becomes usable, _unlock02 is hidden and
	/// _unlock03 is shown. Because this runs on every show and popup close, each of those also
	/// writes prefs and player data.
	/// </summary>
	private void initScreen()
	{
		_slot01_icon.enabled = false;
		
		if (_boostSlots[0]._boostType != GameDefines.EBoostType.NUM_BOOST_TYPES)
		{
			_slot01_icon.spriteName = _boostIconNames[(int)_boostSlots[0]._boostType];
			_slot01_icon.enabled = true;
		}

		// second slot is shown as usable once it has been unlocked
		_slot02_icon.enabled = false;
		_slot02_btnInt._pWantInputEnabledSelf = false;
		_slot02LockedRef.enabled = true;
		
		// _unlock03 is hidden by default and shown only once slot 2 is unlocked; a few lines later
		// it is hidden again if slot 3 is already unlocked.
		_unlock03.gameObject.SetActive(false);
		
		if (_boostSlots[1]._unlocked)
		{
			_slot02LockedRef.enabled = false;
			_slot02_BG.spriteName = _boostBGName;
			_slot02_btn.normalSprite = _boostBGName;
			_slot02_btnInt._pWantInputEnabledSelf = true;
			
			_unlock02.gameObject.SetActive(false);
			_unlock03.gameObject.SetActive(true);
			
			if (_boostSlots[1]._boostType != GameDefines.EBoostType.NUM_BOOST_TYPES)
			{
				_slot02_icon.spriteName = _boostIconNames[(int)_boostSlots[1]._boostType];
				_slot02_icon.enabled = true;
			}
		}

		// third slot is shown as usable once it has been unlocked
		_slot03_icon.enabled = false;
		_slot03_btnInt._pWantInputEnabledSelf = false;
		_slot03LockedRef.enabled = true;

		if (_boostSlots[2]._unlocked)
		{
			_slot03LockedRef.enabled = false;
			_slot03_BG.spriteName = _boostBGName;
			_slot03_btn.normalSprite = _boostBGName;
			_slot03_btnInt._pWantInputEnabledSelf = true;
			
			_unlock03.gameObject.SetActive(false);
			
			if (_boostSlots[2]._boostType != GameDefines.EBoostType.NUM_BOOST_TYPES)
			{
				_slot03_icon.spriteName = _boostIconNames[(int)_boostSlots[2]._boostType];
				_slot03_icon.enabled = true;
			}
		}
		
		// reset level requirement labels
		hideAllLevReqs();
		
		// Only these six boost types are redrawn here; other cards keep whatever state they had.
		setupBoost(GameDefines.EBoostType.MAGNET);
		
		setupBoost(GameDefines.EBoostType.SPEED);
		
		setupBoost(GameDefines.EBoostType.DAMAGE);
		
		setupBoost(GameDefines.EBoostType.RADIUS);
		
		setupBoost(GameDefines.EBoostType.REVERSE_TIME);

		setupBoost(GameDefines.EBoostType.TAIL);

		saveBoostsSlot(false);
		_ppf.SavePlayerData(true);
	}

	/// <summary>
	/// The color is (_rc, _gc, 0). With _rc at 1 and _gc at 0 this gives red on the slot waiting in
	/// reverse select.
	/// </summary>
	private void highLightPlayerSlot(int slot)
	{
		if(slot == 1)
		{
			_slot01_border.color = new Color(_rc, _gc, 0.0f, 1.0f);
		}
		else if(slot == 2)
		{
			_slot02_border.color = new Color(_rc, _gc, 0.0f, 1.0f);
		}
		else if(slot == 3)
		{
			_slot03_border.color = new Color(_rc, _gc, 0.0f, 1.0f);
		}
	}
		
	/// <summary>
	/// The color switches each half-cycle between white and (0, _rc, 0), which is green. Slot 1
	/// needs only enabled input; slots 2 and 3 must also be unlocked.
	/// </summary>
	private void highLightPlayerSlots()
	{
		Color col;
		col = Color.white;

		if(_colorDir == false)
		{
			col = new Color(0.0f, _rc, 0.0f, 1.0f);
		}

		if(_slot01_btnInt._pIsInputEnabled == true)
		{
			_slot01_border.enabled = true;
			_slot01_border.color = col;
		}

		if(_boostSlots[1]._unlocked)
		{
			if(_slot02_btnInt._pIsInputEnabled == true)
			{
				_slot02_border.enabled = true;
				_slot02_border.color = col;
			}
		}

		if(_boostSlots[2]._unlocked)
		{
			if(_slot03_btnInt._pIsInputEnabled == true)
			{
				_slot03_border.enabled = true;
				_slot03_border.color = col;
			}
		}
	}
	
	/// <summary>
	/// Resets colors only and leaves borders enabled. Slots 2 and 3 are reset only while their
	/// buttons want input.
	/// </summary>
	private void clearHighLights()
	{
		if(_selectedBoostBG != null)
		{
			_selectedBoostBG.color = Color.white;
		}

		_slot01_border.color = Color.white;

		if(_slot02_btnInt._pWantInputEnabledSelf)
		{
			_slot02_border.color = Color.white;
		}

		if(_slot03_btnInt._pWantInputEnabledSelf)
		{
			_slot03_border.color = Color.white;
		}
	}
	
	/// <summary>
	/// Ignores taps during any screen tween. When the premium balance is short it offers a quick
	/// purchase for the full cost; otherwise it dims the screen and opens the confirmation panel.
	/// Example: slot 3 costs 200, so a balance of 150 opens the purchase offer.
	/// </summary>
	private void unlockBoostSlot(int slotNum)
	{
		if(Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
		{
			return;
		}
		
		if(_pIsTweening)
		{
			return;
		}

		int boostCost = 50;

		if(slotNum == 3)
		{
			boostCost = 200;
		}
		
		if(_ppf._pPlayerPremiumCurrency < boostCost)
		{
			MoolahBundles.CheckQuickPurchase(boostCost, false, false, "QuickPurchaseMoolah");
			return;
		}

		_panelRef.alpha = 0.5f;
		_dragRef.enabled = false;
		
		disableAllButtons();
		Screen_NavigationOverlay.Instance.disableButtons(this);
		
		_boostOverlayScreen.GetComponent<Screen_BoostOverlay>().setupUnlockSlotPanel(slotNum, OnNoUnlockBoostOverlayPressed, OnYesUnlockBoostSlot);
		
		Navigate("BoostSelectOverlay", false);
	}

	/// <summary>
	/// First copies saved inventory into ManagerBoost: a level above 0 means unlocked at that
	/// level, and 0 or less means locked at level 1. Next, a locked boost whose required level the
	/// player has reached is unlocked with a warning. Last, the card is drawn as an upgrade or an
	/// unlock offer.
	/// </summary>
	private void setupBoost(GameDefines.EBoostType bt)
	{
		ManagerBoost managerBoost = ManagerBoost._pInstance;
		
		int slot = (int)bt;

		int level = managerBoost.GetLevelRequired(bt);
		int invBoostLevel = _ppf.getBoostInventory(slot);

        	if(invBoostLevel > 0) 
		{
            		managerBoost.SetBoostUnlocked(bt, true);
            		managerBoost.SetBoostUpgradeLevel(bt, invBoostLevel);
        	} 
		else 
		{
            		managerBoost.SetBoostUnlocked(bt, false);
            		managerBoost.SetBoostUpgradeLevel(bt, 1);
        	}

		// Both costs are read before any unlock below, and they are used for display only.
		float premiumCost = managerBoost.GetBoostCostUnlockPremiumCurrency(bt);
		float gameCost = managerBoost.GetBoostCostUpgradeGameCurrency(bt);

		if(level <= _ppf._pPlayerLevel && managerBoost.IsBoostUnlocked(bt) == false)
		{
			Debug.LogWarning("[Screen_BoostSelect] Boost '" + bt + "' should have been unlocked already by player level '" + level + "'!");
			managerBoost.UnlockBoost(bt, false);
		}
		
		if(managerBoost.IsBoostUnlocked(bt))
		{
			// show upgrade buttons
			int boostLevel = managerBoost.GetBoostUpgradeLevel(bt);			
			enableSlot(_slotRefs[slot]);
			hideLevReqs(_slotRefs[slot]);
			setBoostLevelText(_slotRefs[slot], boostLevel, gameCost);
		}
		else
		{
			// show unlock button
			disableSlot(_slotRefs[slot]);
			setBoostUnlockable(_slotRefs[slot], level, premiumCost);
		}
	}

	/// <summary>
	/// A level of 10 or more counts as maxed: the upgrade button loses input and is hidden, and the
	/// upgrade label is disabled. For example, level 10 shows only the level text.
	/// </summary>
	private void setBoostLevelText(GameObject slot, int levelNum, float upgradeCost)
	{
		UILabel[] labels = slot.GetComponentsInChildren<UILabel>(true);
		UIButton[] buttons = slot.GetComponentsInChildren<UIButton>(true);

		bool maxedOut = false;

		if(levelNum  >= 10)
		{
			maxedOut = true;
		}

		if(maxedOut)
		{
			for(int i = 0; i < buttons.Length; i++)
			{
				if(buttons[i].name == "UpgradeButton")
				{
                    buttons[i].EnsureComponent<ScreenButton>()._pWantInputEnabledSelf = false;
					buttons[i].gameObject.SetActive(false);
				}
			}
		}
		
		for (int i = 0; i < labels.Length; i++)
        {
        	if(labels[i].name == "BoostLevelText")
		    {
				string allText = LocalisationFacade.Instance.GetString("Boosts.CurrentLevel");
				if(allText != null)
				{
					allText = allText.Replace("[LEVEL]", levelNum.ToString());
				}
				labels[i].text = allText;
		    }

			if(labels[i].name == "UpgradeCost")
			{
				labels[i].text = "" + (int)upgradeCost; 
			}

			if(labels[i].name == "UpgradeLabel" && maxedOut == true)
			{
				labels[i].enabled = false;
			}
        }
	}
	
	/// <summary>
	/// An unlocked boost is upgraded for cow bells, with a note-funded popup when bells run short.
	/// A locked boost is unlocked for premium currency, with a quick purchase offer when short. In
	/// tutorial level 2, _tut3Boost1Done values of 2 and 1 block the upgrade and unlock paths.
	/// </summary>
	private void upgradeBoost(GameDefines.EBoostType bt)
	{
		ManagerBoost managerBoost = ManagerBoost._pInstance;
		
		PlaySoundGUINext();
		
		if(managerBoost.IsBoostUnlocked(bt))
		{
			if(_ppf._pTutorialLevel == 2)
			{
				if(TutorialManager.Instance._tut3Boost1Done == 2)
				{
					return;
				}
			}

			// The cost is truncated to int before being compared with the balance.
			int boostCost = (int)managerBoost.GetBoostCostUpgradeGameCurrency(bt);
			int playerCowBells = _ppf._pPlayerCowBells;
			
			if(playerCowBells >= boostCost)
			{
				_ppf.awardCurrency(-boostCost, Currencies.COW_BELLS);
				
				managerBoost.IncrementBoostUpgradeLevel(bt);
				Screen_ResourceBar.Instance.Refresh();
				
				// Must come before setupBoost, which reloads the level from the inventory; without
				// it the new level would be overwritten by the old one.
				_ppf.setBoostInventory((int)bt, managerBoost.GetBoostUpgradeLevel(bt));

				setupBoost(bt);

				if(Facades<TrackingFacade>.Instance != null)
				{
					System.Collections.Generic.Dictionary<string, string>metricParams = new System.Collections.Generic.Dictionary<string, string>();
					metricParams.Add("Boost", bt.ToString() + " Level " + managerBoost.GetBoostUpgradeLevel(bt).ToString());
					
					Facades<TrackingFacade>.Instance.LogParameterMetric("Boost Upgrade:", metricParams);
				}

				_ppf.SavePlayerData(true);

				if(_ppf._pTutorialLevel == 2)
				{
					Screen_DialogueOverlay._pInstance.OnNextPressed();
				}
			}
			else
			{
				// Unlike the other popups, this path does not disable the navigation overlay
				// buttons.
				_panelRef.alpha = 0.5f;
				_dragRef.enabled = false;
				
				disableAllButtons();

				int cowBellsNeeded = boostCost - playerCowBells;
				// Shortfall converted at 10 cow bells per note, rounded up: 35 bells needed gives
				// 4 notes.
				_moolahCost = Mathf.CeilToInt(cowBellsNeeded / 10.0f);
				_moolahUpgradeBoost = bt;
				Screen_CowBellPopUp.Show(cowBellsNeeded, _moolahCost, OnNoUseMoolah, OnYesUseMoolah);
			}

		}
		else
		{
			int boostCost = (int)managerBoost.GetBoostCostUnlockPremiumCurrency(bt);
			int playerPremCurr = _ppf._pPlayerPremiumCurrency;

			if(_ppf._pTutorialLevel == 2)
			{
				if(TutorialManager.Instance._tut3Boost1Done == 1)
				{
					return;
				}
			}

			if(playerPremCurr >= boostCost)
			{
				_ppf.awardCurrency(-boostCost, Currencies.POUND_NOTES);
				Screen_ResourceBar.Instance.Refresh();
				managerBoost.UnlockBoost(bt, true);
				setupBoost(bt);

				if(Facades<TrackingFacade>.Instance != null)
				{
					System.Collections.Generic.Dictionary<string, string>metricParams = new System.Collections.Generic.Dictionary<string, string>();
					metricParams.Add("Boost", bt.ToString());
					
					Facades<TrackingFacade>.Instance.LogParameterMetric("Boost Unlock:", metricParams);
				}

				_ppf.SavePlayerData(true);

				if(_ppf._pTutorialLevel == 2)
				{
					Screen_DialogueOverlay._pInstance.OnNextPressed();
				}
			}
			else
			{
				MoolahBundles.CheckQuickPurchase(boostCost, false, false, "QuickPurchaseMoolah");
				return;
			}
		}
	}
	
	public void saveBoostsSlot(bool saveOnline = true)
	{
		// Writes to prefs every time; the online save runs only when saveOnline is true and the
		// facade exists.
		PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + SLOTS_KEY, serializeSlots());
		
		if(playerProgressionFacade.Instance != null && saveOnline == true)
		{
			playerProgressionFacade.Instance.SavePlayerDataOnline();
		}
	}
	
	public void loadBoostsSlots()
	{
		string dat = PlayerPrefsFacade.GetString(GameDefines.GlobalDefines._prePend + SLOTS_KEY);

		// No stored data: defaults are applied and saved right away, online too, since the default
		// argument is true.
		if (dat == string.Empty)
		{
			Debug.LogWarning("boost slot data NOT found");
			ResetBoostSlots();
			saveBoostsSlot();
			return;
		}

		parseSerialisedSlots(dat);
	}

	/// <summary>
	/// Parses the raw string into JsonData and hands it to the overload above.
	/// </summary>
	private void parseSerialisedSlots(string slotData)
	{
		LitJson.JsonReader reader = new LitJson.JsonReader(slotData);
		LitJson.JsonData data = LitJson.JsonMapper.ToObject(reader);
		
		parseSerialisedSlots(data);
	}
	
	/// <summary>
	/// Clears all three equipped globals and restores the default lock flags. _boostType is left as
	/// it is.
	/// </summary>
	public void ResetBoostSlots()
	{
		GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.NUM_BOOST_TYPES;
		GameDefines.GlobalDefines._pBoostRight = GameDefines.EBoostType.NUM_BOOST_TYPES;
		GameDefines.GlobalDefines._pBoostRight2 = GameDefines.EBoostType.NUM_BOOST_TYPES;
		
		_boostSlots[0]._unlocked = true;
		_boostSlots[0]._usedMoolah = false;
		
		_boostSlots[1]._unlocked = true;
		_boostSlots[1]._usedMoolah = false;
		
		_boostSlots[2]._unlocked = false;
		_boostSlots[2]._usedMoolah = false;
	}
	
	/// <summary>
	/// Resets color and hides all three slot borders, whether or not the slot is unlocked.
	/// </summary>
	private void resetSlotBorders()
	{
		_slot01_border.color = Color.white;
		_slot01_border.enabled = false;

		_slot02_border.color = Color.white;
		_slot02_border.enabled = false;

		_slot03_border.color = Color.white;
		_slot03_border.enabled = false;
	}

	private void resetBoostBorders()
	{
		// Loops over _slotRefs.Length rather than NUM_BOOST_TYPES.
		for(int i = 0; i < _slotRefs.Length; i++)
		{
			setBoostBorder((GameDefines.EBoostType)i, false, Color.white);
		}
	}

	/// <summary>
	/// Changes only the first child texture named "Border" and stops there.
	/// </summary>
	private void setBoostBorder(GameDefines.EBoostType bt, bool show, Color ncol)
	{
		UITexture[] tr = _slotRefs[(int)bt].GetComponentsInChildren<UITexture>(true);
		
		for (int j = 0; j < tr.Length; j++)
		{
			if (tr[j].name == "Border")
			{
				tr[j].enabled = show;
				tr[j].color = ncol;
				return;
			}
		}
	}

	private void highLightBoosts()
	{
		Color col;
		col = Color.white;
		
		if(_colorDir == false)
		{
			// The three-argument Color gives alpha 1.
			col = new Color(0.0f, _rc, 0.0f);
		}

		for(int i = 0; i < _slotRefs.Length; i++)
		{
			// Only unlocked boosts blink as reverse-select targets.
			if(ManagerBoost._pInstance.IsBoostUnlocked((GameDefines.EBoostType)i))
			{
				setBoostBorder((GameDefines.EBoostType)i, true, col);
			}
		}
	}

	/// <summary>
	/// _reverseSlot must name the slot just written (1-3) before the call. Any other slot holding
	/// the same boost is cleared to NUM_BOOST_TYPES and its icon hidden. Example: left is MAGNET
	/// and MAGNET is then written to the right slot with _reverseSlot 2, so the left slot is
	/// cleared.
	/// </summary>
	private void checkDuplicateBoosts()
	{
		if(_reverseSlot == 1)
		{
			GameDefines.EBoostType bt = GameDefines.GlobalDefines._pBoostLeft;
			
			if(bt == GameDefines.GlobalDefines._pBoostRight)
			{
				GameDefines.GlobalDefines._pBoostRight = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot02_icon.enabled = false;
			}
			
			if(bt == GameDefines.GlobalDefines._pBoostRight2)
			{
				GameDefines.GlobalDefines._pBoostRight2 = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot03_icon.enabled = false;
			}
		}
		else if(_reverseSlot == 2)
		{
			GameDefines.EBoostType bt = GameDefines.GlobalDefines._pBoostRight;
			
			if(bt == GameDefines.GlobalDefines._pBoostLeft)
			{
				GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot01_icon.enabled = false;
			}
			
			if(bt == GameDefines.GlobalDefines._pBoostRight2)
			{
				GameDefines.GlobalDefines._pBoostRight2 = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot03_icon.enabled = false;
			}
		}
		else if(_reverseSlot == 3)
		{
			GameDefines.EBoostType bt = GameDefines.GlobalDefines._pBoostRight2;
			
			if(bt == GameDefines.GlobalDefines._pBoostLeft)
			{
				GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot01_icon.enabled = false;
			}
			
			if(bt == GameDefines.GlobalDefines._pBoostRight)
			{
				GameDefines.GlobalDefines._pBoostRight = GameDefines.EBoostType.NUM_BOOST_TYPES;
				
				_slot02_icon.enabled = false;
			}
		}
	}


	#region Public Interface

	/// <summary>
	/// An out-of-range index or a missing slot is ignored without effect. This setter raises no
	/// event and does not save.
	/// </summary>
	public void SetBoostSlotUnlocked(int slotIndex, bool unlocked, bool usedMoolah = false)
	{
		if (slotIndex < 0) { return; }
		if (_boostSlots == null) { return; }
		if (slotIndex >= _boostSlots.Length) { return; }
		if (_boostSlots[slotIndex] == null) { return; }

		_boostSlots[slotIndex]._unlocked = unlocked;
		_boostSlots[slotIndex]._usedMoolah = usedMoolah;
	}

	public bool IsBoostSlotUnlocked(int slotIndex)
	{
		if (slotIndex < 0) { return false; }
		if (_boostSlots == null) { return false; }
		if (slotIndex >= _boostSlots.Length) { return false; }
		if (_boostSlots[slotIndex] == null) { return false; }

		return _boostSlots[slotIndex]._unlocked;
	}

		/// <summary>
	/// Unlocks a boost slot
	/// </summary>
	/// <param name="slotIndex">the index of the boost slot to unlock</param>
	/// <param name="useMoolah">Whether to use moolah to unlock it</param>
	public void UnlockBoostSlot(int slotIndex, bool useMoolah)
	{
		if (slotIndex < 0) { return; }
		if (_boostSlots == null) { return; }
		if (slotIndex >= _boostSlots.Length) { return; }
		if (_boostSlots[slotIndex] == null) { return; }

		if (_boostSlots[slotIndex]._unlocked)
		{
			Debug.LogError("[Screen_BoostSelect] Boost slot " + slotIndex + " already unlocked!");
			return;
		}
		
		_boostSlots[slotIndex]._unlocked = true;
		_boostSlots[slotIndex]._usedMoolah = useMoolah;

		OnBoostSlotUnlocked(slotIndex);
	}

	private void OnBoostSlotUnlocked(int slotIndex)
	{
		if (_onBoostSlotUnlocked != null)
		{
			_onBoostSlotUnlocked(slotIndex);
		}
	}

	public void OnPlayerLevelChanged()
	{
		playerProgressionFacade playerProgression = playerProgressionFacade.Instance;
		if (playerProgression == null) { return; }
	}

	public void SetBoostType(int slotIndex, GameDefines.EBoostType boostType)
	{
		if (slotIndex < 0) { return; }
		if (_boostSlots == null) { return; }
		if (slotIndex >= _boostSlots.Length) { return; }
		if (_boostSlots[slotIndex] == null) { return; }

		_boostSlots[slotIndex]._boostType = boostType;
	}

	public GameDefines.EBoostType GetBoostType(int slotIndex)
	{
		// NUM_BOOST_TYPES also stands for an invalid index or a missing slot.
		if (slotIndex < 0) { return GameDefines.EBoostType.NUM_BOOST_TYPES; }
		if (_boostSlots == null) { return GameDefines.EBoostType.NUM_BOOST_TYPES; }
		if (slotIndex >= _boostSlots.Length) { return GameDefines.EBoostType.NUM_BOOST_TYPES; }
		if (_boostSlots[slotIndex] == null) { return GameDefines.EBoostType.NUM_BOOST_TYPES; }

		return _boostSlots[slotIndex]._boostType;
	}

	#endregion

	#region Public access

	/// <summary>
	/// Indexed by boost type value, so it needs an entry for every type that can be shown or
	/// equipped.
	/// </summary>
	public string[] _boostIconNames;
	public string _boostBGName;
	public UIDragObject _dragRef;
	
	public UIButton _slot01_btn;
	private ScreenButton _slot01_btnInt;
	public UISprite _slot01_BG;
	public UISprite _slot01_icon;
	public UITexture _slot01_border;
	
	public UIButton _slot02_btn;
	private ScreenButton _slot02_btnInt;
	public UISprite _slot02_BG;
	public UISprite _slot02_icon;
	public UITexture _slot02_border;
	public UIButton _unlock02;
	private ScreenButton _unlock02Int;
	public UILabel _unlockCost02;
	
	public UIButton _slot03_btn;
	private ScreenButton _slot03_btnInt;
	public UISprite _slot03_BG;
	public UISprite _slot03_icon;
	public UITexture _slot03_border;
	public UIButton _unlock03;
	private ScreenButton _unlock03Int;
	public UILabel _unlockCost03;
	
	/// <summary>
	/// Cards indexed by boost type value; setupBoost, slotPressed and the border helpers all rely
	/// on that order.
	/// </summary>
	public GameObject[] _slotRefs;
	public UIPanel _panelRef;
	public UISprite _slot02LockedRef;
	public UISprite _slot03LockedRef;
	public GameObject _backButtonRef;

    /// <summary>
    /// Not set in this class; it only decides whether OnShowScreen shows the back button.
    /// </summary>
    [HideInInspector]
    public bool _preBriefFlow;
	#endregion
	
	#region Private vars
	private static Screen_BoostSelect _instance;

	private GameObject _boostOverlayScreen;
	/// <summary>
	/// Border texture of the selected card, or null when no card is selected.
	/// </summary>
	private UITexture _selectedBoostBG;

	private float _rc;
	private float _gc;
	private float _bc;
	private float _colorTimer;
	private bool _colorDir;
	
	/// <summary>
	/// _reverseSlot is 1-3 while a player slot waits for a card, and -1 otherwise.
	/// </summary>
	private bool _reverseSelect;
	private int _reverseSlot = -1;
	
	/// <summary>
	/// NUM_BOOST_TYPES is the sentinel for "nothing selected".
	/// </summary>
	private GameDefines.EBoostType _selectedBoost = GameDefines.EBoostType.NUM_BOOST_TYPES;
	
	private playerProgressionFacade _ppf;

	/// <summary>
	/// The pending shortfall purchase: its note cost and the boost to upgrade.
	/// </summary>
	private int _moolahCost;
	private GameDefines.EBoostType _moolahUpgradeBoost;

	private bool _fade;
	#endregion

	#region Private internal classes

	/// <summary>
	/// Per-slot lock and purchase flags plus the equipped type; a new instance starts locked with
	/// no boost.
	/// </summary>
	private class playerSlots
	{
		public bool _unlocked;
		public bool _usedMoolah;

		public GameDefines.EBoostType _boostType;

		public playerSlots()
		{
			_unlocked = false;
			_usedMoolah = false;
			_boostType = GameDefines.EBoostType.NUM_BOOST_TYPES;
		}
	}

	/// <summary>
	/// The elements stay null until Awake or OnRegisterScreen fills them, which is why the public
	/// accessors check each one for null.
	/// </summary>
	private playerSlots[] _boostSlots = new playerSlots[MAX_SLOTS];
	#endregion
}
