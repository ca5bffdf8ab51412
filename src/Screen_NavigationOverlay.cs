/*
 * Runs a three-button navigation bar (shed, map, boost) that tracks which of the three screens is
 * current and disables that screen's own button. Every button change goes through ScreenButton
 * request calls tagged with a context object. Outside callers pass their own context, while the
 * overlay uses one context for the current-screen mode and another for locking the whole overlay
 * while any screen tweens. The press handlers set the current screen, reapply the button states,
 * prepare the boost screen's fade when needed and then navigate by flow link; the Set methods only
 * change the current screen. Update lifts the tween lock and reapplies the mode once tweening
 * stops.
 */
using UnityEngine;

public class Screen_NavigationOverlay : ProjectScreenBase
{ 
	public UIButton _shedButtonRef		            = null;
	public UIButton	_mapButtonRef		            = null;
	public UIButton _boostButtonRef	                = null;
	public UISprite _tutorialBoostPointer 		    = null;
	public UISprite _tutorialMapPointer 		    = null;
	
	private const string FLOWLINK_BOOST             = "BoostSelect";
	
	/// <summary>
	/// Set in OnRegisterScreen, so Instance returns null before this screen has registered.
	/// </summary>
	private static Screen_NavigationOverlay _instance = null;
	public static Screen_NavigationOverlay Instance
	{
		get
		{
			return _instance;
		}
	}
		
	/// <summary>
	/// SCREEN_TYPE_INVALID shares the value of NUM_SCREEN_TYPES, which is 3, one past BOOST, so it
	/// matches no case in ShowElements.
	/// </summary>
	public enum ESCREEN
	{	
		SHED = 0,
		MAP,
		BOOST,

		NUM_SCREEN_TYPES,
		SCREEN_TYPE_INVALID = NUM_SCREEN_TYPES,
	}
	
	private ESCREEN _currentScreen							= ESCREEN.SHED;
	
	/// <summary>
	/// True from the frame a screen tween is first seen until the frame it ends, so Update sends
	/// the disable and enable requests once per tween instead of every frame.
	/// </summary>
	private bool _allLockedWhileTweening					= false;
	
	private bool _wantEnableBoost							= false;
	private bool _wantEnableShed							= false;
	private bool _wantEnableMap								= false;

	private ScreenButton _shedButton						= null;
	private ScreenButton	_mapButton						= null;
	private ScreenButton _boostButton						= null;
	/// <summary>
	/// Context objects for the overlay's own requests: the first covers which button matches the
	/// current screen, the second the lock held while screens tween. Both are created in Awake and
	/// must exist before ShowElements or Update send requests.
	/// </summary>
	private object _screenModeContext						= null;
	private object _tweenStateContext						= null;

	protected override void Awake()
	{
		base.Awake();

		_currentScreen = ESCREEN.SHED;
		
		// Each ScreenButton stays null when its reference is unassigned, and the methods below use
		// all three without checks, so all three references must be set.
		if (_shedButtonRef != null)
		{
			// Gets a ScreenButton on the button's object through EnsureComponent, with the
			// delegate setting _pIsForceTweenedInOnInputEnabled on it.
			_shedButton = _shedButtonRef.EnsureComponent<ScreenButton>(delegate(ScreenButton b)
			{
				b._pIsForceTweenedInOnInputEnabled = true;
			});
		}
		
		if (_mapButtonRef != null)
		{
			_mapButton = _mapButtonRef.EnsureComponent<ScreenButton>(delegate(ScreenButton b)
			{
				b._pIsForceTweenedInOnInputEnabled = true;
			});
		}
		
		if (_boostButtonRef != null)
		{
			_boostButton = _boostButtonRef.EnsureComponent<ScreenButton>(delegate(ScreenButton b)
			{
				b._pIsForceTweenedInOnInputEnabled = true;
			});
		}

		_screenModeContext = new BooleanStateRequests.Context("ScreenMode");
		_tweenStateContext = new BooleanStateRequests.Context("TweenState");
	}

	/// <summary>
	/// Sends one request per button, all tagged with the caller's context, which is a different
	/// object from the overlay's own mode and tween contexts.
	/// </summary>
	public void enableButtons(object context)
	{
		_shedButton.RequestDisableInput(false, context);
		_mapButton.RequestDisableInput(false, context);
		_boostButton.RequestDisableInput(false, context);
	}
	
	public void disableButtons(object context)
	{
		_shedButton.RequestDisableInput(true, context);
		_mapButton.RequestDisableInput(true, context);
		_boostButton.RequestDisableInput(true, context);
	}
	
	/// <summary>
	/// Visibility counterpart of disableButtons, using RequestHide with the caller's context.
	/// </summary>
	public void hideButtons(object context)
	{
		_shedButton.RequestHide(true, context);
		_mapButton.RequestHide(true, context);
		_boostButton.RequestHide(true, context);
	}
	
	public void showButtons(object context)
	{
		_shedButton.RequestHide(false, context);
		_mapButton.RequestHide(false, context);
		_boostButton.RequestHide(false, context);
	}
	
	/// <summary>
	/// The tutorial pointers are shown and hidden by enabling the sprite; onBoostPressed also turns
	/// off the boost pointer.
	/// </summary>
	public void showBoostTutorialPointer()
	{
		_tutorialBoostPointer.enabled = true;
	}
	
	public void hideBoostTutorialPointer()
	{
		_tutorialBoostPointer.enabled = false;
	}
	
	public void showMapTutorialPointer()
	{
		_tutorialMapPointer.enabled = true;
	}
	
	public void hideMapTutorialPointer()
	{
		_tutorialMapPointer.enabled = false;
	}

	/// <summary>
	/// Single-button variants of the calls above; each one touches only one button's hide or input
	/// request for the given context.
	/// </summary>
	public void hideBoostButton(object context)
	{
		_boostButton.RequestHide(true, context);
	}

	public void showBoostButton(object context)
	{
		_boostButton.RequestHide(false, context);
	}

	public void showMapButton(object context)
	{
		_mapButton.RequestHide(false, context);
	}
	
	public void showShedButton(object context)
	{
		_shedButton.RequestHide(false, context);
	}
	
	public void disableShed(object context)
	{
		_shedButton.RequestDisableInput(true, context);
	}
	
	public void enableShed(object context)
	{
		_shedButton.RequestDisableInput(false, context);
	}
	
	public void disableMap(object context)
	{
		_mapButton.RequestDisableInput(true, context);
	}
	
	public void enableMap(object context)
	{
		_mapButton.RequestDisableInput(false, context);
	}
	
	public void disableBoost(object context)
	{
		_boostButton.RequestDisableInput(true, context);
	}
	
	public void enableBoost(object context)
	{
		_boostButton.RequestDisableInput(false, context);
	}
	
	/// <summary>
	/// Changes only the mode and the button states; unlike OnShedPressed it plays no sound and
	/// follows no flow link.
	/// </summary>
	public void setShed()
	{
		_currentScreen = ESCREEN.SHED;
		ShowElements();
	}

	/// <summary>
	/// Sets the title-screen ad flag before Navigate, so the flag is already in place when the
	/// title screen is reached; HandleScreenTransitions does nothing for the TitleScreen link.
	/// </summary>
	public void OnShedPressed()
	{		
		_currentScreen = ESCREEN.SHED;
		ShowElements();
		GameDefines.GlobalDefines.SHOW_TITLE_SCREEN_AD = true;
		HandleScreenTransitions("TitleScreen");
		PlaySoundGUINext();
		Navigate("TitleScreen", false);
	}
	
	public void OnMapPressed()
	{
		if (playerProgressionFacade.Instance._pTutorialLevel == 2)
		{
			//Skip this step if we're in the tutorial
			Screen_DialogueOverlay._pInstance.OnNextPressed();
		}
		_currentScreen = ESCREEN.MAP;
		ShowElements();
		// The Start link needs no extra preparation, so HandleScreenTransitions has no effect
		// here.
		HandleScreenTransitions("Start");
		PlaySoundGUINext();
		Navigate("Start", false);
	}
	
	public void SetMap()
	{
		_currentScreen = ESCREEN.MAP;
		ShowElements();
	}

	public void onBoostPressed()
	{
		if (playerProgressionFacade.Instance._pTutorialLevel == 2)
		{
			//Skip this step if we're in the tutorial
			Screen_DialogueOverlay._pInstance.OnNextPressed();
		}
		
		_currentScreen = ESCREEN.BOOST;
		ShowElements();
		// Runs before Navigate, so the boost screen's _pFade flag is already set when the flow
		// moves to it.
		HandleScreenTransitions(FLOWLINK_BOOST);
		PlaySoundGUINext();
		Navigate(FLOWLINK_BOOST, false);
		
		// Turned off after navigating, so the boost pointer no longer shows once the boost button
		// has been pressed.
		_tutorialBoostPointer.enabled = false;
	}
	
	public void SetBoost()
	{
		_currentScreen = ESCREEN.BOOST;
		ShowElements();
	}

	protected override void Update()
	{
		// Edge detection. On the first frame with any screen tweening, the whole overlay's input
		// is disabled under the tween context. On the first frame with none, the lock is lifted
		// and ShowElements runs again so the current screen's button stays disabled. Example:
		// tweens over frames 10 to 14 give one disable on frame 10 and one enable on frame 15.
		bool isTweening = Facades<ScreenFacade>.Instance._pIsAnyScreenTweening;
		if (isTweening && !_allLockedWhileTweening)
		{
			RequestDisableInput(true, _tweenStateContext);
			_allLockedWhileTweening = true;
		}
		else if (_allLockedWhileTweening && !isTweening)
		{
			RequestDisableInput(false, _tweenStateContext);
			_allLockedWhileTweening = false;
			ShowElements ();
		}
		
		base.Update ();
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		if (Screen_BoostSelect.Instance == null)
		{
			return;
		}
		
		if (Screen_BoostSelect.Instance._preBriefFlow)
		{
			return;
		}
	}
	
	protected override void OnRegisterScreen()
	{
		_instance = this;
	}

	/// <summary>
	/// Returns without changes while the boost screen is absent or in its pre-brief flow, leaving
	/// earlier mode requests in place. Otherwise it disables only the current screen's button and
	/// enables the other two. Example: MAP gives shed enabled, map disabled and boost enabled.
	/// SCREEN_TYPE_INVALID matches no case and changes nothing.
	/// </summary>
	private void ShowElements()
	{
		if (Screen_BoostSelect.Instance == null)
		{
			return;
		}
		
		if (Screen_BoostSelect.Instance._preBriefFlow)
		{
			return;
		}

		switch (_currentScreen)
		{
		case ESCREEN.SHED:
			{
				_shedButton.RequestDisableInput(true, _screenModeContext);
				_mapButton.RequestDisableInput(false, _screenModeContext);
				_boostButton.RequestDisableInput(false, _screenModeContext);
			}
			break;
			
		case ESCREEN.MAP:
			{
				_shedButton.RequestDisableInput(false, _screenModeContext);
				_mapButton.RequestDisableInput(true, _screenModeContext);
				_boostButton.RequestDisableInput(false, _screenModeContext);
			}
			break;
			
		case ESCREEN.BOOST:
			{
				_shedButton.RequestDisableInput(false, _screenModeContext);
				_mapButton.RequestDisableInput(false, _screenModeContext);
				_boostButton.RequestDisableInput(true, _screenModeContext);
			}
			break;
		}
	}
	
	/// <summary>
	/// Only the boost link needs preparation: it sets _pFade on the boost screen, which must exist
	/// at that point because Instance is used without a null check.
	/// </summary>
	private void HandleScreenTransitions(string followLink)
	{
		if(followLink == FLOWLINK_BOOST)
		{
			Screen_BoostSelect.Instance._pFade = true;
		}
	}
}
